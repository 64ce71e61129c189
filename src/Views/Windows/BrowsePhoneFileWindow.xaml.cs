/*
 * Drives a window for browsing a phone's files and copying the selected file or folder to a local
 * path, or deleting it on the device. Export buttons run the copy on a background task and poll a
 * flag every 10 ms until that task sets it, so each click handler stays pending for the whole
 * transfer. Folders are pulled with one adb "pull -a" call, or item by item through a recursive
 * walk of the tree, while single files go through UIMasterControl.pullFileSave with a progress row
 * added by AddPullFileItem. Export-all repeats the copy on several devices in parallel, each into
 * its own sub-folder. Closing the window cancels the shared token source, which ends a pending
 * confirmation dialog.
 */
using System;
using ValdeTec.Controls;
using ValdeTec.Models;
using ValdeTec.ScrcpyNet;
using ValdeTec.UIHandle;
using ValdeTec.ViewModels;
using FFmpeg.AutoGen;
using log4net;
using MyTreeView.Local.Models;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Wpf.Ui.Controls;
using Wpf.Ui.Controls.Interfaces;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Threading;
using System.Security.Policy;
using Microsoft.Win32;
using System.IO;
using static Microsoft.Win32.SafeHandles.SafeFileHandle;
using System.Text.RegularExpressions;
using System.ComponentModel.Design;

namespace ValdeTec.Views.Windows
{
    /// <summary>
    /// BrowsePhoneFileWindow.xaml 的交互逻辑
    /// </summary>
    public partial class BrowsePhoneFileWindow : UiWindow
    {
        /// <summary>
        /// Dialog host obtained after this window's RootDialog is registered with the main window's
        /// dialog service; ExportAllButton_Click uses it for its confirmation prompt.
        /// </summary>
        public readonly IDialogControl _dialogControl;
        /// <summary>
        /// The title is a localized string, or "Browse Phone File" when the lookup is empty,
        /// followed by titleAfter; both the view model and the window get it.
        /// </summary>
        public BrowsePhoneFileWindow(DeviceItem device, bool isExport = false)
        {
            ViewModel = new BrowsePhoneFileWindowModel(device.DeviceId, isExport);
            titleAfter = $"   {device.MarkNo}-{device.MarkName}";
            var title = MultiLanguageForXAML.LanService.Get("file.browsePhoneFileTitle");
            if (string.IsNullOrEmpty(title)) title = "Browse Phone File";
            ViewModel.WindowTitle = title + titleAfter;
            InitializeComponent();
            DataContext = this;
            Title = title + titleAfter;
            // Cancelling here makes any pending WaitAsync on the current token source throw, so an
            // open export-all confirmation returns quietly when the window closes.
            Closing += (sender, e) =>
            {
                _cancellationTokenSource.Cancel(); // 触发取消请求
                Owner?.Activate();
            };
            // Register RootDialog first, then read the control back, so _dialogControl refers to
            // the host inside this window.
            PublicVar.ThisWin._dialogService.SetDialogControl(RootDialog);
            _dialogControl = PublicVar.ThisWin._dialogService.GetDialogControl();
            // Publishes this instance through PublicVar so other code can reach the open browse
            // window.
            PublicVar.SetBrowsePhoneFileWindow(this);
        }
        /// <summary>
        /// Set once in the constructor from the device id and export flag, before
        /// InitializeComponent, so XAML bindings see it.
        /// </summary>
        public BrowsePhoneFileWindowModel ViewModel { get; }

        /// <summary>
        /// 用于取消异步操作
        /// </summary>
        public CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

