/*
 * Loads the list of connected devices in two stages: a default list is shown at once, then the
 * result of the device query replaces it. Each LoadDeviceList call cancels the previous call's
 * token, and each stage checks the token so a superseded or stopped load does not overwrite newer
 * results. IsEnable is false while a load runs and is set back to true on completion, on failure,
 * or by StopLoad. Results are written to PublicVar.DeviceListWindow's view model on the UI thread,
 * and the window title is refreshed with the device count.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ValdeTec.Controls;
using ValdeTec.Models;
using ValdeTec.UIHandle;
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;

namespace ValdeTec.ViewModels
{
    public partial class DeviceListViewModel : ObservableObject
    {
        [ObservableProperty]
        public string _windowTitle;

        [ObservableProperty]
        private ObservableCollection<DeviceInfoItem> _DeviceInfos;

        [ObservableProperty]
        private bool _isEnable;
        /// <summary>
        /// Token source of the load in progress; it is replaced on each LoadDeviceList call and
        /// cancelled by StopLoad.
        /// </summary>
        private CancellationTokenSource _viewModelCts;

        public DeviceListViewModel()
        {
            DeviceInfos = new ObservableCollection<DeviceInfoItem>();
            // The first load runs on a thread-pool thread so construction returns at once; the
            // load marshals its own UI updates.
            _ = System.Threading.Tasks.Task.Run(async () =>
            {
                await LoadDeviceList();
            });
        }

        public async Task LoadDeviceList()
        {
            // Cancelling the previous source makes the callbacks of an earlier load that is still
            // running see cancellation and return without touching the list.
            if (_viewModelCts != null && !_viewModelCts.IsCancellationRequested)
            {
                _viewModelCts.Cancel();
                _viewModelCts.Dispose();
            }
            _viewModelCts = new CancellationTokenSource();
            var token = _viewModelCts.Token;
            IsEnable = false;
            try
            {
                token.ThrowIfCancellationRequested();
                var defaultItems = UIMasterControl.Instance.GetDefaultDevice();
                // Invoke blocks until the default list is shown, so it always lands before the
                // awaited device list.
                PublicVar.ThisWin.Dispatcher.Invoke(() =>
                {
                    if (token.IsCancellationRequested) return;
                    if (PublicVar.DeviceListWindow != null)
                    {
                        PublicVar.DeviceListWindow.ViewModel.DeviceInfos = new ObservableCollection<DeviceInfoItem>(defaultItems);
                        UpdateWindowTitle();
                    }
                });
                token.ThrowIfCancellationRequested();
                var data = await UIMasterControl.Instance.GetDeviceList();
                // A load cancelled while awaiting returns here without changing IsEnable; StopLoad
                // sets that itself.
                if (token.IsCancellationRequested) return;
                ControlExtensions.InvokeOnUiThreadIfRequired(PublicVar.ThisWin, () =>
                {
                    if (token.IsCancellationRequested) return;
                    // A null or empty result keeps the default list and shows the troubleshooting
                    // message instead.
                    if (data == null || data.Count == 0)
                    {
                        ShowNoDeviceMessage();
                    }
                    else if (PublicVar.DeviceListWindow != null)
                    {
                        PublicVar.DeviceListWindow.ViewModel.DeviceInfos = new ObservableCollection<DeviceInfoItem>(data);
                        UpdateWindowTitle();
                    }
                    PublicVar.DeviceListWindow.ViewModel.IsEnable = true;
                });


            }
            catch (OperationCanceledException)
            {
                // Cancellation thrown by ThrowIfCancellationRequested re-enables the controls
                // without showing any message.
                ControlExtensions.InvokeOnUiThreadIfRequired(PublicVar.ThisWin, () =>
                {
                    IsEnable = true;
                });
            }
            catch (Exception ex)
            {
                // Any other error is shown by its message text before the controls are re-enabled.
                ControlExtensions.InvokeOnUiThreadIfRequired(PublicVar.ThisWin, () =>
                {
                    PublicVar.ShowMeg(ex.Message);
                    IsEnable = true;
                });
            }
        }
        private void UpdateWindowTitle()
        {
            try
            {
                // The title is rewritten only when one is already set. The "{count}" placeholder
                // takes the device count, so three devices put "3" in its place. Exceptions are
                // swallowed so a title failure cannot abort the load.
                if (PublicVar.DeviceListWindow != null && !string.IsNullOrEmpty(PublicVar.DeviceListWindow.ViewModel.WindowTitle))
                {
                    PublicVar.DeviceListWindow.ViewModel.WindowTitle = MultiLanguageForXAML.LanService.Get("global.faultDetection") +
                        MultiLanguageForXAML.LanService.Get("system.scripts.selectcount").Replace("{count}",
                            PublicVar.DeviceListWindow.ViewModel.DeviceInfos.Count.ToString());
                }
            }
            catch { }
        }

        /// <summary>
        /// Chooses the message by whether the culture setting contains "China" or "Russia", and
        /// falls back to English otherwise.
        /// </summary>
        private void ShowNoDeviceMessage()
        {
            if (PublicVar.Setting.currentCulture.Contains("China"))
            {
                PublicVar.ShowMeg("Windows 未发现设备接入,可能是以下几种原因造成的:\r\n\r\n" +
                    "1.未打开 手机端 开发者选项 -> USB调试\r\n" +
                    "2.手机端 充电模式未切换 MTP(文件传输)\r\n" +
                    "3.USB线故障,老化,接触不良,或请更换一个USB接口\r\n" +
                    "4.未安装手机驱动程序(华为手机助手)");
            }
            else if (PublicVar.Setting.currentCulture.Contains("Russia"))
            {
                PublicVar.ShowMeg("Windows не обнаружила доступа к устройству, возможно, по нескольким причинам: " +
                    "\r\n\r\n" +
                    "1. Не включила опцию разработчика на стороне телефона - > USB отладка " +
                    "\r\n" +
                    "2. Режим зарядки на стороне телефона не переключается MTP (передача файлов) " +
                    "\r\n" +
                    "3.USB Линия неисправна, стареет, плохо контактирует или, пожалуйста," +
                    " замените USB - интерфейс " +
                    "\r\n" +
                    "4. Не установлен драйвер телефона (помощник Huawei Mobile Assistant) ");
            }
            else
            {
                PublicVar.ShowMeg("Windows did not find device access, which may be caused by the following reasons: " +
                    "\r\n\r\n" +
                    "1. Phone developer option ->USB debugging not opened " +
                    "\r\n" +
                    "2. Phone charging mode not switched to MTP (file transfer) " +
                    "\r\n" +
                    "3. USB cable failure, aging, poor contact, or please replace a USB interface " +
                    "\r\n" +
                    "4. Phone driver not installed (Huawei Phone Assistant)");
            }
        }

        /// <summary>
        /// Cancels the current load, asks UIMasterControl to stop its device-list task, and
        /// re-enables the controls at once.
        /// </summary>
        public void StopLoad()
        {
            if (_viewModelCts != null && !_viewModelCts.IsCancellationRequested)
            {
                _viewModelCts.Cancel();
                _viewModelCts.Dispose();
            }
            UIMasterControl.Instance.StopDeviceListTask();
            IsEnable = true;
        }
    }
}
