/*
 * Queues copy-text requests on a singleton ring buffer of 1024 CopyTextData slots with one
 * consumer. Each event is forwarded to UIMasterControl.ViceCopyText with its IME flag, new flag,
 * text and target device ids. Because there is a single IEventHandler, events run one at a time on
 * one thread in publish order. An exception is logged by its message only, and the next event is
 * still processed. The same CopyTextData type also fills CopyTextSmallClient's ring buffer.
 */
using Disruptor;
using ValdeTec.Disruptor.Decode.Host;
using ValdeTec.Tools;
using ValdeTec.UIHandle;
using System;
using System.Collections.Generic;

namespace ValdeTec.Disruptor.CopyText.Host
{
    /// <summary>
    /// Slots are preallocated and reused, so any field a publisher leaves unset keeps the value
    /// from an earlier event.
    /// </summary>
    public class CopyTextData
    {
        public bool isNewImeCopyV { get; set; }

        public bool isNew { get; set; }

        public string socketText { get; set; }

        public List<string> selectDeviceIds { get; set; }
    }

    internal class CopyTextHostClient
    {
        private static readonly Lazy<CopyTextHostClient>
            lazy =
                new Lazy<CopyTextHostClient>
                    (() => new CopyTextHostClient());

        public static CopyTextHostClient Instance { get { return lazy.Value; } }

        public global::Disruptor.Dsl.Disruptor<CopyTextData> disruptor;
        private CopyTextHostClient()
        {
            disruptor = new global::Disruptor.Dsl.Disruptor<CopyTextData>(() => new CopyTextData(), 1024);

            // A single handler rather than a worker pool keeps copy requests in the order they
            // were published.
            disruptor.HandleEventsWith(new CopyTextHostClientHandler());
            disruptor.Start();
        }
        public void Stop()
        {
            disruptor.Shutdown();
        }
    }

    public class CopyTextHostClientHandler : IEventHandler<CopyTextData>
    {
        public void OnEvent(CopyTextData currentFrameData, long sequence, bool endOfBatch)
        {
            try
            {
               
                UIMasterControl.ViceCopyText(currentFrameData.isNewImeCopyV, currentFrameData.isNew, currentFrameData.socketText, currentFrameData.selectDeviceIds);
            }
            catch (Exception ex)
            {
                FlashLogger.Error(ex.Message);
            }
        }
    }
}
