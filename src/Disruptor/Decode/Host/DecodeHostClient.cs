/*
 * Runs a singleton ring buffer with one consumer, whose events carry only a device id. For each
 * event, the handler finds the PhoneControl in UIMasterControl.devicePhoneDic and calls
 * OnScreencapResponseADBHandle; ids with no entry are skipped. With one handler, these calls run
 * strictly in publish order on one thread. Exceptions are logged with the exception object.
 * CurrentVideoStreamData is also the slot type for DecodeNoDisplayClient and DecodeSmallClient.
 */
using Disruptor;
using Disruptor.Dsl;
using ValdeTec.Api.Disruptor.Decode.Render;
using ValdeTec.Api.FFmpeg;
using ValdeTec.Disruptor.Decode.Small;
using ValdeTec.Tools;
using ValdeTec.UIHandle;
using System;

namespace ValdeTec.Disruptor.Decode.Host
{
    /// <summary>
    /// Shared slot type for the three screencap decode ring buffers; each one preallocates its own
    /// 1024 instances.
    /// </summary>
    public class CurrentVideoStreamData
    {
        public string deviceId { get; set; }
    }

    /// <summary>
    /// 电脑端解码主机
    /// </summary>
    internal class DecodeHostClient
    {
        private static readonly Lazy<DecodeHostClient>
            lazy =
                new Lazy<DecodeHostClient>
                    (() => new DecodeHostClient());

        public static DecodeHostClient Instance { get { return lazy.Value; } }

        public global::Disruptor.Dsl.Disruptor<CurrentVideoStreamData> disruptor;
        private DecodeHostClient()
        {
            disruptor = new global::Disruptor.Dsl.Disruptor<CurrentVideoStreamData>(() => new CurrentVideoStreamData(), 1024);

            // A single handler serializes screencap handling across all devices, unlike the worker
            // pools in the NoDisplay and Small clients.
            disruptor.HandleEventsWith(new DisruptorHostClientHandler());
            disruptor.Start();
        }
        public void Stop()
        {
            disruptor.Shutdown();
        }
    }

    public class DisruptorHostClientHandler : IEventHandler<CurrentVideoStreamData>
    {
        public void OnEvent(CurrentVideoStreamData currentFrameData, long sequence, bool endOfBatch)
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
                FlashLogger.Error(ex.Message, ex);
            }
        }
    }
}
