/*
 * Declares Win32 constants, interop structs and imports from user32, gdi32 and kernel32, used for
 * window styling, layered-window drawing and reading the screen DPI. Each DPI member opens a
 * device context for the whole screen, reads one capability, and releases it on every access. The
 * scale members divide that reading by the 96-dpi baseline. AddWindowExStyle ORs flags into a
 * window's extended style, and SetFormToolWindowStyle uses it to give a form the tool-window flag.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms;
using System.ComponentModel;
using System.Windows.Interop;

namespace ValdeTec.Tools
{
    public class Win32
    {
        /// <summary>
        /// This field is static but not const, so a value assigned at runtime is what
        /// SetFormToolWindowStyle applies.
        /// </summary>
        public static int WS_EX_TOOLWINDOW = 0x00000080;

        /// <summary>
        /// CS_DropSHADOW is a class style bit, read and written through GetClassLong and
        /// SetClassLong at index GCL_STYLE.
        /// </summary>
        public const int CS_DropSHADOW = 0x20000;
        public const int GCL_STYLE = (-26);

        /// <summary>
        /// These are indexes passed to GetDeviceCaps: HORZRES and VERTRES give the screen size in
        /// pixels, and LOGPIXELSX and LOGPIXELSY give logical dots per inch.
        /// </summary>
        private const int HORZRES = 8;
        private const int VERTRES = 10;

        private const int LOGPIXELSX = 88;
        private const int LOGPIXELSY = 90;

        // Old School Desktop Resolution:
        private const int DESKTOPVERTRES = 117;
        private const int DESKTOPHORZRES = 118;
        /// <summary>
        /// Size and Point mirror the native SIZE and POINT structs, each two ints, and are passed
        /// by ref to UpdateLayeredWindow.
        /// </summary>
        public struct Size
        {
            public int cx;
            public int cy;
            public Size(int x, int y)
            { cx = x; cy = y; }
        }
        public struct Point
        {
            public int x;
            public int y;

            public Point(int x, int y)
            {
                this.x = x;
                this.y = y;
            }
        }

        public const int GWL_EXSTYLE = -20;
        public const Byte AC_SRC_OVER = 0x00;
        public const int ULW_ALPHA = 0x00000002;
        public const byte AC_SRC_ALPHA = 0x01;

        /// <summary>
        /// Pack = 1 keeps the four bytes adjacent, matching the native 4-byte layout. AC_SRC_OVER
        /// fills BlendOp, AC_SRC_ALPHA fills AlphaFormat, and ULW_ALPHA as dwFlags tells
        /// UpdateLayeredWindow to apply this blend.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct BLENDFUNCTION
        {
            public byte BlendOp;
            public byte BlendFlags;
            public byte SourceConstantAlpha;
            public byte AlphaFormat;
        }

        [DllImport("user32.dll", EntryPoint = "SetClassLong", CharSet = CharSet.Auto)]
        public static extern int SetClassLong(IntPtr hwnd, int nIndex, int dwNewLong);
        [DllImport("user32.dll", EntryPoint = "GetClassLong", CharSet = CharSet.Auto)]
        public static extern int GetClassLong(IntPtr hwnd, int nIndex);
        [DllImport("kernel32.dll")]
        public static extern bool AllocConsole();
        [DllImport("User32.dll")]
        public static extern IntPtr GetDC(IntPtr ptr);
        [DllImport("gdi32.dll", EntryPoint = "CreateCompatibleDC")]
        public static extern IntPtr CreateCompatibleDC(IntPtr hdc);
        [DllImport("gdi32.dll")]
        public static extern int GetDeviceCaps(
             IntPtr hdc, // handle to DC
             int nIndex // index of capability 
        );    // GetDeviceCaps

        [DllImport("User32.dll")]
        public static extern IntPtr ReleaseDC(
            IntPtr hWnd, // handle of window 
            IntPtr hDc  // handle of device context 
        );

        /// <summary>
        /// Both functions return the previous style value; AddWindowExStyle treats a zero result
        /// from either one as failure.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int GetWindowLong(IntPtr hwnd, int index);

        [DllImport("user32.dll")]
        public static extern int SetWindowLong(IntPtr hwnd, int index, int newValue);

        [DllImport("gdi32.dll", ExactSpelling = true)]
        public static extern IntPtr SelectObject(IntPtr hDC, IntPtr hObj);

        [DllImport("gdi32.dll", ExactSpelling = true, SetLastError = true)]
        public static extern int DeleteDC(IntPtr hDC);

        [DllImport("gdi32.dll", ExactSpelling = true, SetLastError = true)]
        public static extern int DeleteObject(IntPtr hObj);

        /// <summary>
        /// Returns nonzero on success; SetLastError lets Marshal.GetLastWin32Error report the
        /// reason for a failure.
        /// </summary>
        [DllImport("user32.dll", ExactSpelling = true, SetLastError = true)]
        public static extern int UpdateLayeredWindow
        (
            IntPtr hwnd,                     // handle to layered window
            IntPtr hdcDst,                  // handle to screen DC
            ref Point pptDst,              // new screen position
            ref Size psize,                  // new size of the layered window
            IntPtr hdcSrc,                  // handle to surface DC
            ref Point pptSrc,              // layer position
            int crKey,                            // color key
            ref BLENDFUNCTION pblend,           // blend function
            int dwFlags                         // options
        );

        public static int DpiX
        {
            get
            {
                // A zero window handle gives a device context for the whole screen, and that same
                // zero handle is passed back when releasing it.
                IntPtr hdc = GetDC(IntPtr.Zero);
                int dpi = GetDeviceCaps(hdc, LOGPIXELSX);
                ReleaseDC(IntPtr.Zero, hdc);
                return dpi;
            }
        }

        public static int DpiY
        {
            get
            {
                IntPtr hdc = GetDC(IntPtr.Zero);
                int dpi = GetDeviceCaps(hdc, LOGPIXELSY);
                ReleaseDC(IntPtr.Zero, hdc);
                return dpi;
            }
        }

        public static float ScaleX
        {
            get
            {
                // 96 dpi is 100% scaling, so 144 dpi gives 1.5 and 120 dpi gives 1.25.
                return DpiX / 96f;
            }
        }

        public static float ScaleY
        {
            get
            {
                return DpiY / 96f;
            }
        }

        public static float GetPositionScale()
        {
            IntPtr hdc = GetDC(IntPtr.Zero);
            var dpi = GetDeviceCaps(hdc, LOGPIXELSX);
            ReleaseDC(IntPtr.Zero, hdc);
            // DPI becomes a rounded percentage: 120 gives 125, 144 gives 150 and 168 gives 175.
            // Any other percentage, including 100, falls to the default of 1.
            int num = System.Convert.ToInt32(dpi / 96.0f * 100);
            switch (num)
            {
                // 125% maps to 0.8, which is exactly 1/1.25. 150% and 175% map to 0.65 and 0.575,
                // which are close to but not equal to their reciprocals.
                case 125:
                    return 0.8f;
                case 150:
                    return 0.65f;
                case 175:
                    return 0.575f;
                default:
                    return 1f;
            }

        }

        public static void AddWindowExStyle(IntPtr hwnd, int val)
        {
            // Zero is taken as failure, so a window whose extended style really is zero also
            // throws here.
            int styles = GetWindowLong(hwnd, GWL_EXSTYLE);
            if (styles == 0)
                throw new Win32Exception();
            // val is ORed in, so existing bits are kept and this method can only add styles, never
            // remove them.
            if (SetWindowLong(hwnd, GWL_EXSTYLE, styles | val) == 0)
                throw new Win32Exception();
        }

        public static void SetFormToolWindowStyle(Form form)
        {
            // Reading form.Handle creates the native window if it does not exist yet. The
            // tool-window flag keeps the form off the taskbar.
            AddWindowExStyle(form.Handle, WS_EX_TOOLWINDOW);
        }
    }
}
