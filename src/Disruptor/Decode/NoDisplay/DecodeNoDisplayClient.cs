/*
 * Does the same screencap work as DecodeHostClient, calling OnScreencapResponseADBHandle for the
 * device named in each event. It uses a pool of four workers instead of a single handler, and each
 * event goes to exactly one worker. Events for different devices, and for the same device, can
 * therefore be handled concurrently and finish out of publish order. Unknown device ids are
 * skipped. Failures are logged with the exception object, without any further recovery.
 */
using Disruptor;
using Disruptor.Dsl;
using ValdeTec.Api.Disruptor.Decode.Render;
using ValdeTec.Api.FFmpeg;
using ValdeTec.Disruptor.Decode.Host;
using ValdeTec.Disruptor.Web.Small;
using ValdeTec.Tools;
using ValdeTec.UIHandle;
using System;

namespace ValdeTec.Disruptor.Decode.NoDisplay
{
    internal class DecodeNoDisplayClient
    {
        private static readonly Lazy<DecodeNoDisplayClient>
lazy =
new Lazy<DecodeNoDisplayClient>
(() => new DecodeNoDisplayClient());

        public static DecodeNoDisplayClient Instance { get { return lazy.Value; } }

        public global::Disruptor.Dsl.Disruptor<CurrentVideoStreamData> disruptor;
        private DecodeNoDisplayClient()
        {
            disruptor = new global::Disruptor.Dsl.Disruptor<CurrentVideoStreamData>(() => new CurrentVideoStreamData(), 1024);

            NoDisplayDecodeHandler[] handlers = new NoDisplayDecodeHandler[4];
            for (int i = 0; i < handlers.Length; i++)
            {
                handlers[i] = new NoDisplayDecodeHandler();
            }
            // The worker pool splits the 1024-slot ring between the four handlers; a slot is freed
            // only after its worker returns.
            disruptor.HandleEventsWithWorkerPool(handlers);

            disruptor.Start();
        }
        public void Stop()
        {
            disruptor.Shutdown();
        }
    }


    public class NoDisplayDecodeHandler : IWorkHandler<CurrentVideoStreamData>
    {

        public void OnEvent(CurrentVideoStreamData currentFrameData)
        {
            try
            {
                if (UIMasterControl.devicePhoneDic.TryGetValue(currentFrameData.deviceId, out PhoneControl phoneControl))
                {
                    // Any exception thrown here is caught below and only logged; the device is not
                    // notified.
                    phoneControl.OnScreencapResponseADBHandle();
                    
                }
            }
            catch (Exception ex)
            {
                FlashLogger.Error(ex.Message, ex);
            }
        }
    }
}
