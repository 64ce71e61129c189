/*
 * Delays UI-bound actions until calls stop arriving for a set time. Debounce<T> wraps an action in
 * a delegate that restarts one timer on every call. UiOptimizedDebouncer and
 * HighPerformanceDebouncer are extension methods on a DispatcherObject that keep one context per
 * string key in a static dictionary, so calls with the same key from any window replace each
 * other. The surviving action is posted to the Dispatcher captured when that key was first used,
 * and HighPerformanceDebouncer also sweeps keys that have been idle for over five minutes.
 */
using System.Threading;
using System.Collections.Concurrent;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace ValdeTec.Api.Common
{
    /// <summary>
    /// Each instance holds one timer, so every delegate returned by its Create calls shares it and
    /// restarts the others' wait.
    /// </summary>
    public class Debounce<T>
    {
        private Timer _timer;
        private Action<T> _action;

        /// <summary>
        /// With a 300 ms timeout, calls at 0 and 200 ms run the action once, near 500 ms, with the
        /// second argument; the callback runs on a thread-pool thread and reads the _action field
        /// when it fires, so a later Create on the same instance changes what earlier delegates
        /// run.
        /// </summary>
        public Action<T> Create(Action<T> action, TimeSpan timeout)
        {
            _action = action;
            return param =>
            {
                _timer?.Dispose();
                _timer = new Timer(_ => _action(param), null, timeout, TimeSpan.FromMilliseconds(-1));
            };
        }
    }

    /// <summary>
    /// UI优化版防抖器：支持严格顺序执行与上下文隔离
    /// </summary>
    public static class UiOptimizedDebouncer
    {
        private static readonly ConcurrentDictionary<string, UiDebounceContext> _contexts = new ConcurrentDictionary<string, UiDebounceContext>();

        /// <summary>
        /// The context and its Dispatcher come from the first caller for a key, and nothing here
        /// removes them, so later callers with that key reuse that Dispatcher.
        /// </summary>
        public static void Debounce(this DispatcherObject dispatcherObject, Action action, string key = "default", int delayMs = 500)
        {
            _contexts.GetOrAdd(key, k => new UiDebounceContext(dispatcherObject.Dispatcher)).Schedule(action, delayMs);
        }

        private class UiDebounceContext
        {
            private readonly Dispatcher _dispatcher;
            private CancellationTokenSource _cts;
            private long _version;
            private readonly object _syncRoot = new object();

            public UiDebounceContext(Dispatcher dispatcher)
            {
                _dispatcher = dispatcher;
            }

            /// <summary>
            /// Each call cancels the previous wait and increments _version. For example, with 500
            /// ms, calls at 0 and 200 ms get versions 1 and 2; the first delay is cancelled and its
            /// TaskCanceledException is swallowed, so only the second dispatches, near 700 ms.
            /// </summary>
            public void Schedule(Action action, int delayMs)
            {
                lock (_syncRoot)
                {
                    _cts?.Cancel();
                    _cts?.Dispose();
                    _cts = new CancellationTokenSource();
                    var currentVersion = ++_version;

                    Task.Run(async () =>
                    {
                        try
                        {
                            await Task.Delay(delayMs, _cts.Token);

                            lock (_syncRoot)
                            {
                                // 双重验证防止延迟更新或取消后的执行
                                if (currentVersion == _version && !_cts.Token.IsCancellationRequested)
                                {
                                    // 异步派发，执行前再次确认有效性
                                    _dispatcher.BeginInvoke((Action)(() =>
                                    {
                                        lock (_syncRoot)
                                        {
                                            // This check is repeated on the UI thread because a
                                            // Schedule call between BeginInvoke and here raises
                                            // _version and suppresses this action; the action runs
                                            // inside the lock, so concurrent Schedule calls wait
                                            // for it.
                                            if (currentVersion == _version)
                                            {
                                                action();
                                            }
                                        }
                                    }));
                                }
                            }
                        }
                        catch (TaskCanceledException) { }
                    });
                }
            }
        }
    }

    /// <summary>
    /// 高性能防抖器（线程安全实现）
    /// 特性：
    /// 1. 精确的顺序执行控制
    /// 2. 无竞态条件的并发处理
    /// 3. 带过期清理机制
    /// </summary>
    public static class HighPerformanceDebouncer
    {
        private static readonly ConcurrentDictionary<string, DebounceOperation> _operations = new ();
        private static readonly Timer _sweepTimer;

        static HighPerformanceDebouncer()
        {
            // 每分钟清理一次过期操作
            _sweepTimer = new Timer(_ => SweepExpiredOperations(), null,
                TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(1));
        }

        public static void Debounce(this DispatcherObject dispatcherObject, Action action, int delayMs = 500, string key = "default")
        {
            _operations.GetOrAdd(key, k => new DebounceOperation(dispatcherObject.Dispatcher))
                      .Schedule(action, delayMs);
        }

        /// <summary>
        /// The keys are copied into a list before removal starts; a removed key gets a fresh
        /// operation on its next Debounce call.
        /// </summary>
        private static void SweepExpiredOperations()
        {
            foreach (var key in _operations.Where(kvp => kvp.Value.IsExpired)
                                          .Select(kvp => kvp.Key)
                                          .ToList())
            {
                _operations.TryRemove(key, out _);
            }
        }

        /// <summary>
        /// Keeps the latest action and one reusable timer; _isExecuting and _tickMissed make a tick
        /// that arrives while an action is still running on the UI thread get replayed afterwards.
        /// </summary>
        private class DebounceOperation
        {
            private readonly Dispatcher _dispatcher;
            private Timer _timer;
            private readonly object _syncRoot = new ();
            private Action _pendingAction;
            private volatile bool _isExecuting;
            private bool _tickMissed;
            private DateTime _lastActivity = DateTime.UtcNow;

            public bool IsExpired => DateTime.UtcNow - _lastActivity > TimeSpan.FromMinutes(5);

            public DebounceOperation(Dispatcher dispatcher)
            {
                _dispatcher = dispatcher;
            }

            public void Schedule(Action action, int delayMs)
            {
                _lastActivity = DateTime.UtcNow;

                lock (_syncRoot)
                {
                    _pendingAction = action;
                    // A new wait is armed below, so any earlier missed tick no longer needs
                    // replaying.
                    _tickMissed = false;

                    // 重用Timer实例
                    if (_timer == null)
                    {
                        _timer = new Timer(ExecuteAction, null,
                            Timeout.Infinite, Timeout.Infinite);
                    }

                    // 精确的重新计时
                    _timer.Change(delayMs, Timeout.Infinite);
                }
            }

            private void ExecuteAction(object state)
            {
                Action actionToExecute = null;

                lock (_syncRoot)
                {
                    // 再次检查是否应该执行
                    if (_isExecuting || _pendingAction == null)
                    {
                        // For example, A is running on the UI thread, Schedule(B, 100) stores B,
                        // and the tick at 100 ms lands here while A still runs; the flag makes the
                        // finally block re-arm the timer at 0, so B runs after A.
                        _tickMissed = _isExecuting && _pendingAction != null;
                        return;
                    }

                    actionToExecute = _pendingAction;
                    _pendingAction = null;
                    _isExecuting = true;
                }

                try
                {
                    _dispatcher.BeginInvoke((Action)(() =>
                    {
                        try
                        {
                            actionToExecute?.Invoke();
                        }
                        finally
                        {
                            lock (_syncRoot)
                            {
                                _isExecuting = false;
                                if (_tickMissed)
                                {
                                    _tickMissed = false;
                                    // Due time 0 fires at once on a thread-pool thread,
                                    // re-entering ExecuteAction for the pending action.
                                    _timer.Change(0, Timeout.Infinite);
                                }
                            }
                        }
                    }));
                }
                catch
                {
                    // If BeginInvoke itself throws, the flag is reset so later ticks are not
                    // blocked, and then the exception is rethrown.
                    lock (_syncRoot)
                    {
                        _isExecuting = false;
                    }
                    throw;
                }
            }

            public void Dispose()
            {
                _timer?.Dispose();
            }
        }
    }

}
