/*
 * Holds a singleton ring buffer of 1024 CurrentRenderData slots, drained by a pool of three
 * SmallRenderHandler workers. Each event goes to exactly one worker. The worker passes the event's
 * action to TaskProcessor2.WorkerLoop, so at most three render actions run at the same time. Stop
 * shuts the pool down.
 */
using Disruptor;
using Disruptor.Dsl;
using ValdeTec.Api.Disruptor.Decode.Render;
using ValdeTec.Api.FFmpeg;
using System;

namespace ValdeTec.Disruptor.Decode.Small
{
    internal class RenderSmallClient
    {
        private static readonly Lazy<RenderSmallClient>
lazy =
new Lazy<RenderSmallClient>
(() => new RenderSmallClient());

        public static RenderSmallClient Instance { get { return lazy.Value; } }

        public global::Disruptor.Dsl.Disruptor<CurrentRenderData> disruptor;
        private RenderSmallClient()
        {
            disruptor = new global::Disruptor.Dsl.Disruptor<CurrentRenderData>(() => new CurrentRenderData(), 1024);

            SmallRenderHandler[] handlers = new SmallRenderHandler[3];
            for (int i = 0; i < handlers.Length; i++)
            {
                handlers[i] = new SmallRenderHandler();
            }
            disruptor.HandleEventsWithWorkerPool(handlers);

            disruptor.Start();
        }
        public void Stop()
        {
            disruptor.Shutdown();
        }
    }

    public class SmallRenderHandler : IWorkHandler<CurrentRenderData>
    {
        public void OnEvent(CurrentRenderData currentFrameData)
        {
            // The worker is busy until WorkerLoop returns, and the slot is not released before
            // then.
            TaskProcessor2.WorkerLoop(currentFrameData.action);
        }
    }
}