        /// <summary>
        /// 添加待拉流文件
        /// </summary>
        /// <param name="fileName"></param>
        public PullFileItem AddPullFileItem(string fileName)
        {
            // Dispatcher.Invoke runs synchronously, so the item is assigned before the return
            // below, even when this is called from a Task.Run thread as the export handlers do.
            PullFileItem addPullFileItem = null;
            Dispatcher.Invoke(() =>
            {
                // 创建一个新的 PullFileItem 并添加到 ObservableCollection
                addPullFileItem = new PullFileItem
                {
                    FileName = fileName,
                    ProgressValue = 0
                };
                // 将进度更新逻辑返回 PullFileItem
                addPullFileItem.pullProgress = new Progress<int>((percent) =>
                {
                    if (addPullFileItem.ProgressValue <= percent)
                    {
                        addPullFileItem.ProgressValue = percent;
                    }
                    addPullFileItem.ProgressValue = percent;
                    Console.WriteLine($"文件拉取进度：{percent}%");
                });
                // Adding inside the Invoke keeps every change to the bound collection on the UI
                // thread.
                ViewModel.PullFileList.Add(addPullFileItem); // 添加到进度监视列表
            });
            return addPullFileItem;
        }
        /// <summary>
        /// Suffix of three spaces plus "MarkNo-MarkName", for example "   A01-Phone"; fixed in the
        /// constructor and appended again by InitTitle.
        /// </summary>
        string titleAfter;
        /// <summary>
        /// Rebuilds the title from the current localized string with the same empty-string fallback
        /// as the constructor, keeping the device suffix.
        /// </summary>
        public void InitTitle()
        {
            var title = MultiLanguageForXAML.LanService.Get("file.browsePhoneFileTitle");
            if (string.IsNullOrEmpty(title)) title = "Browse Phone File";
            ViewModel.WindowTitle = title + titleAfter;
            Title = title + titleAfter;
        }

        /// <summary>
        /// Wraps a value in double quotes for the adb command line: inner quotes become \" and a
        /// trailing backslash is doubled, so C:\out\ becomes "C:\out\\" and the closing quote is
        /// not escaped. Null yields "".
        /// </summary>
        private static string QuoteArgument(string value)
        {
            var escaped = (value ?? string.Empty).Replace("\"", "\\\"");
            if (escaped.EndsWith("\\")) escaped += "\\";
            return "\"" + escaped + "\"";
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Stores the selected device path as the "fileSavePath" setting, then clears the file list
        /// and closes.
        /// </summary>
        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // 保存文件路径
            UIWindow.Instance.setSetting("fileSavePath", ViewModel.SelectedItem);
            ViewModel.Files.Clear();
            Close();
        }

