/*
 * Manages the main window's layout and a set of static helpers around it. WndProc calls
 * RestartLocation on a display change. RestartLocation resizes the window to the screens' working
 * area, then tears down and rebuilds the shared D3D image surface and the per-device host
 * renderers in a fixed order. RestartSmall repeats only the shared-surface part. SetIsPanelRight
 * moves the drawer between grid columns and refreshes DrawerPanelLeftWidth, which is added into
 * the surface width. The static members handle shutdown, bounded waits for UILogin.isCompleUI,
 * connection statistics kept in StatisticsConnectSuccessDic and DeviceOffice, and ADB monitors and
 * servers looked up by port.
 */
using ValdeTec.Api.Common;
using ValdeTec.Api.Decode;
using ValdeTec.Api.FFmpeg;
using ValdeTec.Controls;
using ValdeTec.Network;
using ValdeTec.Tools;
using ValdeTec.UIHandle;
using ValdeTec.Views.Pages;
using log4net;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Threading;
using Wpf.Ui.Appearance;
using Wpf.Ui.Controls.Interfaces;
using Wpf.Ui.Mvvm.Contracts;
using Wpf.Ui.Mvvm.Services;
using AdvancedSharpAdbClient;
using AdvancedSharpAdbClient.Exceptions;
using Screen = System.Windows.Forms.Screen;

