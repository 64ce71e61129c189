/*
 * Triggers delayed pointer-event handling for a device. A singleton ring buffer of 1024
 * PointerEventData slots feeds a pool of four workers. Each worker looks up the device id in
 * UIMasterControl.devicePhoneDic and awaits that control's OnDelayPointerEventHandle. OnEvent is
 * async void, so the worker frees its slot at the first incomplete await. Several calls for the
 * same device can therefore be in flight together. Exceptions are logged by message only.
 */
using Disruptor;
using ValdeTec.Tools;
using ValdeTec.UIHandle;
using System;

namespace ValdeTec.Disruptor.PointerEvent
{
    internal class PointerEventClient
    {
        private static readonly Lazy<PointerEventClient>
   lazy =
   new Lazy<PointerEventClient>
   (() => new PointerEventClient());

        public static PointerEventClient Instance { get { return lazy.Value; } }

        public global::Disruptor.Dsl.Disruptor<PointerEventData> disruptor;
        private PointerEventClient()
        {
            disruptor = new global::Disruptor.Dsl.Disruptor<PointerEventData>(() => new PointerEventData(), 1024);
            PointerEventHandler[] handlers = new PointerEventHandler[4];
            for (int i = 0; i < handlers.Length; i++)
            {
                handlers[i] = new PointerEventHandler();
            }
            disruptor.HandleEventsWithWorkerPool(handlers);

            disruptor.Start();
        }
        public void Stop()
        {
            disruptor.Shutdown();
        }
    }

    public class PointerEventData
    {
        public string deviceId { get; set; }
    }

    public class PointerEventHandler : IWorkHandler<PointerEventData>
    {
        /// <summary>
        /// The try wraps the await, so a failure in OnDelayPointerEventHandle is logged here and
        /// not lost on another thread.
        /// </summary>
        public async void OnEvent(PointerEventData currentFrameData)
        {
            try
            {
                if (UIMasterControl.devicePhoneDic.TryGetValue(currentFrameData.deviceId, out PhoneControl phoneControl))
                {
                    await phoneControl.OnDelayPointerEventHandle();
                }
            }
            catch (Exception ex)
            {
                FlashLogger.Error(ex.Message);
            }

        }
    }
}
