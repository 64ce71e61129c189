/*
 * Debounce and throttle helpers that share one static timer per kind across all callers of this
 * class; actions run synchronously on the supplied object's Dispatcher.
 */
using System;
using System.Timers;
using Timer = System.Timers.Timer;
using System.Windows.Threading;

namespace ValdeTec.Api.Common
{
    public static class Debouncer3
    {
        #region Debounce

        static object _dbcObj = new object();
        static Timer _timerDbc;
        public static void Debounce(this DispatcherObject dispatcherObject, Action action, int timeMs = 500)

        {
            lock (_dbcObj)
            {
                _timerDbc?.Dispose();
                // The local copy lets the Elapsed handler tell whether it still belongs to the
                // current timer; if a later call replaced it, the handler returns.
                var timer = _timerDbc = new Timer(timeMs);
                _timerDbc.AutoReset = false;
                _timerDbc.Elapsed += (o, e) =>
                {
                    lock (_dbcObj)
                    {
                        if (_timerDbc != timer) return;
                        // Stop, Close and clearing the field all happen under the lock, so a
                        // Debounce call never finds a closed timer still stored in the field.
                        _timerDbc.Stop();
                        _timerDbc.Close();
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
        /// The first call runs its action and starts a one-shot timer, and further calls do nothing
        /// until the timer elapses and clears _timerTrt; with 2000 ms, calls at 0 and 1000 ms run
        /// the action once.
        /// </summary>
        public static void Throttle(this DispatcherObject dispatcherObject, Action action, int timeMs = 2000)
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
            if (run)
                dispatcherObject.Dispatcher.Invoke(action); // Do it now. 
        }

        #endregion
    }
}
