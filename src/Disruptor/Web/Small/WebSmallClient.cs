/*
 * Creates a singleton ring buffer of 1024 CurrentWebFrameData slots with a pool of five
 * WebSmallHandler workers and starts it when Instance is first read. Each event goes to one
 * worker. The worker looks the event's devideId up in UIMasterControl.devicePhoneDic inside a try
 * block, and any exception is logged by message. Stop shuts the pool down.
 */
using Disruptor;
using Disruptor.Dsl;
using ValdeTec.Tools;
using ValdeTec.UIHandle;
using System;

namespace ValdeTec.Disruptor.Web.Small
{
    internal class WebSmallClient
    {
        private static readonly Lazy<WebSmallClient>
 lazy =
 new Lazy<WebSmallClient>
 (() => new WebSmallClient());

        public static WebSmallClient Instance { get { return lazy.Value; } }

        public global::Disruptor.Dsl.Disruptor<CurrentWebFrameData> disruptor;
        private WebSmallClient()
        {
            disruptor = new global::Disruptor.Dsl.Disruptor<CurrentWebFrameData>(() => new CurrentWebFrameData(), 1024);

            WebSmallHandler[] handlers = new WebSmallHandler[5];
            for (int i = 0; i < handlers.Length; i++)
            {
                handlers[i] = new WebSmallHandler();
            }
            // Five workers share the ring, so events for different devices are looked up
            // concurrently.
            disruptor.HandleEventsWithWorkerPool(handlers);

            disruptor.Start();
        }
        public void Stop()
        {
            disruptor.Shutdown();
        }
    }

    public class WebSmallHandler : IWorkHandler<CurrentWebFrameData>
    { 

        public void OnEvent(CurrentWebFrameData currentFrameData)
        {
            try
            {
                // An exception here, such as one raised for a null devideId key, is caught and
                // only its message logged.
                UIMasterControl.devicePhoneDic.TryGetValue(currentFrameData.devideId, out PhoneControl phoneControl);
            }
            catch (Exception ex)
            {
                FlashLogger.Error(ex.Message);
            }
        }
    }
}
