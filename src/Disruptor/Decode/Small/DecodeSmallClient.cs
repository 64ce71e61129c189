/*
 * Runs the screencap handling path with a pool of eight workers over a singleton ring of 1024
 * CurrentVideoStreamData slots, with each event going to one worker. A worker calls
 * OnScreencapResponseADBHandle on the PhoneControl registered for the event's device id. If that
 * call throws, the worker looks the device up again. If the device is still present and not
 * stopped, the worker calls OnScreencapResponseBroken before logging the exception. Events for
 * different devices run concurrently.
 */
using Disruptor;
using Disruptor.Dsl;
using ValdeTec.Disruptor.Decode.Host;
using ValdeTec.Disruptor.Web.Small;
using ValdeTec.Tools;
using ValdeTec.UIHandle;
using System;

namespace ValdeTec.Disruptor.Decode.Small
{
    internal class DecodeSmallClient
    {
        private static readonly Lazy<DecodeSmallClient>
lazy =
new Lazy<DecodeSmallClient>
(() => new DecodeSmallClient());

        public static DecodeSmallClient Instance { get { return lazy.Value; } }

        public global::Disruptor.Dsl.Disruptor<CurrentVideoStreamData> disruptor;
        private DecodeSmallClient()
        {
            disruptor = new global::Disruptor.Dsl.Disruptor<CurrentVideoStreamData>(() => new CurrentVideoStreamData(), 1024);

            SmallDecodeHandler[] handlers = new SmallDecodeHandler[8];
            for (int i = 0; i < handlers.Length; i++)
            {
                handlers[i] = new SmallDecodeHandler();
            }
            // With eight workers, up to eight devices can be in OnScreencapResponseADBHandle at
            // once.
            disruptor.HandleEventsWithWorkerPool(handlers);

            disruptor.Start();
        }
        public void Stop()
        {
            disruptor.Shutdown();
        }
    }


    public class SmallDecodeHandler : IWorkHandler<CurrentVideoStreamData>
    {

        public void OnEvent(CurrentVideoStreamData currentFrameData)
        {
            try
            {
                if (UIMasterControl.devicePhoneDic.TryGetValue(currentFrameData.deviceId, out PhoneControl phoneControl))
                {
                    phoneControl.OnScreencapResponseADBHandle();                    
                }
            }
            catch (Exception ex)
            {
                // The variable from the try block is out of scope here, so the device is looked up
                // again; a control removed in the meantime is only logged.
                if (UIMasterControl.devicePhoneDic.TryGetValue(currentFrameData.deviceId, out PhoneControl phoneControl1))
                {
                    // A control that is already stopped is not reported as broken, so a device
                    // being shut down is not sent down the broken path.
                    if (!phoneControl1.isStop)
                    {
                        phoneControl1.OnScreencapResponseBroken();
                    }
                }
                FlashLogger.Error(ex.Message, ex);
            }
        }
    }
}
