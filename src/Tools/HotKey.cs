using System.Runtime.InteropServices;
using System.Windows.Input;

namespace ValdeTec.Tools
{
    /// <summary>
    /// 系统全局热键（user32 RegisterHotKey），触发时窗口收到 WM_HOTKEY，wParam 为 id
    /// </summary>
    public static class HotKey
    {
        /// <summary>
        /// Values are the Win32 MOD_ flags, so the enum is cast straight to fsModifiers.
        /// </summary>
        [Flags]
        public enum KeyModifiers
        {
            None = 0,
            Alt = 1,
            Ctrl = 2,
            Shift = 4,
            WindowsKey = 8,
            AltCtrl = Alt | Ctrl,
            AltShift = Alt | Shift,
            CtrlShift = Ctrl | Shift
        }

        [DllImport("user32.dll", SetLastError = true, EntryPoint = "RegisterHotKey")]
        private static extern bool RegisterHotKeyNative(IntPtr hWnd, int id, uint fsModifiers, uint vk);

        [DllImport("user32.dll", SetLastError = true, EntryPoint = "UnregisterHotKey")]
        private static extern bool UnregisterHotKeyNative(IntPtr hWnd, int id);

        /// <summary>
        /// False when the combination is already taken by another program or the id is in use;
        /// SetLastError lets the caller read the reason.
        /// </summary>
        public static bool RegisterHotKey(IntPtr hWnd, int id, KeyModifiers modifiers, Key key)
        {
            // WPF Key values are not virtual-key codes, so the key is converted first.
            return RegisterHotKeyNative(hWnd, id, (uint)modifiers, (uint)KeyInterop.VirtualKeyFromKey(key));
        }

        public static bool UnregisterHotKey(IntPtr hWnd, int id)
        {
            return UnregisterHotKeyNative(hWnd, id);
        }
    }
}
