/*
 * Drives a window that sends a chosen path to the devices returned by the master control and
 * tracks each device's transfer. Picking a path enables the send button. Sending groups the
 * returned entries into one row per device and keeps each device's planned file count in a
 * dictionary. The public OnSendFileNotify methods receive per-device begin, progress and failure
 * notices; they update the rows and recompute the overall bar, and a summary is shown once that
 * bar reaches 100. Stopping by button, or closing during a send, first shows a confirmation dialog
 * and then requests a stop for every row's device id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using ValdeTec.Api.Common;
using ValdeTec.Models;
using ValdeTec.UIHandle;
using ValdeTec.ViewModels;
using static ValdeTec.UIHandle.UIWindow;
using static ValdeTec.UIHandle.UIMasterControl;
using AppContext = System.AppContext;
using MessageBoxButton = Wpf.Ui.Controls.MessageBox;
using MessageBoxResult = Wpf.Ui.Controls.Interfaces.IDialogControl.ButtonPressed;
using Wpf.Ui.Controls.Interfaces;
using Wpf.Ui.Controls;

namespace ValdeTec.Views.Windows
{
    /// <summary>
    /// FileDistributeWindow.xaml 的交互逻辑
    /// </summary>
    public partial class FileDistributeWindow : UiWindow
    {
        /// <summary>
        /// The dialog read back from the shared dialog service after RootDialog is registered with
        /// it in the constructor; both stop confirmations are shown through it.
        /// </summary>
        private readonly IDialogControl _dialogControl;
        public FileDistributeWindowViewModel ViewModel { get; }
        /// <summary>
        /// Cancelled on every close attempt, so a confirmation still waiting from an earlier prompt
        /// ends in an exception that its handler swallows; each prompt then creates a fresh source
        /// for its own wait.
        /// </summary>
        public CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
        /// <summary>
        /// True from a successful BeSend_Click until a stop is confirmed or the overall bar reaches
        /// 100. While it is true, closing asks for confirmation first, and the success summary is
        /// shown only in that state.
        /// </summary>
        private bool isSendIng = false;
        /// <summary>
        /// Maps a device id to the number of files planned for that device in the latest send. It
        /// is the divisor for per-row progress and the weight of a failed row in StatisticsCount.
        /// Entries from earlier sends remain until that device appears again.
        /// </summary>
        private Dictionary<string, int> fileDeviceDic = new Dictionary<string, int>();
        /// <summary>
        /// Invoked only when the window really closes, not when a close is held back for
        /// confirmation.
        /// </summary>
        public Action CloseAction;
        /// <summary>
        /// Entries from the last non-empty beginFileDistributeSend result; their count is the total
        /// shown in the summaries.
        /// </summary>
        private List<FileDistributeInfo> currentFileInfo;

        public FileDistributeWindow(FileDistributeWindowViewModel _ViewModel)
        {
            ViewModel = _ViewModel;
            ViewModel.WindowTitle = MultiLanguageForXAML.LanService.Get("fileDistribute.title");
            // The window itself is the binding source, set before InitializeComponent so bindings
            // see ViewModel from the start.
            DataContext = this;
            InitializeComponent();
            this.Title = ViewModel.WindowTitle;
            PublicVar.SetFileDistributeWindow(this);
            gridprogress.Visibility = Visibility.Hidden;
            stackPanelprogress.Visibility = Visibility.Hidden;
            BeSendBtn.Visibility = Visibility.Visible;
            // The send button stays disabled until OpenPath_Click leaves a non-empty path.
            BeSendBtn.IsEnabled = false;
            StopSendBtn.Visibility = Visibility.Hidden;
            // RootDialog becomes the dialog host of the main window's dialog service and is read
            // back at once, so prompts raised here use this window's RootDialog.
            PublicVar.ThisWin._dialogService.SetDialogControl(RootDialog);
            _dialogControl = PublicVar.ThisWin._dialogService.GetDialogControl();

            //注册窗口关闭事件
            Closing += OnWindowClosing;
        }

        /// <summary>
        /// 初始化窗口标题(实现可动态修改语言)
        /// </summary>
        public void InitTitle()
        {
            // Read again on each call so a language switch can re-title an open window; "File" is
            // the fallback when the lookup gives null or empty.
            ViewModel.WindowTitle = MultiLanguageForXAML.LanService.Get("fileDistribute.title");
            if (string.IsNullOrEmpty(ViewModel.WindowTitle))
            {
                ViewModel.WindowTitle = "File";
            }
            Title = ViewModel.WindowTitle;
        }

        private async void OnWindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Ends any confirmation still waiting, e.g. one opened by the stop button, so its
            // WaitAsync throws into that handler's empty catch before this close asks again.
            _cancellationTokenSource.Cancel();
            if (isSendIng)
            {
                try
                {
                    // Set before the await because the Closing event has finished once the handler
                    // yields; the window stays open while the dialog waits.
                    e.Cancel = true;
                    var content = MultiLanguageForXAML.LanService.Get("upload.transfer.interrupt.confirm.content");
                    _cancellationTokenSource = new CancellationTokenSource();
                    var result = await _dialogControl.ShowAndWaitAsync(ViewModel.StopSendTitle, content)
                        .WaitAsync(_cancellationTokenSource.Token);
                    _dialogControl.Hide();
                    // Left is the confirm button. Any other result, or a cancelled wait, leaves
                    // the window open and the send running.
                    if (result == MessageBoxResult.Left)
                    {
                        isSendIng = false;
                        UIMasterControl.Instance.stopSendFile(ViewModel.FileItem.Select(x => x.DeviceId).ToList(), "");
                        e.Cancel = false;
                        // Close raises Closing again. With isSendIng now false, that pass skips
                        // the prompt and reaches CloseAction.
                        Close();
                    }
                }
                catch (Exception)
                {
                }
                return;
            }
            // Runs only on the pass that lets the window close.
            CloseAction?.Invoke();
            Owner?.Activate();
        }

        private void OpenPath_Click(object sender, RoutedEventArgs e)
        {
            // The current path is passed as the starting value. An empty result keeps the previous
            // path.
            var strPath = UIWindow.Instance.openFile(ViewModel.FileDicText, "");
            if (!string.IsNullOrEmpty(strPath))
            {
                ViewModel.FileDicText = strPath;
            }

            // Checked after the pick so an earlier path still enables sending when the pick is
            // cancelled.
            if (!string.IsNullOrEmpty(ViewModel.FileDicText))
            {
                BeSendBtn.IsEnabled = true;
            }
        }

        private void BeSend_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(ViewModel.FileDicText))
            {
                return;
            }
            // Each entry is one file for one device. A device with several entries gets one row
            // whose SendFileCount counts them: entries for A, A, B give row A with 2 and row B
            // with 1.
            currentFileInfo = UIMasterControl.Instance.beginFileDistributeSend(ViewModel.FileDicText);
            // Null or empty means nothing to send, and the window keeps its pre-send layout.
            if (currentFileInfo == null || currentFileInfo.Count == 0)
            {
                PublicVar.ShowMeg(MultiLanguageForXAML.LanService.Get("fileDistribute.errTitop"));
                return;
            }
            showTipCard.Visibility = Visibility.Hidden;
            deviceCard.Visibility = Visibility.Visible;
            ViewModel.TotalProgressBar = 0;
            ViewModel.FileItem = new List<FileItem>();
            foreach (var currentFile in currentFileInfo)
            {
                var file = ViewModel.FileItem.FirstOrDefault(x => x.DeviceId == currentFile.deviceId);
                if (file != null)
                {
                    file.SendFileCount++;
                }
                else
                {
                    FileItem item = new FileItem()
                    {
                        DeviceId = currentFile.deviceId,
                        SendFileCount = 1,
                        MarkNo = currentFile.deviceNo
                    };
                    ViewModel.FileItem.Add(item);
                }
            }
            foreach (var item in ViewModel.FileItem)
            {
                // Removed before Add so a device from an earlier send takes the new count instead
                // of throwing on a duplicate key.
                fileDeviceDic.Remove(item.DeviceId);
                fileDeviceDic.Add(item.DeviceId, item.SendFileCount);
            }
            gridprogress.Visibility = Visibility.Visible;
            stackPanelprogress.Visibility = Visibility.Visible;
            StopSendBtn.Visibility = Visibility.Visible;
            BeSendBtn.Visibility = Visibility.Hidden;
            ViewModel.SuccessCount = 0;
            ViewModel.FailCount = 0;
            // Counts rows, so devices rather than files: 3 entries over 2 devices give 2.
            ViewModel.SurplusCount = ViewModel.FileItem.Select(x => x.DeviceId).Count();
            isSendIng = true;
        }

        private async void StopSend_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var content = MultiLanguageForXAML.LanService.Get("upload.transfer.interrupt.confirm.content");
                _cancellationTokenSource = new CancellationTokenSource();
                var result = await _dialogControl.ShowAndWaitAsync(ViewModel.StopSendTitle, content)
                    .WaitAsync(_cancellationTokenSource.Token);
                _dialogControl.Hide();
                if (result == MessageBoxResult.Left)
                {
                    isSendIng = false;
                    UIMasterControl.Instance.stopSendFile(ViewModel.FileItem.Select(x => x.DeviceId).ToList(), "");
                    // Rows short of 100 are marked failed. A row at 100 with exactly one file left
                    // and no failure drops to zero and counts as a success. Rows at 100 with more
                    // files left are unchanged.
                    foreach (var item in ViewModel.FileItem)
                    {
                        if (item.Progress != 100)
                        {
                            item.StateIcon = ImageSourceHelper.GetFileFail();
                            item.IsNoShowProgress = true;
                            item.IsUIFail = true;
                            item.IsFail = true;
                        }
                        else
                        {
                            if (item.SendFileCount != 0 && !item.IsFail)
                            {
                                if (item.SendFileCount == 1)
                                {
                                    item.SendFileCount--;
                                    if (item.SendFileCount <= 0)
                                    {
                                        item.Progress = 100;
                                        ViewModel.SuccessCount++;
                                        ViewModel.SurplusCount--;
                                        if (!item.IsFail)
                                        {
                                            item.IsNoShowProgress = true;
                                            item.StateIcon = ImageSourceHelper.GetFileSuccess();
                                        }
                                    }
                                }

                            }
                        }
                    }
                    gridprogress.Visibility = Visibility.Hidden;
                    stackPanelprogress.Visibility = Visibility.Hidden;
                    BeSendBtn.Visibility = Visibility.Visible;
                    StopSendBtn.Visibility = Visibility.Hidden;
                    var statistics = StatisticsCount();
                    // Item2, the success count, fills {count}; Item1, the total, fills
                    // {totleCount}.
                    PublicVar.ShowMeg(MultiLanguageForXAML.LanService.Get("fileDistribute.stopTitle").Replace("{count}", statistics.Item2).Replace("{totleCount}", statistics.Item1));
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Resets a row for a new attempt: progress 0, failure flags cleared, icon removed, and the
        /// pending count restored from fileDeviceDic, or 1 for a device missing from it. Device ids
        /// with no row are ignored.
        /// </summary>
        public void OnSendFileNotifyBegin(long count, String deviceid)
        {
            var item = ViewModel.FileItem.FirstOrDefault(x => x.DeviceId == deviceid);
            if (item != null)
            {
                item.Progress = 0;
                item.IsFail = false;
                item.IsUIFail = false;
                item.StateIcon = null;
                item.IsNoShowProgress = false;
                if (fileDeviceDic.ContainsKey(deviceid))
                {
                    item.SendFileCount = fileDeviceDic[deviceid];
                }
                else
                {
                    item.SendFileCount = 1;
                }
            }
        }

        /// <summary>
        /// Progress notice for one device. A count of -1 takes the completion path: the pending
        /// file count drops, and at zero the row is set to 100 and counted as a success. Any other
        /// count is read as a fraction of totalcount for the current file. fileName and fallcount
        /// are not read.
        /// </summary>
        public void OnSendFileNotifySuccess(String deviceid, long count, String fileName, int fallcount, int totalcount)
        {
            var item = ViewModel.FileItem.FirstOrDefault(x => x.DeviceId == deviceid);
            if (item != null)
            {
                int subcount = 1;
                if (fileDeviceDic.ContainsKey(deviceid))
                {
                    subcount = fileDeviceDic[deviceid];
                }
                if (count == -1)
                {
                    item.SendFileCount--;
                    if (item.SendFileCount <= 0)
                    {
                        item.Progress = 100;
                        ViewModel.SuccessCount++;
                        ViewModel.SurplusCount--;
                        if (!item.IsFail)
                        {
                            item.IsNoShowProgress = true;
                            item.StateIcon = ImageSourceHelper.GetFileSuccess();
                        }
                    }
                    else
                    {
                        // Base progress is 100 minus one integer share per pending file. With
                        // subcount 2 and 2 pending the base is 0, and the row then creeps up by
                        // one per notice while under 20, so it still shows movement.
                        if (100 - (100 / subcount) * item.SendFileCount <= 0 && item.Progress < 20)
                        {
                            item.Progress++;
                        }
                    }
                }
                else
                {
                    // Example: subcount 2, SendFileCount 2, count 50 of totalcount 100 gives 100 -
                    // 100 + round(50/100/2*100) = 25. Subcount 3 with 1 pending and count 0 gives
                    // 100 - 33 = 67.
                    var progress = 100 - (100 / subcount) * item.SendFileCount + Convert.ToInt32((double)count / totalcount / subcount * 100);
                    // A computed value at or below zero advances the row by one while it is under
                    // 20; otherwise the computed value is assigned as it is.
                    if (progress <= 0 && item.Progress < 20)
                    {
                        item.Progress++;
                    }
                    else
                    {
                        item.Progress = progress;
                    }
                }
                UpdateTotal();
            }
        }

        private void SendSuccessUi()
        {
            StopSendBtn.Visibility = Visibility.Hidden;
            BeSendBtn.Visibility = Visibility.Visible;
            var statistics = StatisticsCount();
            PublicVar.ShouTitle(MultiLanguageForXAML.LanService.Get("fileDistribute.successTitle").Replace("{count}", statistics.Item2).Replace("{totleCount}", statistics.Item1));
        }

        /// <summary>
        /// Returns (total, successes) as strings. The total is the number of entries from the last
        /// send, and each failed row subtracts its planned file count. Example: 3 entries, with
        /// device A's 2 files failed and B's 1 done, give ("3", "1"). An exception leaves the
        /// values reached so far.
        /// </summary>
        private Tuple<string, string> StatisticsCount()
        {
            var tatlecount = 0;
            var successcount = 0;
            try
            {
                if (currentFileInfo != null)
                {
                    tatlecount = currentFileInfo.Count;
                }
                int fallTotle = 0;
                var fallList = ViewModel.FileItem.Where(x => x.IsFail).ToList();
                foreach (var item in fallList)
                {
                    var subcount = 1;
                    if (fileDeviceDic.ContainsKey(item.DeviceId))
                    {
                        subcount = fileDeviceDic[item.DeviceId];
                    }
                    fallTotle += subcount;
                }
                successcount = tatlecount - fallTotle;
            }
            catch (Exception) { }
            return new Tuple<string, string>(tatlecount.ToString(), successcount.ToString());
        }

        /// <summary>
        /// The overall bar from the rows; at 100 the send is over and its summary is shown.
        /// </summary>
        private void UpdateTotal()
        {
            // Integer average of row progress: rows at 100 and 50 give 75. The send counts as over
            // only when every row is at 100.
            ViewModel.TotalProgressBar = ViewModel.FileItem.Sum(x => x.Progress) / ViewModel.FileItem.Count;
            if (ViewModel.TotalProgressBar == 100)
            {
                // Any failed row shows the stop summary and restores the send button. Otherwise
                // the success summary runs only while a send is still marked active, so a send
                // stopped by the button does not announce success.
                if (ViewModel.FileItem.Any(x => x.IsFail))
                {
                    gridprogress.Visibility = Visibility.Hidden;
                    stackPanelprogress.Visibility = Visibility.Hidden;
                    StopSendBtn.Visibility = Visibility.Hidden;
                    BeSendBtn.Visibility = Visibility.Visible;
                    var statistics = StatisticsCount();
                    PublicVar.ShowMeg(MultiLanguageForXAML.LanService.Get("fileDistribute.stopTitle").Replace("{count}", statistics.Item2).Replace("{totleCount}", statistics.Item1));
                }
                else
                {
                    if (isSendIng)
                    {
                        SendSuccessUi();
                    }
                }
                // Cleared in both cases so later notices that reach 100 again do not repeat the
                // success summary.
                isSendIng = false;
            }
        }

        /// <summary>
        /// Marks the row failed at once, but the row settles only when its pending count reaches
        /// zero. count, fileName and fallcount are not read.
        /// </summary>
        public void OnSendFileNotifyFail(String deviceid, int count, String fileName, long fallcount)
        {
            var item = ViewModel.FileItem.FirstOrDefault(x => x.DeviceId == deviceid);
            if (item != null)
            {
                int subcount = 1;
                if (fileDeviceDic.ContainsKey(deviceid))
                {
                    subcount = fileDeviceDic[deviceid];
                }
                item.SendFileCount--;
                item.IsFail = true;
                item.IsUIFail = true;
                item.StateIcon = ImageSourceHelper.GetFileFail();
                item.IsNoShowProgress = true;
                if (item.SendFileCount <= 0)
                {
                    item.Progress = 100;
                    ViewModel.FailCount++;
                    // The row is settled: the total bar and the summary follow as on success.
                    UpdateTotal();
                }
                else
                {
                    // Same creep as on the success path while the base share is at or below zero.
                    if (100 - (100 / subcount) * item.SendFileCount <= 0 && item.Progress < 20)
                    {
                        item.Progress++;
                    }
                }
            }
        }

        private void BrowsePhoneFile_Click(object sender, RoutedEventArgs e)
        {
            // A new browse window opens only when none exists or the existing one is hidden;
            // otherwise the existing one is brought forward.
            if (PublicVar.BrowsePhoneFileWindow == null || !PublicVar.BrowsePhoneFileWindow.IsVisible)
            {
                DeviceItem item = null;
                // Devices are tried in this order: the first selected host, then the first
                // selected device, then the first visible device.
                foreach (DeviceItem deviceItem in PublicVar.DevicePage.ViewModel.DeviceList)
                {
                    if (deviceItem.IsSelected && deviceItem.IsHost)
                    {
                        item = deviceItem;
                        break;
                    }
                }
                if (item == null)
                {
                    foreach (DeviceItem deviceItem in PublicVar.DevicePage.ViewModel.DeviceList)
                    {
                        if (deviceItem.IsSelected)
                        {
                            item = deviceItem;
                            break;
                        }
                    }
                }
                if (item == null)
                {
                    foreach (DeviceItem deviceItem in PublicVar.DevicePage.ViewModel.DeviceList)
                    {
                        if (deviceItem.IsVisible)
                        {
                            item = deviceItem;
                            break;
                        }
                    }
                }
                if (item == null)
                {
                    PublicVar.ShowMeg(MultiLanguageForXAML.LanService.Get("global.warning.noActiveDevices"));
                    return;
                }

                // Owned by the main window rather than this one. When it closes, the view model's
                // InitSavePath is called.
                Window win = new BrowsePhoneFileWindow(item, false);
                win.Owner = PublicVar.ThisWin;
                win.Closed += (s, args) =>
                {
                    ViewModel.InitSavePath();
                };
                win.Show();
            }
            else
            {
                // Restored from minimized before Activate so the window comes back at its normal
                // size.
                if (PublicVar.BrowsePhoneFileWindow.WindowState == WindowState.Minimized)
                {
                    PublicVar.BrowsePhoneFileWindow.WindowState = WindowState.Normal;
                }
                PublicVar.BrowsePhoneFileWindow.Activate();
            }
        }
    }
}
