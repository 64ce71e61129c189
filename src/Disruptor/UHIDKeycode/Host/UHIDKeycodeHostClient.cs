/*
 * Sends raw keycode control messages to a set of devices in publish order. A singleton ring buffer
 * of 1024 UHIDKeycodeData slots has one consumer. For each event, that consumer passes the message
 * bytes and target device ids to UIMasterControl.SendScrcpyKeycodeControlHandle. Exceptions are
 * logged by their message, and the consumer continues with the next event.
 */
using Disruptor;
using ValdeTec.Tools;
using ValdeTec.UIHandle;
using System;
using System.Collections.Generic;

namespace ValdeTec.Disruptor.UHIDKeycode.Host
{
    /// <summary>
    /// The slot holds references to the publisher's byte array and id list, not its own buffers;
    /// both are read later on the consumer thread.
    /// </summary>
    public class UHIDKeycodeData
    {
        public byte[] msg { get; set; }
        public List<string> selectDeviceIds { get; set; }
    }

    internal class UHIDKeycodeHostClient
    {
        private static readonly Lazy<UHIDKeycodeHostClient> lazy =
                new Lazy<UHIDKeycodeHostClient>(() => new UHIDKeycodeHostClient());

        public static UHIDKeycodeHostClient Instance { get { return lazy.Value; } }

        public global::Disruptor.Dsl.Disruptor<UHIDKeycodeData> disruptor;

        private UHIDKeycodeHostClient()
        {
            disruptor = new global::Disruptor.Dsl.Disruptor<UHIDKeycodeData>(() => new UHIDKeycodeData(), 1024);
            // One handler, so key messages reach SendScrcpyKeycodeControlHandle in exactly the
            // order they were published.
            disruptor.HandleEventsWith(new UHIDKeycodeHostClientHandler());
            disruptor.Start();
        }
        public void Stop()
        {
            disruptor.Shutdown();
        }
    }

    public class UHIDKeycodeHostClientHandler : IEventHandler<UHIDKeycodeData>
    {
        public void OnEvent(UHIDKeycodeData currentFrameData, long sequence, bool endOfBatch)
        {
            try
            {
                UIMasterControl.SendScrcpyKeycodeControlHandle(currentFrameData.msg, currentFrameData.selectDeviceIds);
            }
            catch (Exception ex)
            {
                FlashLogger.Error(ex.Message);
            }
        }
    }
}
