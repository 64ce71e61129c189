using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using ValdeTec.Api.Common;
using ValdeTec.Models;
using ValdeTec.UIHandle;
using ValdeTec.ViewModels;
using Wpf.Ui.Controls;
using Wpf.Ui.Controls.Interfaces;

namespace ValdeTec.Views.Windows
{
    /// <summary>
    /// 上传文件/安装APK弹窗：把 ViewModel.FileInfos 发到 ViewModel.FileItem 里的每台设备，按设备显示进度。
    /// 进度由 APIAdapter.OnSendFileNotify* 转到这里。
    /// </summary>
    public partial class FileWindow : UiWindow
    {
        private readonly IDialogControl _dialogControl;
        public FileWindowViewModel ViewModel { get; }
        public CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
        private bool isSendIng = false;

        public FileWindow(FileWindowViewModel _ViewModel)
        {
            ViewModel = _ViewModel;
            DataContext = this;
            InitializeComponent();
            PublicVar.SetFileWindow(this);
            PublicVar.ThisWin._dialogService.SetDialogControl(RootDialog);
            _dialogControl = PublicVar.ThisWin._dialogService.GetDialogControl();
            InitTitle();
            ShowButtons(false, false);
            Closing += OnWindowClosing;
            Closed += (sender, e) =>
            {
                if (PublicVar.FileWindow == this)
                {
                    PublicVar.SetFileWindow(null);
                }
            };
        }

        /// <summary>
        /// 初始化窗口标题(实现可动态修改语言)
        /// </summary>
        public void InitTitle()
        {
            ViewModel.WindowTitle = MultiLanguageForXAML.LanService.Get(ViewModel.isAutoInstall ? "upload.install" : "upload.transfer");
            if (string.IsNullOrEmpty(ViewModel.WindowTitle))
            {
                ViewModel.WindowTitle = "File";
            }
            Title = ViewModel.WindowTitle;
            if (_dialogControl != null)
            {
                _dialogControl.ButtonLeftName = ViewModel.Confirm;
                _dialogControl.ButtonRightName = ViewModel.Cancel;
            }
        }

        /// <summary>
        /// Before the first send only Send shows; while sending only Stop; after a stop or a finish
        /// with failures, Continue and Continue-failed-only show.
        /// </summary>
        private void ShowButtons(bool sending, bool canContinue)
        {
            BeSendBtn.Visibility = !sending && !canContinue ? Visibility.Visible : Visibility.Collapsed;
            StopSendBtn.Visibility = sending ? Visibility.Visible : Visibility.Collapsed;
            ContinueSendBtn.Visibility = !sending && canContinue ? Visibility.Visible : Visibility.Collapsed;
            ContinueFailSendBtn.Visibility = !sending && canContinue && ViewModel.FileItem.Any(x => x.IsFail) ? Visibility.Visible : Visibility.Collapsed;
        }

        private void BeSend_Click(object sender, RoutedEventArgs e)
        {
            Send(ViewModel.FileItem);
        }

        /// <summary>
        /// Resends to every device that has not finished, failed ones included.
        /// </summary>
        private void ContinueSend_Click(object sender, RoutedEventArgs e)
        {
            Send(ViewModel.FileItem.Where(x => x.IsFail || x.Progress != 100).ToList());
        }

        private void ContinueFailSend_Click(object sender, RoutedEventArgs e)
        {
            Send(ViewModel.FileItem.Where(x => x.IsFail).ToList());
        }

        /// <summary>
        /// Resets the rows of the given devices and hands the files to the send pipeline; rows of
        /// other devices keep their result.
        /// </summary>
        private void Send(List<FileItem> items)
        {
            if (items.Count == 0 || ViewModel.FileInfos == null || ViewModel.FileInfos.Count == 0)
            {
                return;
            }
            foreach (var item in items)
            {
                OnSendFileNotifyBegin(0, item.DeviceId);
            }
            ViewModel.FailCount = ViewModel.FileItem.Count(x => x.IsFail);
            ViewModel.SuccessCount = ViewModel.FileItem.Count(x => !x.IsFail && x.Progress == 100);
            ViewModel.SurplusCount = items.Count;
            ViewModel.TotalProgressBar = ViewModel.FileItem.Sum(x => x.Progress) / ViewModel.FileItem.Count;
            isSendIng = true;
            ShowButtons(true, false);
            UIMasterControl.Instance.beginSendFile(ViewModel.FileInfos, items.Select(x => x.DeviceId).ToList(), ViewModel.isAutoInstall);
        }

