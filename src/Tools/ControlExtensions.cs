using System.Windows.Threading;

namespace ValdeTec.Controls
{
    public static class ControlExtensions
    {
        /// <summary>
        /// 在控件所属的 UI 线程上执行：已在该线程则直接执行，否则同步调度过去
        /// </summary>
        public static void InvokeOnUiThreadIfRequired(this DispatcherObject control, Action action)
        {
            if (control.Dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                // Invoke blocks the calling thread until the action has finished on the UI thread.
                control.Dispatcher.Invoke(action);
            }
        }
    }
}
