namespace ValdeTec
{
    /// <summary>
    /// 屏幕 DPI 缩放比例（相对 96 DPI），用于设备像素与 WPF 单位的换算
    /// </summary>
    public static class DpiHelper
    {
        public static float xAdapter = 1f;
        public static float yAdapter = 1f;

        static DpiHelper()
        {
            GetDpi(out _, out _);
        }

        /// <summary>
        /// 读取当前屏幕 DPI，并更新 xAdapter/yAdapter
        /// </summary>
        public static void GetDpi(out float dpiX, out float dpiY)
        {
            dpiX = 96f;
            dpiY = 96f;
            try
            {
                dpiX = Tools.Win32.DpiX;
                dpiY = Tools.Win32.DpiY;
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                // 非 Windows 系统没有 GDI，按 96 DPI 计算
            }
            xAdapter = dpiX / 96f;
            yAdapter = dpiY / 96f;
        }
    }
}
