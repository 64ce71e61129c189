/*
 * Runs a singleton ring buffer with one consumer, whose events carry only a device id. For each
 * event, the handler looks the id up in UIMasterControl.devicePhoneDic and calls that
 * PhoneControl's OnACCResponseADBHandle; an id with no entry is dropped without logging. With a
 * single handler, these calls run one at a time in publish order across all devices. An exception
 * is logged together with the exception object, and the consumer thread goes on to the next event.
 */
using Disruptor;
using Disruptor.Dsl;
using ValdeTec.Api.Disruptor.Decode.Render;
using ValdeTec.Api.FFmpeg;
using ValdeTec.Disruptor.Decode.Small;
using ValdeTec.Tools;
using ValdeTec.UIHandle;
using System;
using System.Reflection.PortableExecutable;

namespace ValdeTec.Disruptor.Decode.DecodeAcc
{
    /// <summary>
    /// Ring slot for ACC responses; the publisher writes deviceId into a reused slot before
    /// publishing it.
    /// </summary>
    public class CurrentVideoStreamAccData
    {
        public string deviceId { get; set; }
    }

    /// <summary>
    /// 电脑端解码主机
    /// </summary>
    internal class DecodeAccHostClient
    {
        private static readonly Lazy<DecodeAccHostClient>
            lazy =
                new Lazy<DecodeAccHostClient>
                    (() => new DecodeAccHostClient());

        public static DecodeAccHostClient Instance { get { return lazy.Value; } }

        public global::Disruptor.Dsl.Disruptor<CurrentVideoStreamAccData> disruptor;
        private DecodeAccHostClient()
        {
            disruptor = new global::Disruptor.Dsl.Disruptor<CurrentVideoStreamAccData>(() => new CurrentVideoStreamAccData(), 1024);

            // One event handler, so handling for one device never overlaps handling for another.
            disruptor.HandleEventsWith(new DisruptorAccClientHandler());
            disruptor.Start();
        }
        public void Stop()
        {
            disruptor.Shutdown();
        }
    }

    public class DisruptorAccClientHandler : IEventHandler<CurrentVideoStreamAccData>
    {
        public void OnEvent(CurrentVideoStreamAccData currentFrameData, long sequence, bool endOfBatch)
        {
            try
            {
                if (UIMasterControl.devicePhoneDic.TryGetValue(currentFrameData.deviceId, out PhoneControl phoneControl))
                {
                    // Runs on the disruptor's consumer thread, so a slow call here delays every
                    // queued event behind it.
                    phoneControl.OnACCResponseADBHandle();
                }
            }
            catch (Exception ex)
            {
                FlashLogger.Error(ex.Message, ex);
            }
        }
    }
}
