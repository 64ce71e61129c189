using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using ValdeTec.Views.Pages;
using Wpf.Ui.Controls;

namespace ValdeTec.Views.Windows
{
    /// <summary>
    /// 单独窗口显示的主控设备(HostDevicePage)。窗口登记在 PublicVar.HostDeviceWindowDic(按设备ID)，
    /// 关闭窗口即关闭页面，页面关闭也会关掉窗口。
    /// </summary>
    public partial class HostDeviceWindow : UiWindow
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        [DllImport("user32.dll")]
        private static extern bool ClipCursor(ref RECT rect);

        [DllImport("user32.dll", EntryPoint = "ClipCursor")]
        private static extern bool ClipCursorNone(IntPtr rect);

        public HostDevicePage hostDevicePage;
        public bool isClose = false;
        /// <summary>
        /// Mouse-look of a key map wants the cursor kept inside the video.
        /// </summary>
        private bool isClip = false;
        /// <summary>
        /// A dialog is open over the page: the cursor is let out until it closes.
        /// </summary>
        private bool isPass = false;
        private readonly string deviceId;

        public HostDeviceWindow(string title, HostDevicePage page)
        {
            hostDevicePage = page;
            deviceId = page.ViewModel.DeviceId;
            InitializeComponent();
            Title = title;
            hostDevicePage.titleBar.Title = title;
            hostFrame.Navigate(hostDevicePage);
            PublicVar.HostDeviceWindowDic[deviceId] = this;
            setTextBoxImeMode(PublicVar.Setting.isUseIme == "2");
            // The key box of this window feeds the same input path as the main window's.
            textBox1.TextChanged += PublicVar.ThisWin.textBox1_TextChanged;
            textBox1.PreviewKeyDown += PublicVar.ThisWin.textBox1_PreviewKeyDown;
            textBox1.PreviewKeyUp += PublicVar.ThisWin.textBox1_PreviewKeyUp;
            Loaded += (sender, e) => KeepInWorkArea();
            LocationChanged += (sender, e) => ReClip();
            SizeChanged += (sender, e) => ReClip();
            Activated += (sender, e) => ReClip();
            // Another window taking focus gets the cursor back; activation clips it again.
            Deactivated += (sender, e) => ClipCursorNone(IntPtr.Zero);
            Closing += OnWindowClosing;
        }

        private void OnWindowClosing(object sender, CancelEventArgs e)
        {
            isClose = true;
            ReleaseCursor();
            PublicVar.HostDeviceWindowDic.TryRemove(new KeyValuePair<string, HostDeviceWindow>(deviceId, this));
            // Closing the window ends the page too; when the page started the close, it is already
            // closed and this does nothing.
            hostDevicePage.Close();
            if (Owner != null)
            {
                Owner.Activate();
            }
        }

        /// <summary>
        /// The video size changed (host size, full screen, 1:1): the window follows its content.
        /// Full screen starts at the work area's corner; otherwise the window is kept on screen.
        /// </summary>
        public void ResetSize()
        {
            SizeToContent = SizeToContent.WidthAndHeight;
            UpdateLayout();
            if (hostDevicePage.ViewModel.CurrentIsFull)
            {
                Left = SystemParameters.WorkArea.Left;
                Top = SystemParameters.WorkArea.Top;
            }
            KeepInWorkArea();
        }

        /// <summary>
        /// Width and height swapped with the rotation; the window takes the new size.
        /// </summary>
        public void RotateAction()
        {
            ResetSize();
        }

        public void SetPass(bool _isPass)
        {
            isPass = _isPass;
            if (isPass)
            {
                ClipCursorNone(IntPtr.Zero);
            }
            else
            {
                ReClip();
            }
        }

        public void SetTitle(string name, int no)
        {
            Title = $"{no}-{name}";
            hostDevicePage.titleBar.Title = Title;
        }

        /// <summary>
        /// Frees the cursor and stops keeping it in the window.
        /// </summary>
        public void ReleaseCursor()
        {
            isClip = false;
            ClipCursorNone(IntPtr.Zero);
        }

        /// <summary>
        /// Keeps the cursor inside the video area (below the page's title bar) until ReleaseCursor.
        /// </summary>
        public void UpdateCursorClip()
        {
            isClip = true;
            ReClip();
        }

        /// <summary>
        /// 设置按键输入框的输入法：true 开启(中文等输入法可用)，false 关闭(按键原样发送)。
        /// </summary>
        public void setTextBoxImeMode(bool isOpen)
        {
            InputMethod.SetIsInputMethodEnabled(textBox1, isOpen);
            if (isOpen)
            {
                InputMethod.SetPreferredImeState(textBox1, InputMethodState.On);
            }
        }

        private void ReClip()
        {
            if (!isClip || isPass || isClose || !IsActive || !IsLoaded)
            {
                return;
            }
            // PointToScreen answers device pixels, which is what ClipCursor takes.
            var topLeft = hostFrame.PointToScreen(new Point(0, hostDevicePage.titleBar.ActualHeight));
            var bottomRight = hostFrame.PointToScreen(new Point(hostFrame.ActualWidth, hostFrame.ActualHeight));
            var rect = new RECT
            {
                Left = (int)topLeft.X,
                Top = (int)topLeft.Y,
                Right = (int)bottomRight.X,
                Bottom = (int)bottomRight.Y,
            };
            ClipCursor(ref rect);
        }

        private void KeepInWorkArea()
        {
            var area = SystemParameters.WorkArea;
            if (Left + ActualWidth > area.Right)
            {
                Left = Math.Max(area.Left, area.Right - ActualWidth);
            }
            if (Top + ActualHeight > area.Bottom)
            {
                Top = Math.Max(area.Top, area.Bottom - ActualHeight);
            }
            if (Left < area.Left)
            {
                Left = area.Left;
            }
            if (Top < area.Top)
            {
                Top = area.Top;
            }
        }
    }
}
