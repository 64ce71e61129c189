/*
 * A device list window shows the view model's devices in a grid and registers itself with
 * PublicVar until it closes. From the grid, double-clicking a text cell copies its text, and a
 * per-row switch allows or blocks a device by serial. Blocking or unblocking also updates the
 * persisted comma-separated noAllowDeviceIds setting under one shared lock. Search text hides
 * non-matching rows, Refresh reloads the list in the background, and Restart ADB asks for
 * confirmation before killing adb processes and any other process holding a configured ADB server
 * port. Closing cancels pending work, stops loading and activates the owner window.
 */
using log4net;
using MultiLanguageForXAML;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Wpf.Ui.Controls.Interfaces;
using Clipboard = System.Windows.Clipboard;
using Control = System.Windows.Controls.Control;
using ValdeTec.Views.Pages;
using ValdeTec.Api.Common;
using ValdeTec.Models;
using ValdeTec.Tools;
using ValdeTec.UIHandle;
using Wpf.Ui.Controls;
using Binding = System.Windows.Data.Binding;
using System.Threading;
using ValdeTec.ViewModels;

namespace ValdeTec.Views.Windows
{
    /// <summary>
    /// DeviceListWindow.xaml 的交互逻辑
    /// </summary>
    public partial class DeviceListWindow : UiWindow
    {
        /// <summary>
        /// Invoked from OnWindowClosing after the view model stops loading and before the owner
        /// window is activated.
        /// </summary>
        public Action CloseAction;
        /// <summary>
        /// Assigned by SetDialog on each Restart ADB click, so it refers to the dialog control from
        /// the most recent click.
        /// </summary>
        public IDialogControl _dialogControl;

        /// <summary>
        /// XAML bindings reach the view model through this property, because the window itself is
        /// the DataContext.
        /// </summary>
        public DeviceListViewModel ViewModel { get; }

        public DeviceListWindow()
        {
            // Localized window title; when the lookup returns null or an empty string,
            // "DeviceList" is used instead.
            var PornoText = MultiLanguageForXAML.LanService.Get("global.faultDetection");
            if (string.IsNullOrEmpty(PornoText))
            {
                PornoText = "DeviceList";
            }
            ViewModel = new DeviceListViewModel()
            {
                WindowTitle = PornoText
            };
            // DataContext is set before InitializeComponent, so bindings created while the XAML
            // loads already find the window and its ViewModel.
            DataContext = this;
            InitializeComponent();
            Title = PornoText;
            // The registration stays in PublicVar until OnWindowClosing resets it to null.
            PublicVar.SetDeviceListWindow(this);
            Closing += OnWindowClosing;
            searchText.PlaceholderText = LanService.Get("deviceList.SearchPle");
        }


        /// <summary>
        /// Replaced with a new source on each Restart ADB click and cancelled on close, which ends
        /// any confirmation dialog still waiting.
        /// </summary>
        public CancellationTokenSource _cancellationTokenSource = new();

        /// <summary>
        /// Repeats the constructor's title and placeholder logic, so the localized strings can be
        /// re-read at any later point without rebuilding the window.
        /// </summary>
        public void InitTitle()
        {
            var PornoText = MultiLanguageForXAML.LanService.Get("global.faultDetection");
            if (string.IsNullOrEmpty(PornoText))
            {
                PornoText = "DeviceList";
            }
            ViewModel.WindowTitle = PornoText;
            Title = PornoText;
            searchText.PlaceholderText = LanService.Get("deviceList.SearchPle");
        }

        private async void OnWindowClosing(object sender, CancelEventArgs e)
        {
            // Cancelling first makes a pending dialog wait in RestartADB_Click throw, and the
            // exception is caught there, before the view model is told to stop loading.
            _cancellationTokenSource.Cancel();
            ViewModel.StopLoad();
            CloseAction?.Invoke();
            Owner?.Activate();//激活父窗体-获取焦点
            PublicVar.SetDeviceListWindow(null);
        }

