/*
 * Runs queued actions on a fixed pool of worker tasks reading from an unbounded channel. A pending
 * counter and a manual-reset event let WaitAll block until everything queued so far has finished.
 * Enqueue raises the counter and resets the event before writing. The worker that brings the
 * counter back to zero sets the event.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;

namespace ValdeTec.Api.FFmpeg
{
    public sealed class TaskProcessor
    {
        private readonly Channel<Func<ValueTask>> _channel;
        private readonly Task[] _workers;
        /// <summary>
        /// It starts set, so WaitAll returns at once when nothing has been queued.
        /// </summary>
        private readonly ManualResetEventSlim _completionEvent = new(initialState: true);
        private int _pendingCount;
        private readonly object _eventLock = new();

        public TaskProcessor(int workerCount)
        {
            // SingleWriter = true promises the channel only one writer at a time, so Enqueue
            // should not be called concurrently.
            _channel = Channel.CreateUnbounded<Func<ValueTask>>(new UnboundedChannelOptions
            {
                SingleReader = false,
                SingleWriter = true,
                AllowSynchronousContinuations = true
            });

            // With a workerCount of 0, no worker reads the channel, so WaitAll after any Enqueue
            // never returns.
            _workers = new Task[workerCount];
            for (int i = 0; i < workerCount; i++)
            {
                _workers[i] = Task.Run(WorkerLoopAsync);
            }
        }

        private async Task WorkerLoopAsync()
        {
            while (await _channel.Reader.WaitToReadAsync().ConfigureAwait(false))
            {
                while (_channel.Reader.TryRead(out var taskFunc))
                {
                    try
                    {
                        await taskFunc().ConfigureAwait(false);
                    }
                    catch (Exception)
                    {
                        // A failing action must not stop this worker.
                    }
                    finally
                    {
                        // Decrement-and-set shares Enqueue's lock, so a Set can never land after a
                        // newer Reset and release WaitAll too early.
                        lock (_eventLock)
                        {
                            if (Interlocked.Decrement(ref _pendingCount) == 0)
                            {
                                _completionEvent.Set();
                            }
                        }
                    }
                }
            }
        }

        public void Enqueue(Action action)
        {
            lock (_eventLock)
            {
                Interlocked.Increment(ref _pendingCount);
                _completionEvent.Reset();
            }
            // An unbounded channel refuses a write only once its writer is completed; the count is
            // then rolled back so WaitAll does not wait on an action that never runs.
            if (!_channel.Writer.TryWrite(() =>
            {
                action();
                return default;
            }))
            {
                lock (_eventLock)
                {
                    if (Interlocked.Decrement(ref _pendingCount) == 0)
                    {
                        _completionEvent.Set();
                    }
                }
            }
        }

        public void WaitAll()
        {
            _completionEvent.Wait();
        }
    }
}