        /// <summary>
        /// Recreates a device folder under a local path: the target is path\&lt;folder name&gt;,
        /// files are pulled one after another into it, and sub-folders recurse with that target as
        /// their parent. Null items or null children do nothing, and entry types other than "File"
        /// and "Folder" are ignored.
        /// </summary>
        private async Task PullFolder(TreeFileItem treeFileItem, string path, string deviceId)
        {
            if (treeFileItem != null && treeFileItem.Children != null)
            {
                var floder = treeFileItem.Name;
                var savePth = Path.Combine(path, floder);
                foreach (var item in treeFileItem.Children)
                {
                    if (item.Type == "File")
                    {
                        var addPullFileItem = AddPullFileItem(item.Name);
                        // Each file gets its own progress row and is awaited before the next
                        // begins, so one folder is copied sequentially.
                        await UIMasterControl.Instance.pullFileSave(deviceId, item.Path, savePth, addPullFileItem.pullProgress, addPullFileItem.cts);
                    }
                    else if ((item.Type == "Folder"))
                    {

                        // "." and ".." refer to the folder itself and its parent; recursing into
                        // them would revisit the same entries without end.
                        if ((item.Name != "." && item.Name != ".."))
                        {
                            await PullFolder(item, savePth, deviceId);
                        }

                    }
                }
            }
        }
        /// <summary>
        /// Exports the selected item from this window's device only; nothing happens without a
        /// selection or when no destination path comes back.
        /// </summary>
        private async void ExportButton_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(ViewModel.SelectedItem))
            {
                var deviceId = ViewModel.DeviceId;
                var isComple = true;
                // Destination returned by UIWindow.Instance.openFile; a null or empty result ends
                // the handler.
                var path =  UIWindow.Instance.openFile("", "");
                if (!string.IsNullOrEmpty(path))
                {
                    ViewModel.IsAction = false;
                    isComple = false;
                    // The transfer runs on a pool thread; isComple is set at its end, and the loop
                    // below polls it every 10 ms.
                    Task.Run(async () =>
                    {
                        if (ViewModel.isSelectFolder)
                        {
                            var isSuc = false;

                            // The single adb pull is tried only for a device present in
                            // devicePhoneDic that is not shared; in every other case isSuc stays
                            // false and the tree walk below does the copy.
                            if (UIMasterControl.devicePhoneDic.TryGetValue(deviceId, out var pc))
                            {
                                if (!pc.isBeShare)
                                {
                                    if (!Directory.Exists(path))
                                    {
                                        Directory.CreateDirectory(path);
                                    }

                                    var addPullFileItem = AddPullFileItem(ViewModel.SelectedItem);
                                    await UIMasterControl.Instance.pullFileSave(deviceId, ViewModel.SelectedItem, path, addPullFileItem.pullProgress, addPullFileItem.cts);
                                    List<string> recvData = new List<string>();

                                    List<string> errData = new List<string>();
                                    // "pull -a" also keeps the files' timestamps and modes; the
                                    // command goes to the adb server on the device's
                                    // ADBServicePort, and exit code 0 counts as success.
                                    var ret = await MainWindow.GetAdbServer(pc.deviceData.ADBServicePort).RunAdbProcessAsync($"-s {deviceId} pull -a {QuoteArgument(ViewModel.SelectedItem)} {QuoteArgument(path)}", recvData, errData);
                                    if(ret == 0) isSuc = true;
                                }
                                
                            }
                            // Falls back to walking the selected tree node item by item into the
                            // same destination.
                            if(!isSuc) await PullFolder(ViewModel.SelectTreeFileItem, path, deviceId);
                            PublicVar.ThisWin.InvokeOnUiThreadIfRequired(() =>
                            {
                                PublicVar.ShouTitle(MultiLanguageForXAML.LanService.Get("system.importFile.success"));
                            });
                        }
                        else
                        {
                            var addPullFileItem = AddPullFileItem(ViewModel.SelectedItem);
                            // For a single file the result code selects between the success title
                            // and the returned message.
                            var ret = await UIMasterControl.Instance.pullFileSave(deviceId, ViewModel.SelectedItem, path, addPullFileItem.pullProgress, addPullFileItem.cts);
                            PublicVar.ThisWin.InvokeOnUiThreadIfRequired(() =>
                            {
                                if (ret.Code == UIResponseCode.Success)
                                {
                                    PublicVar.ShouTitle(MultiLanguageForXAML.LanService.Get("system.importFile.success"));
                                }
                                else
                                {
                                    PublicVar.ShowMeg(ret.Message);
                                }
                            });
                        }
                        isComple = true;
                    });
                    // Keeps the click handler awaiting until the background task reports
                    // completion.
                    while (!isComple)
                    {
                        await Task.Delay(10);
                    }
                }
            }
        }

        /// <summary>
        /// Copies the selected item from several devices at once after the user confirms with the
        /// dialog's left button.
        /// </summary>
        private async void ExportAllButton_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(ViewModel.SelectedItem))
            {
                var opTip = MultiLanguageForXAML.LanService.Get("system.exportalldevicesTip");
                if (!string.IsNullOrEmpty(opTip)) opTip = opTip.Replace("{file}", ViewModel.SelectedItem);
                // A fresh token source per click, so a cancel from an earlier close does not end
                // this dialog at once; closing the window cancels this one.
                _cancellationTokenSource = new CancellationTokenSource();
                IDialogControl.ButtonPressed op;
                try
                {
                    op = await _dialogControl.ShowAndWaitAsync(MultiLanguageForXAML.LanService.Get("system.exportalldevices"), opTip)
                                     .WaitAsync(_cancellationTokenSource.Token);
                }
                catch (OperationCanceledException)
                {
                    return;
                }
                _dialogControl.Hide();
                // Hide first so the dialog is dismissed whatever was pressed; any button other
                // than Left stops here.
                if (op != IDialogControl.ButtonPressed.Left) return;

                var deviceId = ViewModel.DeviceId;
                var isComple = true;
                var path = UIWindow.Instance.openFile("", "");
                if (!string.IsNullOrEmpty(path))
                {
                    ViewModel.IsAction = false;
                    
                    // With batch sync on, the devices are those selected on the device page plus
                    // this window's device when it is missing; with it off, only this window's
                    // device. For example, selected {A, B} and current C gives {A, B, C}.
                    var InputDeviceIds = PublicVar.DevicePage.ViewModel.SelectedDeviceIds;
                    if (PublicVar.ThisWin.ViewModel.IsBathSync)
                    {
                        if (PublicVar.Setting.host_display_mode == "2" && !PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Contains(deviceId) && !string.IsNullOrEmpty(deviceId))
                        {
                            InputDeviceIds = new List<string>(PublicVar.DevicePage.ViewModel.SelectedDeviceIds).Concat(new List<string>() { deviceId }).ToList();
                        }
                        if (!string.IsNullOrEmpty(deviceId) && !InputDeviceIds.Contains(deviceId))
                        {
                            InputDeviceIds =
                                new List<string>(PublicVar.DevicePage.ViewModel.SelectedDeviceIds).Concat(
                                        new List<string>() { deviceId }).Distinct().ToList();
                        }

                    }
                    else
                    {
                        InputDeviceIds = new List<string>() { deviceId };
                    }
                    
                    isComple = false;
                    // Per-device job for folders: shared devices only get a message; otherwise the
                    // folder is pulled with adb into path\<markNo-markName>.
                    async ValueTask eachA(string deviceIdc, CancellationToken a)
                    {
                        if (UIMasterControl.devicePhoneDic.TryGetValue(deviceIdc, out var pc))
                        {
                            try
                            {
                                if (pc.isBeShare)
                                {
                                    PublicVar.ShowMeg(MultiLanguageForXAML.LanService.Get("system.exportalldevicesfail").Replace("{file}", ViewModel.SelectedItem) + $" {pc.markNo}-{pc.markName}  Be shared");
                                }
                                else
                                {
                                    // Strips every whitespace character and percent sign from the
                                    // device part of the name only, so the folder the user picked
                                    // is kept as chosen.
                                    var pth = Path.Combine(path, Regex.Replace($"{pc.markNo}-{pc.markName}", @"\s", "").Replace("\n", "").Replace(" ", "").Replace("\t", "").Replace("\r", "").Replace("%", ""));
                                    // When the device part of the name is still not accepted as a
                                    // file name, the target becomes just the mark number inside
                                    // the chosen folder.
                                    if (!ScrcpySendFile.IsValidFilename(System.IO.Path.GetFileName(pth)))
                                    {
                                        pth = Path.Combine(path, $"{pc.markNo}");
                                    }
                                    
                                    if (!Directory.Exists(pth))
                                    {
                                        Directory.CreateDirectory(pth);
                                    }
                                    
                                    List<string> recvData = new List<string>();

                                    List<string> errData = new List<string>();
                                    // Same adb "pull -a" call as the single-device export, but
                                    // into the per-device sub-folder; exit code 0 selects the
                                    // success title, anything else the failure message with the
                                    // device's mark.
                                    var ret = await MainWindow.GetAdbServer(pc.deviceData.ADBServicePort).RunAdbProcessAsync($"-s {deviceIdc} pull -a {QuoteArgument(ViewModel.SelectedItem)} {QuoteArgument(pth)}", recvData, errData);
                                    if (ret ==0)
                                    {
                                        PublicVar.ThisWin.InvokeOnUiThreadIfRequired(() =>
                                        {
                                            PublicVar.ShouTitle(MultiLanguageForXAML.LanService.Get("system.importFile.success") + $" {pc.markNo}-{pc.markName}");
                                        });
                                    }
                                    else
                                    {
                                        PublicVar.ThisWin.InvokeOnUiThreadIfRequired(() =>
                                        {
                                            PublicVar.ShowMeg(MultiLanguageForXAML.LanService.Get("system.exportalldevicesfail").Replace("{file}", ViewModel.SelectedItem) + $" {pc.markNo}-{pc.markName}");
                                        });
                                    }
                                }
                            }
                            catch
                            {

                            }
                        }
                    }
                    // Per-device job for single files: same sub-folder naming and fallback as
                    // eachA, but the copy goes through pullFileSave with its own progress row, and
                    // shared devices are not singled out.
                    async ValueTask eachB(string deviceIdc, CancellationToken a)
                    {
                        if (UIMasterControl.devicePhoneDic.TryGetValue(deviceIdc, out var pc))
                        {
                            // Devices missing from devicePhoneDic are skipped without a message.
                            var pth = Path.Combine(path, Regex.Replace($"{pc.markNo}-{pc.markName}", @"\s", "").Replace("\n", "").Replace(" ", "").Replace("\t", "").Replace("\r", "").Replace("%", ""));
                            if (!ScrcpySendFile.IsValidFilename(System.IO.Path.GetFileName(pth)))
                            {
                                pth = Path.Combine(path, $"{pc.markNo}");
                            }
                            if (!Directory.Exists(pth))
                            {
                                Directory.CreateDirectory(pth);
                            }
                            var addPullFileItem = AddPullFileItem(ViewModel.SelectedItem);
                            var ret = await UIMasterControl.Instance.pullFileSave(deviceIdc, ViewModel.SelectedItem, pth, addPullFileItem.pullProgress, addPullFileItem.cts);
                            PublicVar.ThisWin.InvokeOnUiThreadIfRequired(() =>
                            {
                                if (ret.Code == UIResponseCode.Success)
                                {
                                    PublicVar.ShouTitle(MultiLanguageForXAML.LanService.Get("system.importFile.success") + $" {pc.markNo}-{pc.markName}");
                                }
                                else
                                {
                                    PublicVar.ShowMeg(ret.Message + $" {pc.markNo}-{pc.markName}");
                                }
                            });
                        }                      
                    }
                    // The folder flag picks which per-device job runs; both run on a pool thread
                    // and set isComple when every device has finished.
                    Task.Run(async () =>
                    {
                        if (ViewModel.isSelectFolder)
                        {
                            // At most eight devices are processed at the same time: 3 devices give
                            // 3, 12 give 8.
                            var parallelOptions = new ParallelOptions() { MaxDegreeOfParallelism = InputDeviceIds.Count < 8 ? InputDeviceIds.Count : 8 };
                            await Parallel.ForEachAsync(InputDeviceIds, parallelOptions, eachA);
                        }
                        else
                        {
                            var parallelOptions = new ParallelOptions() { MaxDegreeOfParallelism = InputDeviceIds.Count < 8 ? InputDeviceIds.Count : 8 };
                            await Parallel.ForEachAsync(InputDeviceIds, parallelOptions, eachB);
                        }
                        isComple = true;
                    });
                    // Same 10 ms polling as the single export, so the handler finishes only after
                    // all devices are done.
                    while (!isComple)
                    {
                        await Task.Delay(10);
                    }
                }
            }
        }

        /// <summary>
        /// Deletes the selected path on the device, passing the folder flag; on success the item is
        /// also removed from the view model, otherwise the returned message is shown.
        /// </summary>
        private async void Delete_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(ViewModel.SelectedItem))
            {
                var ret = await UIMasterControl.Instance.deleteFileSave(ViewModel.DeviceId, ViewModel.SelectedItem, ViewModel.isSelectFolder);
                PublicVar.ThisWin.InvokeOnUiThreadIfRequired(() =>
                {
                    if (ret.Code == UIResponseCode.Success)
                    {
                        PublicVar.ShouTitle(MultiLanguageForXAML.LanService.Get("global.delete.success"));
                        ViewModel.DeleteCurrentItem();
                    }
                    else
                    {
                        PublicVar.ShowMeg(ret.Message);
                    }
                });
            }
        }
    }
}