        private async void StopSend_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (await ConfirmStop())
                {
                    StopSend();
                }
            }
            catch (Exception)
            {
            }
        }

        private async Task<bool> ConfirmStop()
        {
            var content = MultiLanguageForXAML.LanService.Get("upload.transfer.interrupt.confirm.content");
            _cancellationTokenSource = new CancellationTokenSource();
            var result = await _dialogControl.ShowAndWaitAsync(ViewModel.StopSendTitle, content).WaitAsync(_cancellationTokenSource.Token);
            _dialogControl.Hide();
            return result == IDialogControl.ButtonPressed.Left;
        }

        /// <summary>
        /// Stops the pipeline; every device not yet at 100 is marked failed.
        /// </summary>
        private void StopSend()
        {
            isSendIng = false;
            UIMasterControl.Instance.stopSendFile(ViewModel.FileItem.Select(x => x.DeviceId).ToList(), "");
            foreach (var item in ViewModel.FileItem)
            {
                if (item.Progress != 100)
                {
                    item.StateIcon = ImageSourceHelper.GetFileFail();
                    item.IsNoShowProgress = true;
                    item.IsUIFail = true;
                    item.IsFail = true;
                }
            }
            ViewModel.FailCount = ViewModel.FileItem.Count(x => x.IsFail);
            ShowButtons(false, true);
        }

        private async void OnWindowClosing(object sender, CancelEventArgs e)
        {
            // Releases a stop confirmation still waiting, so two dialogs never wait on one control.
            _cancellationTokenSource.Cancel();
            if (isSendIng)
            {
                // Closing waits for the answer; a confirmed stop closes the window again.
                e.Cancel = true;
                try
                {
                    if (await ConfirmStop())
                    {
                        StopSend();
                        Close();
                    }
                }
                catch (Exception)
                {
                }
                return;
            }
            Owner?.Activate();
        }

        /// <summary>
        /// Sending to a device starts: its row is reset to all files pending.
        /// </summary>
        public void OnSendFileNotifyBegin(long count, string deviceid)
        {
            var item = ViewModel.FileItem.FirstOrDefault(x => x.DeviceId == deviceid);
            if (item != null)
            {
                item.Progress = 0;
                item.IsFail = false;
                item.IsUIFail = false;
                item.StateIcon = null;
                item.IsNoShowProgress = false;
                item.SendFileCount = ViewModel.FileInfos.Count;
            }
        }

        /// <summary>
        /// count -1 ends one file on the device; any other count is bytes sent of totalcount for the
        /// file in flight. Progress per device is the share of files done plus the share of the
        /// current file.
        /// </summary>
        public void OnSendFileNotifySuccess(string deviceid, long count, string fileName, int fallcount, int totalcount)
        {
            var item = ViewModel.FileItem.FirstOrDefault(x => x.DeviceId == deviceid);
            if (item == null)
            {
                return;
            }
            int subcount = Math.Max(1, ViewModel.FileInfos.Count);
            if (count == -1)
            {
                item.SendFileCount--;
                if (item.SendFileCount <= 0)
                {
                    item.Progress = 100;
                    if (!item.IsFail)
                    {
                        ViewModel.SuccessCount++;
                        item.IsNoShowProgress = true;
                        item.StateIcon = ImageSourceHelper.GetFileSuccess();
                    }
                    else
                    {
                        // An earlier file of this device failed.
                        ViewModel.FailCount++;
                    }
                    ViewModel.SurplusCount--;
                }
                else
                {
                    item.Progress = 100 - (100 / subcount) * item.SendFileCount;
                }
            }
            else if (totalcount > 0)
            {
                var progress = 100 - (100 / subcount) * item.SendFileCount + Convert.ToInt32((double)count / totalcount / subcount * 100);
                item.Progress = Math.Clamp(progress, 0, 99);
            }
            CheckComple();
        }

        public void OnSendFileNotifyFail(string deviceid, int count, string fileName, long fallcount)
        {
            var item = ViewModel.FileItem.FirstOrDefault(x => x.DeviceId == deviceid);
            if (item == null)
            {
                return;
            }
            // A failed file consumes one of the device's files; the row stays failed and counts once
            // its last file is settled.
            item.SendFileCount--;
            item.IsFail = true;
            item.IsUIFail = true;
            item.StateIcon = ImageSourceHelper.GetFileFail();
            item.IsNoShowProgress = true;
            if (item.SendFileCount <= 0)
            {
                item.Progress = 100;
                ViewModel.FailCount++;
                ViewModel.SurplusCount--;
            }
            CheckComple();
        }

        /// <summary>
        /// When every row is at 100 the send is over: a success notice, or the continue buttons when
        /// some device failed.
        /// </summary>
        private void CheckComple()
        {
            ViewModel.TotalProgressBar = ViewModel.FileItem.Sum(x => x.Progress) / ViewModel.FileItem.Count;
            if (!isSendIng || ViewModel.FileItem.Any(x => x.Progress != 100))
            {
                return;
            }
            isSendIng = false;
            if (ViewModel.FileItem.Any(x => x.IsFail))
            {
                ShowButtons(false, true);
                PublicVar.ShowMeg(MultiLanguageForXAML.LanService.Get("fileDistribute.stopTitle").Replace("{count}", $"{ViewModel.SuccessCount}").Replace("{totleCount}", $"{ViewModel.FileItem.Count}"));
            }
            else
            {
                ShowButtons(false, false);
                PublicVar.ShouTitle(MultiLanguageForXAML.LanService.Get("upload.success").Replace("{count}", $"{ViewModel.SuccessCount}"));
            }
        }
    }
}
