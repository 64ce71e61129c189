/*
 * Forwards screen orientation and size changes for a device to its PhoneControl. A singleton ring
 * buffer of 1024 OnADBScreenEventData slots is shared by a pool of four workers, and each event
 * goes to one worker. The worker looks up the device id in UIMasterControl.devicePhoneDic and
 * awaits OnADBScreenOrientationHandle with the event's orientation flag, width and height. Because
 * OnEvent is async void, a worker returns to the ring at its first incomplete await. More events,
 * including ones for the same device, can then start before the earlier one finishes.
 */
using Disruptor;
using ValdeTec.Tools;
using ValdeTec.UIHandle;
using System;

namespace ValdeTec.Disruptor.OnADBScreenEvent
{
    internal class OnADBScreenEventClient
    {
        private static readonly Lazy<OnADBScreenEventClient>
   lazy =
   new Lazy<OnADBScreenEventClient>
   (() => new OnADBScreenEventClient());

        public static OnADBScreenEventClient Instance { get { return lazy.Value; } }

        public global::Disruptor.Dsl.Disruptor<OnADBScreenEventData> disruptor;
        private OnADBScreenEventClient()
        {
            disruptor = new global::Disruptor.Dsl.Disruptor<OnADBScreenEventData>(() => new OnADBScreenEventData(), 1024);
            OnADBScreenEventHandler[] handlers = new OnADBScreenEventHandler[4];
            for (int i = 0; i < handlers.Length; i++)
            {
                handlers[i] = new OnADBScreenEventHandler();
            }

            disruptor.HandleEventsWithWorkerPool(handlers);
            disruptor.Start();
        }
        public void Stop()
        {
            disruptor.Shutdown();
        }
    }

    /// <summary>
    /// Slot fields are overwritten by the publisher on each claim; all four must be set, since a
    /// reused slot keeps stale values.
    /// </summary>
    public class OnADBScreenEventData
    {
        public string deviceId { get; set; }
        public bool IsOrientation { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class OnADBScreenEventHandler : IWorkHandler<OnADBScreenEventData>
    {
        /// <summary>
        /// async void: exceptions thrown after the await still land in this method's catch, because
        /// the await is inside the try.
        /// </summary>
        public async void OnEvent(OnADBScreenEventData currentFrameData)
        {
            try
            {
                if (UIMasterControl.devicePhoneDic.TryGetValue(currentFrameData.deviceId, out PhoneControl phoneControl))
                {
                    // The slot's values are read as arguments before the await, so reuse of the
                    // slot afterwards does not change this call.
                    await phoneControl.OnADBScreenOrientationHandle(currentFrameData.IsOrientation, currentFrameData.width, currentFrameData.height);
                }
            }
            catch (Exception ex)
            {
                FlashLogger.Error(ex.Message);
            }

        }
    }
}
