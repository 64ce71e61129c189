/*
 * Counts actions published as events on RenderSmallClient's disruptor and lets a caller block in
 * WaitAll until every one has run. Enqueue raises the count, resets the event and publishes the
 * action. WorkerLoop runs one action and lowers the count, setting the event when it reaches zero.
 */
using ValdeTec.Api.Disruptor.Decode.Render;
using ValdeTec.Disruptor.Decode.Small;
using System;
using System.Threading;

namespace ValdeTec.Api.FFmpeg
{
    public class TaskProcessor2
    {
        private readonly static ManualResetEventSlim _completionEvent = new(initialState: true); 
        private static int _pendingCount;
        private readonly static object _countLock = new object();

        public static void WorkerLoop(Action action)
        {
            try
            {
                action();
            }
            finally
            {
                if (Interlocked.Decrement(ref _pendingCount) == 0)
                {
                    lock (_countLock)
                    {
                        // The count is re-read under the lock, since an Enqueue may have raised it
                        // after the decrement; only a count still at zero sets the event.
                        if (Volatile.Read(ref _pendingCount) == 0)
                        {
                            _completionEvent.Set();
                        }
                    }
                }
            }
        }
        static object lockooo = new object();
        public static void Enqueue(Action action)
        {
            lock (_countLock)
            {
                Interlocked.Increment(ref _pendingCount);
                _completionEvent.Reset();
            }
            // Serialises claiming and publishing ring-buffer slots across concurrent callers.
            lock (lockooo)
            {
                using (var context = RenderSmallClient.Instance.disruptor.PublishEvent())
                {
                    var data = context.Event();
                    data.action = action;
                }
            }
        }
        public static void WaitAll()
        {
            _completionEvent.Wait();
        }
    }
}