namespace ValdeTec.Views.Windows
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Wpf.Ui.Controls.UiWindow, INavigationWindow
    {
        /// <summary>
        /// Refits the window to the current screen setup and rebuilds every rendering surface that
        /// depends on the window size. The work is handed to Debouncer3.Debounce with 100 rather
        /// than run inline.
        /// </summary>
        public void RestartLocation()
        {
            Debouncer3.Debounce(PublicVar.ThisWin, () =>
            {
                // Any exception is logged and swallowed, so a failure midway can leave some
                // surfaces disposed and others rebuilt.
                try
                {
                    // 恢复窗口以确保获取正确尺寸
                    this.WindowState = WindowState.Normal;

                    // 1. 计算多显示器整体尺寸（基础尺寸）
                    float desiredWidth = Screen.AllScreens.Select(x => x.WorkingArea.Width).Sum() / DpiHelper.xAdapter;
                    // Width is the sum of all working-area widths and height is the tallest one,
                    // each divided by the DPI adapter. Example: two 1920x1040 work areas with an
                    // adapter of 1.25 give 3072 by 832.
                    float desiredHeight = Screen.AllScreens.Select(x => x.WorkingArea.Height).Max() / DpiHelper.yAdapter;

                    if (Screen.AllScreens.Count() == 1)
                    {
                        desiredWidth = Convert.ToInt32(ValdeTec.WorkArea.Width);
                        desiredHeight = Convert.ToInt32(ValdeTec.WorkArea.Height);
                    }
                    else
                    {
                        // When the screens do not join seamlessly, the spanning size is dropped
                        // and only the primary screen's working area is used.
                        if (!AreScreensSeamless())
                        {
                            desiredWidth = Convert.ToInt32(Screen.PrimaryScreen.WorkingArea.Width / DpiHelper.xAdapter);
                            desiredHeight = Convert.ToInt32(Screen.PrimaryScreen.WorkingArea.Height / DpiHelper.yAdapter);

                        }
                    }

                    // 获取最新 DPI 比例（动态更新）
                    DpiHelper.GetDpi(out _, out _);

                    // 4. 直接设置窗口尺寸（无需再除以最新 DPI）
                    this.Width = desiredWidth;
                    this.Height = desiredHeight;

                    // The window is anchored at the origin so that the spanning size computed
                    // above covers the screens from there.
                    this.Left = 0;
                    this.Top = 0;
                    FlashLogger.Error($"RestartLocation------------------{desiredWidth} {desiredHeight}");
                    Console.WriteLine($"RestartLocation------------------{desiredWidth} {desiredHeight}");
                    // DrawerPanelLeftWidth must be captured before the new small surface is
                    // created, because the drawer width is added to the RootFrame width when that
                    // surface is sized.
                    DrawerPanelLeftWidth = DrawerPanel.ActualWidth;
                    ViewModel.LeftGridMinHeight = this.ActualHeight - titleImg.ActualHeight - 28;
                    PublicVar.D3DImageSourceSmall?.SetReture();
                    // 缩放场地
                    List<HostDevicePage> webernalHostPages = new List<HostDevicePage>();
                    foreach (var homepage in PublicVar.HostDevicePageDic.Values)
                    {
                        // When isSupportD3d11First is false, each host page is queued so its
                        // content can be recreated after the factories are cleared.
                        if (!D3DImageSourceSmallHWRGB.isSupportD3d11First)
                        {
                            webernalHostPages.Add(homepage);
                        }
                        if (UIMasterControl.devicePhoneDic.TryGetValue(homepage.ViewModel.DeviceId, out PhoneControl value))
                        {
                            if (!value.isStop) 
                            {
                                // Host image sources of running devices are disposed before the
                                // factory caches below are cleared, so no page keeps a surface the
                                // factories no longer track.
                                value.ffmpegDecoding?.DisposeImageSourceHost();
                            }
                        }
                    }
                    D3DImageHostSourceFactory.Clear();
                    D3DImageHostRGBSourceFactory.Clear();
                    foreach (var homepage in webernalHostPages)
                    {
                        homepage.ClearContentControl();
                        // Pages are rebuilt only after both host factories have been cleared, so
                        // CreateContent(true) starts from empty caches.
                        homepage.CreateContent(true);
                    }

                    FlashLogger.Error("Render.lockrender 1");
                    FlashLogger.Error("Render.lockrender 11");
                    FlashLogger.Error("Render.lockrender 2");
                    PublicVar.D3DImageSourceSmall.Dispose();
                    // The replacement surface covers the RootFrame plus the drawer width, and it
                    // is created only after the old one has been disposed.
                    var d3DImageSourceSmall = new D3DImageSourceSmall((Convert.ToInt32(PublicVar.ThisWin.RootFrame.ActualWidth+DrawerPanelLeftWidth)), (Convert.ToInt32(PublicVar.ThisWin.RootFrame.ActualHeight)), true);
                    // Which image the page displays depends on FfmpegDecoding.isD3d9: _d3dImage
                    // for D3D9, _d3dImageWrite otherwise.
                    PublicVar.DevicePage.ImageSourceSmall.Source = FFmpeg.FfmpegDecoding.isD3d9 ? d3DImageSourceSmall._d3dImage : d3DImageSourceSmall._d3dImageWrite;
                    PublicVar.SetD3DImageSourceSmall(d3DImageSourceSmall);
                    foreach (var dic in UIMasterControl.devicePhoneDic.Values)
                    {
                        // Host devices are skipped here because they draw through their own host
                        // pages, which are handled in the loops after this.
                        if (!dic.isHost && !dic.isStop && dic.ffmpegDecoding != null)
                        {

                            // Before ShowLastData replays the last decoded data onto the new
                            // surface, the two PTS markers are reset to -1 and -2.
                            dic.ffmpegDecoding.lastSendPts = -1;
                            dic.ffmpegDecoding.lastRenderPts = -2;
                            dic.ffmpegDecoding.ShowLastData();
                        }
                    }
                    PublicVar.DevicePage.SetRefreshCanvas();
                    FlashLogger.Error("Render.lockrender 3");

                    D3DImageSourceFactory.Clear();
                    foreach (var homepage in PublicVar.HostDevicePageDic.Values)
                    {
                        
                        if (UIMasterControl.devicePhoneDic.TryGetValue(homepage.ViewModel.DeviceId, out PhoneControl value))
                        {
                            if (!value.isStop) 
                            {
                                // Once the host factory caches are rebuilt, each running host
                                // device re-renders its last frame.
                                value.ffmpegDecoding?.LastHostRender();
                            }
                        }
                    }
                    foreach (var homepage in webernalHostPages)
                    {
                        
                        if (UIMasterControl.devicePhoneDic.TryGetValue(homepage.ViewModel.DeviceId, out PhoneControl value))
                        {
                            if (!value.isStop && value.ffmpegDecoding != null)
                            {
                                // Marks the HW RGB surface of each rebuilt page's running decoder
                                // as initialised once its host content has been recreated.
                                value.ffmpegDecoding.D3DImageSourceSmallHWRGB.IsInitComple = true;
                            }
                        }
                    }
                    FlashLogger.Error("Render.lockrender 4");
                }
                catch (Exception e)
                {
                    FlashLogger.Error(e.Message, e);
                }
            }, 100);
        }
        /// <summary>
        /// Puts the drawer on the right (column 1) when isRirht is true, otherwise on the left
        /// (column 0). The main border takes the other column, and whichever column it is in is
        /// star-sized so it absorbs the remaining width.
        /// </summary>
        public void SetIsPanelRight(bool isRirht)
        {
            CurrentIsPanelRight = isRirht;
            if (isRirht)
            {
                col1.Width = new GridLength(1, GridUnitType.Star);
                col2.Width = GridLength.Auto;
                DrawerPanel.SetValue(Grid.ColumnProperty, 1);
                MainBorder.SetValue(Grid.ColumnProperty, 0);
            }
            else
            {
                
                col1.Width = GridLength.Auto;
                col2.Width = new GridLength(1, GridUnitType.Star);
                DrawerPanel.SetValue(Grid.ColumnProperty, 0);
                MainBorder.SetValue(Grid.ColumnProperty, 1);
            }
            // The stored width is updated only after layout has given the drawer a size. Before
            // that ActualWidth is 0, and storing it would undersize the next small surface.
            if (DrawerPanel.ActualWidth > 0)
            {
                DrawerPanelLeftWidth = DrawerPanel.ActualWidth;
            }
            if (PublicVar.DevicePage != null)
            {
                PublicVar.DevicePage.SetIsPanelRight(isRirht);
            }
            
        }

        /// <summary>
        /// Rebuilds only the shared small surface and replays non-host devices onto it, without
        /// resizing the window or touching host pages. PublicVar.D3DImageSourceSmall and
        /// PublicVar.DevicePage are dereferenced directly here.
        /// </summary>
        public void RestartSmall()
        {


            DrawerPanelLeftWidth = (DrawerPanel.ActualWidth);
            ViewModel.LeftGridMinHeight = this.ActualHeight - titleImg.ActualHeight - 28;
            // SetReture runs on the old surface before it is disposed, the same order
            // RestartLocation uses.
            PublicVar.D3DImageSourceSmall.SetReture();
            PublicVar.D3DImageSourceSmall.Dispose();
            var d3DImageSourceSmall = new D3DImageSourceSmall(Convert.ToInt32(PublicVar.ThisWin.RootFrame.ActualWidth + DrawerPanelLeftWidth), Convert.ToInt32(PublicVar.ThisWin.RootFrame.ActualHeight), true);
            PublicVar.DevicePage.ImageSourceSmall.Source = FFmpeg.FfmpegDecoding.isD3d9 ? d3DImageSourceSmall._d3dImage : d3DImageSourceSmall._d3dImageWrite;
            PublicVar.SetD3DImageSourceSmall(d3DImageSourceSmall);
            foreach (var dic in UIMasterControl.devicePhoneDic.Values)
            {
                if (!dic.isHost && !dic.isStop && dic.ffmpegDecoding != null)
                {
                    
                    dic.ffmpegDecoding.lastSendPts = -1;
                    dic.ffmpegDecoding.lastRenderPts = -2;
                    dic.ffmpegDecoding.ShowLastData();
                }
            }
            PublicVar.DevicePage.SetRefreshCanvas();
            FlashLogger.Error("RestartSmall success");
        }
        /// <summary>
        /// Each DPI change on this window's HWND triggers a call to DpiHelper.GetDpi.
        /// </summary>
        private void OnDpiChanged(object sender, HwndDpiChangedEventArgs e)
        {
            // 获取新的 DPI
            DpiHelper.GetDpi(out float dpiX, out float dpiY);
        }

        /// <summary>
        /// Window message hook. Whenever App.IsBroken is set, every message first triggers Exit.
        /// Exceptions are logged, and the hook returns IntPtr.Zero in every case.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // 处理消息
            if (App.IsBroken) { Exit(); }
            try
            {
                switch (msg)
                {
                    // For WM_NCHITTEST, lParam.ToInt32 throws OverflowException when the 64-bit
                    // value does not fit in 32 bits. In that case the message is marked handled so
                    // later processing does not receive it.
                    case 0x0084:
                        try
                        {
                            lParam.ToInt32();
                        }
                        catch (OverflowException)
                        {
                            handled = true;
                        }
                        break;
                    case WM_HOTKEY:
                        Console.WriteLine("WM_HOTKEY===================");
                        // The hotkey id carried in wParam is passed on to
                        // APIAdapter.MyHotKeyNotice.
                        APIAdapter.MyHotKeyNotice(wParam.ToInt32());
                        break;
                    // WM_DISPLAYCHANGE fires when the display configuration changes, and it
                    // triggers the full layout and surface rebuild.
                    case 0x007E://屏幕
                        RestartLocation();
                        break;
                    case 0x0308:
                        break;
                    case 0x030D:

                        break;
                }
            }
            catch(Exception e)
            {
                FlashLogger.Error(e.Message, e);
            }
            return IntPtr.Zero;
        }
        
        /// <summary>
        /// Applies the logged-out, restricted state right away on every call. Only a call that
        /// finds isExit false starts the background loop and may call exitValdeTec.
        /// </summary>
        public static void Exit()
        {
            isLogin = false;
            PublicVar.SetIsGobleLimit(true);
            PublicVar.SetEnableAbility(false);
            PublicVar.SetListEnable(false);
            
            if (!isExit)
            {
                isExit = true;
                // This loop never ends. Every second it reapplies the restricted flags, so
                // anything that re-enables them is overridden within about a second.
                Task.Run(() =>
                {
                    while (true)
                    {
                        try
                        {
                            isLogin = false;
                            PublicVar.SetIsGobleLimit(true);
                            PublicVar.SetEnableAbility(false);
                            PublicVar.SetListEnable(false);
                            Thread.Sleep(1000);
                        }
                        catch (Exception)
                        {

                        }
                    }
                });
                // exitValdeTec is called only when no mandatory update is pending.
                if (!MApiHttpClient.isMustUpdate)
                {
                    APIAdapter.exitValdeTec();
                }
            }
        }
        /// <summary>
        /// Blocks the calling thread, polling every 50 ms. With the default 6000 it gives up once
        /// waitTimeMs reaches 6050, after 121 sleeps. It returns the flag's value at that moment,
        /// so completion right at the deadline still yields true.
        /// </summary>
        public static bool CheckIsCompleUI(int timeoutMs = 6000)
        {
            int waitTimeMs = 0;
            while (!UILogin.isCompleUI)
            {
                Thread.Sleep(50);
                waitTimeMs += 50;
                if (waitTimeMs > timeoutMs) { break; }
            }
            return UILogin.isCompleUI;
        }
        /// <summary>
        /// Non-blocking counterpart of CheckIsCompleUI, with the same 50 ms steps and timeout
        /// arithmetic, using Task.Delay instead of Thread.Sleep.
        /// </summary>
        public static async Task<bool> CheckIsCompleUIAwait(int timeoutMs = 6000)
        {
            int waitTimeMs = 0;
            while (!UILogin.isCompleUI)
            {
                await Task.Delay(50);
                waitTimeMs += 50;
                if (waitTimeMs > timeoutMs) { break; }
            }
            return UILogin.isCompleUI;
        }

        /// <summary>
        /// Null or empty ids are ignored. Only the first successful TryAdd of an id resets
        /// StatisticsTime and clears DeviceOffice.
        /// </summary>
        public static void AddStatisticsConnectSuccessDic(string deviceId)
        {
            if (!string.IsNullOrEmpty(deviceId) && StatisticsConnectSuccessDic.TryAdd(deviceId, false))
            {
                StatisticsTime = DateTime.Now;
                DeviceOffice.Clear();
            }
            // The counter keeps the highest count ever seen, so clearing the dictionary never
            // lowers it. A third distinct device (count above 2) sets isUploadMax2GetAbility.
            isUploadMax2GetAbilityCount = Math.Max(StatisticsConnectSuccessDic.Count, isUploadMax2GetAbilityCount);
            if (isUploadMax2GetAbilityCount > 2 && !isUploadMax2GetAbility)
            {
                // The flag is checked again under lockerAbility so that concurrent callers set it
                // just once. It is never reset here.
                lock (lockerAbility)
                {
                    if (!isUploadMax2GetAbility)
                    {
                        isUploadMax2GetAbility = true;
                    }
                }
            }
        }
        /// <summary>
        /// Rebuilds the statistics from scratch using the real serials of connected phones that are
        /// neither cloud nor shared. Each added serial also clears DeviceOffice again.
        /// </summary>
        public static void RestartStatistics()
        {
            StatisticsConnectSuccessDic.Clear();
            StatisticsTime = DateTime.Now;
            foreach (var phone in UIMasterControl.devicePhoneDic.Values)
            {
                if (phone.connectType != Model.ConnectType.Cloud && !phone.isBeShare)
                {
                    AddStatisticsConnectSuccessDic(phone.GetRealSerial());
                }
            }
        }

        public static void CheckNotice()
        {
            App.Log2();
        }

        public static void CheckADBDevices()
        {
            if (isShowCheckADBDevices)
            {
                try
                {
                    // The check applies only with more than 10 counted devices. Example:
                    // DeviceOffice {a:3, b:4, c:5, d:1} yields a, b and c, which are reported
                    // because there are at least three of them.
                    if (StatisticsConnectSuccessDic.Count>10)
                    {
                        var ls = DeviceOffice.Where(x => x.Value>=3).ToList();
                        if (ls!=null && ls.Count>=3)
                        {
                            APIAdapter.NoPowerSupplyTitle(ls.Select(x=>x.Key).ToList());
                        }
                    }
                    // DeviceOffice is emptied on every call that gets this far, reported or not,
                    // so counts start fresh for the next check.
                    DeviceOffice.Clear();
                }
                catch (Exception ex)
                {
                    FlashLogger.Error(ex.Message, ex);
                }
            }
        }
        public static void CheckNoUnauthorized(int adbservicePort)
        {
            if (IsCheckNoUnauthorized)
            {
                // Port 0 means every registered monitor is checked, and each monitor with
                // unauthorized devices raises its own notice. Any other port checks only the
                // monitor registered for that port.
                if (adbservicePort==0)
                {
                    foreach (var monitor in CurrentMonitorDic.Values)
                    {
                        if (monitor != null && monitor.IsRunning)
                        {
                            // Devices is copied to a list before filtering, so the query runs over
                            // a snapshot.
                            var cacheDevice = monitor.Devices.ToList();
                            var unAun = cacheDevice.Where(x => x.State == DeviceState.Unauthorized).Select(x => x.Serial).ToList();
                            
                            // CheckIsCompleUI can block this thread for up to about 6 seconds
                            // before the notice is dispatched to the UI thread.
                            if (unAun != null && unAun.Count > 0 && CheckIsCompleUI())
                            {
                                PublicVar.ThisWin.InvokeOnUiThreadIfRequired(() => {
                                    APIAdapter.NoPowerSupplyTitle(unAun);
                                });
                            }
                        }
                    }
                }
                else
                {
                    var monitor = GetCurrentMonitor(adbservicePort);
                    if (monitor!=null && monitor.IsRunning)
                    {
                        var cacheDevice = monitor.Devices.ToList();
                        var unAun = cacheDevice.Where(x => x.State == DeviceState.Unauthorized).Select(x => x.Serial).ToList();
                        if (unAun != null && unAun.Count > 0 && CheckIsCompleUI())
                        {
                            PublicVar.ThisWin.InvokeOnUiThreadIfRequired(() => {
                                
                                APIAdapter.NoPowerSupplyTitle(unAun);
                            });
                        }
                    }
                }
            }
            
        }
        /// <summary>
        /// Returns null when no monitor is registered for the port.
        /// </summary>
        public static DeviceMonitor GetCurrentMonitor(int port)
        {
            if (CurrentMonitorDic.TryGetValue(port, out var monitor))
            {
                return monitor;
            }
            return null;
        }
        /// <summary>
        /// Returns null when no ADB server is registered for the port.
        /// </summary>
        public static AdbServer GetAdbServer(int port)
        {
            if (AdbServerDic.TryGetValue(port, out var server))
            {
                return server;
            }
            return null;
        }
        public static string GetHwid()
        {
            return "";
        }

    }


}
