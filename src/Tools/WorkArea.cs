using System.Windows;

namespace ValdeTec
{
    /// <summary>
    /// 主屏幕工作区（不含任务栏）的尺寸，WPF 单位
    /// </summary>
    public static class WorkArea
    {
        /// <summary>
        /// Read on every access, so a moved or resized taskbar is picked up.
        /// </summary>
        public static double Width => SystemParameters.WorkArea.Width;

        public static double Height => SystemParameters.WorkArea.Height;
    }
}