        private void Help_Click(object sender, RoutedEventArgs e)
        {
            // The OEM "url" entry is the base and help.html is appended with Path.Combine; without
            // that entry a fixed help address is opened.
            if (MainWindow.oemDicInfo.TryGetValue("url", out var url))
            {
                UIWindow.Instance.openBrowserUrl(Path.Combine(url, "help.html"));
            }
            else
            {
                UIWindow.Instance.openBrowserUrl("http://help-site.example/help.html");
            }
        }

        private void DataGrid_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DataGrid grid = sender as DataGrid;
                // Hit-tests at the mouse position, then walks up from the visual that was hit to
                // its DataGridCell; only cells whose content is a TextBlock are copied, and other
                // cells do nothing.
                var hitTextTest = VisualTreeHelper.HitTest(grid, e.GetPosition(grid));
                if (hitTextTest != null)
                {
                    var it = this.FindVisualParent<DataGridCell>(hitTextTest.VisualHit);
                    if (it != null)
                    {
                        if (it.Content is TextBlock tb)
                        {
                            try
                            {
                                // A clipboard error is swallowed, and the copied message below is
                                // still shown.
                                Clipboard.SetDataObject(tb.Text);
                            }
                            catch (Exception ex)
                            {
                            }

                            // The localized message's {strText} placeholder is replaced with the
                            // copied text.
                            PublicVar.ShouTitle(LanService.Get("adbCheck.btn.copiedMsg").Replace("{strText}", tb.Text));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Returns the child itself when it already is a T, and null when the root of the visual
        /// tree is passed without finding one.
        /// </summary>
        private T FindVisualParent<T>(DependencyObject child) where T : DependencyObject
        {
            while (child != null && child is not T)
            {
                child = VisualTreeHelper.GetParent(child);
            }
            return child as T;
        }
        /// <summary>
        /// The clicked TextBlock's DataContext is taken as the row's DeviceInfoItem, and its Serial
        /// is passed to ReConnect.
        /// </summary>
        private void ReConnect_Click(object sender, MouseButtonEventArgs e)
        {
            if (sender is TextBlock tb)
            {
                if (tb.DataContext is DeviceInfoItem item)
                {
                    UIMasterControl.Instance.ReConnect(item.Serial);
                }
            }
        }

        /// <summary>
        /// Static, so every DeviceListWindow instance shares it; it keeps the read-modify-write of
        /// noAllowDeviceIds from interleaving.
        /// </summary>
        static object locknoallow = new object();

        /// <summary>
        /// Walks from the switch up to its cell and row to get the row's DeviceInfoItem, sets
        /// IsAllow from the switch, updates the blocked-serial setting, and then applies the choice
        /// through AllowConnect.
        /// </summary>
        private void ToggleSwitch_Checked(object sender, RoutedEventArgs e)
        {
            ToggleSwitch toggle = sender as ToggleSwitch;
            if (toggle != null)
            {
                DataGridCell parent = FindVisualParent<DataGridCell>(toggle);
                if (parent != null)
                {
                    var row = FindVisualParent<DataGridRow>(parent);
                    if (row != null)
                    {
                        var data = row.DataContext as DeviceInfoItem;
                        data.IsAllow = toggle.IsChecked == true;
                        if (toggle.IsChecked == true)
                        {
                            lock (locknoallow)
                            {
                                // The serial is removed only when NoAllowDeviceId holds it and the
                                // setting is non-empty. For example, setting "A,B,A" with serial
                                // A: Distinct gives [A,B], removing A leaves [B], and "B" is
                                // saved.
                                if (UIMasterControl.NoAllowDeviceId.ContainsKey(data.Serial) && !string.IsNullOrEmpty(PublicVar.Setting.noAllowDeviceIds))
                                {
                                    var noAllowDeviceIdList = PublicVar.Setting.noAllowDeviceIds.Split(",").Distinct().ToList();
                                    if (noAllowDeviceIdList.Contains(data.Serial))
                                    {
                                        noAllowDeviceIdList.Remove(data.Serial);
                                        UIWindow.Instance.setSetting("noAllowDeviceIds", string.Join(",",noAllowDeviceIdList));
                                        PublicVar.SaveSetting();
                                    }
                                }
                            }
                        }
                        else
                        {
                            lock (locknoallow)
                            {
                                // The serial is added only when NoAllowDeviceId does not hold it.
                                // An empty setting with serial C saves "C", and "A,B" with serial
                                // C saves "A,B,C".
                                if (!UIMasterControl.NoAllowDeviceId.ContainsKey(data.Serial))
                                {
                                    List<string> noAllowDeviceIdList;
                                    if (!string.IsNullOrEmpty(PublicVar.Setting.noAllowDeviceIds))
                                    {
                                        noAllowDeviceIdList = PublicVar.Setting.noAllowDeviceIds.Split(",").Distinct().ToList();
                                    }
                                    else
                                    {
                                        noAllowDeviceIdList = new();
                                    }
                                    if (!noAllowDeviceIdList.Contains(data.Serial))
                                    {
                                        noAllowDeviceIdList.Add(data.Serial);
                                        UIWindow.Instance.setSetting("noAllowDeviceIds", string.Join(",", noAllowDeviceIdList));
                                        PublicVar.SaveSetting();
                                    }
                                }
                            }
                        }
                        // AllowConnect runs whether or not the setting changed, passing the
                        // switch's current state.
                        UIMasterControl.Instance.AllowConnect(data.Serial, toggle.IsChecked == true);
                    }
                }
            }
        }

        /// <summary>
        /// Has the same body as ToggleSwitch_Checked, and both branch on IsChecked, so whichever
        /// event fires takes the branch that matches the switch's new state.
        /// </summary>
        private void ToggleSwitch_UnChecked(object sender, RoutedEventArgs e)
        {
            ToggleSwitch toggle = sender as ToggleSwitch;
            if (toggle != null)
            {
                DataGridCell parent = FindVisualParent<DataGridCell>(toggle);
                if (parent != null)
                {
                    var row = FindVisualParent<DataGridRow>(parent);
                    if (row != null)
                    {
                        var data = row.DataContext as DeviceInfoItem;
                        data.IsAllow = toggle.IsChecked == true;
                        if (toggle.IsChecked == true)
                        {
                            lock (locknoallow)
                            {
                                if (UIMasterControl.NoAllowDeviceId.ContainsKey(data.Serial) && !string.IsNullOrEmpty(PublicVar.Setting.noAllowDeviceIds))
                                {
                                    var noAllowDeviceIdList = PublicVar.Setting.noAllowDeviceIds.Split(",").Distinct().ToList();
                                    if (noAllowDeviceIdList.Contains(data.Serial))
                                    {
                                        noAllowDeviceIdList.Remove(data.Serial);
                                        UIWindow.Instance.setSetting("noAllowDeviceIds", string.Join(",", noAllowDeviceIdList));
                                        PublicVar.SaveSetting();
                                    }
                                }
                            }
                        }
                        else
                        {
                            lock (locknoallow)
                            {
                                if (!UIMasterControl.NoAllowDeviceId.ContainsKey(data.Serial))
                                {
                                    List<string> noAllowDeviceIdList;
                                    if (!string.IsNullOrEmpty(PublicVar.Setting.noAllowDeviceIds))
                                    {
                                        noAllowDeviceIdList = PublicVar.Setting.noAllowDeviceIds.Split(",").Distinct().ToList();
                                    }
                                    else
                                    {
                                        noAllowDeviceIdList = new();
                                    }
                                    if (!noAllowDeviceIdList.Contains(data.Serial))
                                    {
                                        noAllowDeviceIdList.Add(data.Serial);
                                        UIWindow.Instance.setSetting("noAllowDeviceIds", string.Join(",", noAllowDeviceIdList));
                                        PublicVar.SaveSetting();
                                    }
                                }
                            }
                        }
                        UIMasterControl.Instance.AllowConnect(data.Serial, toggle.IsChecked == true);
                    }
                }
            }
        }

        private void searchBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                foreach (var item in ViewModel.DeviceInfos)
                {
                    // Serial and MarkName match by substring, but MarkNo only by exact text.
                    // Searching "12" shows serial "ab12" and MarkNo 12, but not MarkNo 123 unless
                    // its serial or name contains "12"; empty text matches every row's Serial, so
                    // all rows show.
                    if (item.Serial.Contains(searchText.Text) || item.MarkName.Contains(searchText.Text) || item.MarkNo.ToString() == searchText.Text)
                    {
                        item.IsHide = false;
                    }
                    else
                    {
                        item.IsHide = true;
                    }
                }
                // Replacing the collection instance with one holding the same items makes bindings
                // on DeviceInfos re-read the changed IsHide values.
                ViewModel.DeviceInfos = new ObservableCollection<DeviceInfoItem>(ViewModel.DeviceInfos);
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// 初始化弹窗
        /// </summary>
        public void SetDialog()
        {
            // Attaches this window's RootDialog to the main window's dialog service, then labels
            // the buttons with the main view model's Confirm and Cancel texts.
            PublicVar.ThisWin._dialogService.SetDialogControl(RootDialog);
            _dialogControl = PublicVar.ThisWin._dialogService.GetDialogControl();
            _dialogControl.ButtonLeftName = PublicVar.ThisWin.ViewModel.Confirm;
            _dialogControl.ButtonRightName = PublicVar.ThisWin.ViewModel.Cancel;
        }

        private async void RestartADB_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SetDialog();
                // A fresh source lets this dialog wait be cancelled by OnWindowClosing.
                _cancellationTokenSource = new CancellationTokenSource();
                // The left button carries the Confirm label, so only a confirmed dialog restarts
                // ADB; cancellation or dialog errors end in the empty catch.
                var dialogResult = await _dialogControl.ShowAndWaitAsync(LanService.Get("payDialog.foreign.restartADB"), LanService.Get("system.restartAdb.tip")).WaitAsync(_cancellationTokenSource.Token);
                _dialogControl.Hide();
                if (dialogResult == IDialogControl.ButtonPressed.Left)
                {
                    RestartADB();
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Static, so it can run without a window. It sets the APIAdapter flag, kills every process
        /// named adb, then kills other processes found on the AdbServerDic ports; it does not start
        /// adb again.
        /// </summary>
        public static void RestartADB()
        {
            // The flag is set before any process is killed.
            APIAdapter.isADBConflictpAass = true;
            //在执行任何ADB操作之前，杀死所有ADB进程
            try
            {
                Process[] processes = Process.GetProcessesByName("adb");
                foreach (Process process in processes)
                {
                    process.Kill();
                }
            }
            catch (Exception ex)
            {

            }

            //杀掉自己占用的自己的端口
            try
            {
                // The process is only configured here, with redirected streams and no window, and
                // handed to PortHelper once for each port in MainWindow.AdbServerDic.
                Process p = new Process();
                // 设置启动选项  
                p.StartInfo.FileName = "cmd.exe";
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.RedirectStandardError = true;
                p.StartInfo.RedirectStandardInput = true;
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.CreateNoWindow = true;
                List<int> pids = new();
                foreach (var serverPort in MainWindow.AdbServerDic.Keys)
                {
                    //端口连接检查
                    var portPids = PortHelper.GetPidByPort(p, serverPort);
                    if (portPids != null)
                    {
                        pids.AddRange(portPids);
                    }
                }
                // The same PID can appear for several ports; a second Kill on a process that has
                // already exited throws and is caught, and GetProcessById throws for a missing
                // PID, which the outer catch absorbs.
                if (pids.Count > 0)
                {
                    //获取当前进程的ID  
                    int currentProcessId = Process.GetCurrentProcess().Id;
                    foreach (int pid in pids)
                    {
                        try
                        {
                            //检查进程是否存在  
                            Process existingProcess = Process.GetProcessById(pid);
                            //如果进程存在并且不是当前进程，则杀死它  
                            if (existingProcess != null && existingProcess.Id != currentProcessId)
                            {
                                try
                                {
                                    existingProcess.Kill();
                                }
                                catch (Exception ex)
                                {
                                }
                            }
                        }
                        catch
                        {

                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }


        private void Refault_Click(object sender, RoutedEventArgs e)
        {
            // The view model is disabled and the grid cleared before LoadDeviceList starts on the
            // thread pool, so the UI thread is not blocked while devices load.
            ViewModel.IsEnable = false;
            ViewModel.DeviceInfos = null;
            Task.Run(async () => { await ViewModel.LoadDeviceList(); });
        }
    }
}
