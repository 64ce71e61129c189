/*
 * Sets up a second singleton ring buffer of 1024 CopyTextData slots, consumed by a pool of three
 * SmallCopyTextHandler workers, with each event going to exactly one worker. The handler's OnEvent
 * has an empty body, so an event published here is claimed by a worker and its slot is released
 * without any call into the rest of the program. Stop shuts the pool down.
 */
using Disruptor;
using Disruptor.Dsl;
using ValdeTec.Disruptor.CopyText.Host;
using ValdeTec.Disruptor.Decode.Host;
using ValdeTec.Disruptor.Web.Small;
using ValdeTec.Tools;
using System;

namespace ValdeTec.Disruptor.CopyText.Small
{
    internal class CopyTextSmallClient
    {
        private static readonly Lazy<CopyTextSmallClient>
lazy =
new Lazy<CopyTextSmallClient>
(() => new CopyTextSmallClient());

        public static CopyTextSmallClient Instance { get { return lazy.Value; } }

        public global::Disruptor.Dsl.Disruptor<CopyTextData> disruptor;
        private CopyTextSmallClient()
        {
            disruptor = new global::Disruptor.Dsl.Disruptor<CopyTextData>(() => new CopyTextData(), 1024);

            SmallCopyTextHandler[] handlers = new SmallCopyTextHandler[3];
            for (int i = 0; i < handlers.Length; i++)
            {
                handlers[i] = new SmallCopyTextHandler();
            }
            disruptor.HandleEventsWithWorkerPool(handlers);

            disruptor.Start();
        }
        public void Stop()
        {
            disruptor.Shutdown();
        }
    }

    public class SmallCopyTextHandler : IWorkHandler<CopyTextData>
    { 

        public void OnEvent(CopyTextData currentFrameData)
        {
        }
    }
}
