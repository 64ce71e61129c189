/*
 * Creates a singleton ring buffer of 1024 MessageBufferLoop slots and a pool of four
 * ShareDisruptorLoopHandler workers, and starts them when Instance is first read. Each published
 * message goes to exactly one worker. Stop shuts the disruptor and its workers down.
 */
using Disruptor;
using ValdeTec.Network;
using ValdeTec.Network.UDPSDK;
using ValdeTec.Tools;
using Timer = System.Threading.Timer;
using System;

namespace ValdeTec.Disruptor.Sharp
{
    internal class ShareDisruptorLoopClient
    {
        private static readonly Lazy<ShareDisruptorLoopClient>
lazy =
 new Lazy<ShareDisruptorLoopClient>
 (() => new ShareDisruptorLoopClient());

        public static ShareDisruptorLoopClient Instance { get { return lazy.Value; } }

        public global::Disruptor.Dsl.Disruptor<MessageBufferLoop> disruptor;
        private ShareDisruptorLoopClient()
        {
            disruptor = new global::Disruptor.Dsl.Disruptor<MessageBufferLoop>(() => new MessageBufferLoop(), 1024);

            ShareDisruptorLoopHandler[] handlers = new ShareDisruptorLoopHandler[4];
            for (int i = 0; i < handlers.Length; i++)
            {
                handlers[i] = new ShareDisruptorLoopHandler();
            }
            // Each message goes to one of the four workers, so messages with the same ShareId may
            // be handled in parallel.
            disruptor.HandleEventsWithWorkerPool(handlers);

            disruptor.Start();
        }
        public void Stop()
        {
            disruptor.Shutdown();
        }

    }
}
