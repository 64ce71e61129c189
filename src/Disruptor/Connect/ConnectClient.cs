/*
 * Holds a singleton ring buffer of 1024 CurrentPhoneControl slots, drained by a pool of six
 * ConnectHandler workers; each event goes to exactly one worker. A publisher fills a slot with a
 * device id. The worker looks that id up in UIMasterControl.devicePhoneDic and starts the matching
 * PhoneControl. If the control is already started and not stopped, the worker first stops it and
 * builds a fresh local PhoneControl from the old device data, connect type and share flag, then
 * starts that one. Touching Instance builds and starts the workers, and Stop shuts them down.
 */
using Disruptor;
using ValdeTec.Tools;
using ValdeTec.UIHandle;
using System;

namespace ValdeTec.Disruptor.Connect
{
    internal class ConnectClient
    {
        private static readonly Lazy<ConnectClient>
   lazy =
   new Lazy<ConnectClient>
   (() => new ConnectClient());

        public static ConnectClient Instance { get { return lazy.Value; } }

        public global::Disruptor.Dsl.Disruptor<CurrentPhoneControl> disruptor;
        private ConnectClient()
        {
            // The factory preallocates every slot up front, and slots are reused, so a publisher
            // must overwrite devideId on each claim. The Disruptor DSL requires the size, 1024
            // here, to be a power of two.
            disruptor = new global::Disruptor.Dsl.Disruptor<CurrentPhoneControl>(() => new CurrentPhoneControl(), 1024);

            ConnectHandler[] handlers = new ConnectHandler[6];
            for (int i = 0; i < handlers.Length; i++)
            {
                handlers[i] = new ConnectHandler();
            }
            // As a worker pool, two events for the same device can be handled by different workers
            // at the same time.
            disruptor.HandleEventsWithWorkerPool(handlers);

            // Handlers must be registered before Start; the consumer threads begin reading only
            // from here.
            disruptor.Start();
        }
        public void Stop()
        {
            disruptor.Shutdown();
        }
    }

    public class ConnectHandler : IWorkHandler<CurrentPhoneControl>
    {

        /// <summary>
        /// async void: the worker returns at the first await, and an exception from Start is
        /// caught and logged here.
        /// </summary>
        public async void OnEvent(CurrentPhoneControl currentFrameData)
        {
            if (UIMasterControl.devicePhoneDic.TryGetValue(currentFrameData.devideId, out PhoneControl phoneControl))
            {
                if (phoneControl.isStart)
                {
                    FlashLogger.Error("------------------------phoneControl.isStart");
                    // A control that is both started and stopped is left alone, and no restart is
                    // attempted.
                    if (phoneControl.isStop)
                    {
                        return;
                    }                                      
                    // The old settings are captured before Stop so the replacement can be built
                    // from them.
                    var oldConnectType = phoneControl.connectType;
                    var oldIsBeShare = phoneControl.isBeShare;
                    var oldDeviceData = phoneControl.deviceData;
                    phoneControl.isBreak = true;
                    phoneControl.Stop();
                    // The new control lives only in this local variable; the dictionary entry is
                    // not replaced here.
                    phoneControl = new PhoneControl(oldDeviceData, oldConnectType, oldIsBeShare);
                }
                try
                {
                    await phoneControl.Start();
                }
                catch (Exception ex)
                {
                    FlashLogger.Error("phoneControl.Start failed: " + ex);
                }
            }
        }
    }
}
