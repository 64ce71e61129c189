/*
 * Debounce and throttle extension methods that share one static timer per kind across all callers,
 * so calls from any window cancel or block each other; actions run synchronously through the
 * passed object's Dispatcher.
 */
using System;
using System.Timers;
using Timer = System.Timers.Timer;
using System.Windows.Threading;

namespace ValdeTec.Api.Common
{
    public static class Debouncer
    {
        #region Debounce

        static object _dbcObj = new object();
        static Timer _timerDbc;
        /// <summary>
        /// Each call disposes the pending timer and starts a one-shot one, so with 500 ms, calls at
        /// 0, 300 and 600 ms run only the last action, near 1100 ms.
        /// </summary>
        public static void Debounce(this DispatcherObject dispatcherObject, Action action,int timeMs = 500)
        {
            lock (_dbcObj)
            {
                _timerDbc?.Dispose();
                _timerDbc = new Timer(timeMs);
                _timerDbc.AutoReset = false;
                _timerDbc.Elapsed += (o, e) =>
                {
                    // Clears the static field from the timer thread only if it still holds this
                    // timer; a timer replaced by a newer Debounce call does nothing.
                    var t = (Timer)o;
                    t.Stop();
                    t.Close();
                    lock (_dbcObj)
                    {
                        if (_timerDbc != t)
                            return;
                        _timerDbc = null;
                    }
                    dispatcherObject.Dispatcher.Invoke(action);
                };
                _timerDbc.Start();
            }
        }

        #endregion

        #region Throttle

        static object _trtObj = new object();
        static Timer _timerTrt;
        /// <summary>
        /// Runs the first action immediately; calls within timeMs find _timerTrt set and drop
        /// theirs, so with 2000 ms a call at 1500 ms is ignored and one at 2100 ms runs.
        /// </summary>
        public static void Throttle(this DispatcherObject dispatcherObject, Action action,int timeMs = 2000)
        {
            bool run = false;
            lock (_trtObj)
            {
                if (_timerTrt == null)
                {
                    _timerTrt = new Timer(timeMs);
                    _timerTrt.AutoReset = false;
                    _timerTrt.Elapsed += (o, e) =>
                    {
                        _timerTrt.Stop();
                        _timerTrt.Close();
                        _timerTrt = null;
                    };
                    _timerTrt.Start();
                    run = true;
                }
            }
            // Invoke sits outside the lock, so _trtObj is not held while the caller waits for the
            // UI thread.
            if (run)
                dispatcherObject.Dispatcher.Invoke(action); // Do it now. 
        }

        #endregion
    }
}
