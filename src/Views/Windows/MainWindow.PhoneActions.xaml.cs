/*
 * Click handlers and helpers on the main window for actions across phones: rotating the device
 * grid, showing the expiry notice, prompting for updates, opening tool windows, sending commands
 * to selected devices and taking batch screenshots. Most handlers start with the same limit gate
 * (isLimit plus MApiHttpClient.CheckIsExisttCloud), which diverts to ShowBuyWindow, and many also
 * need at least one id in the device page's SelectedDeviceIds. Tool windows share one pattern: a
 * new window is created when the matching PublicVar reference is null or hidden; otherwise the
 * existing one is restored and activated. BathScreenshot and ScreenshotComple share a
 * pending-device countdown, the host id, the save target and the device list.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ValdeTec.Api.Common;
using ValdeTec.Controls;
using ValdeTec.Helpers;
using ValdeTec.Models;
using ValdeTec.Tools;
using ValdeTec.UIHandle;
using ValdeTec.ViewModels;
using ValdeTec.Views.Pages;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using Wpf.Ui.Appearance;
using Wpf.Ui.Controls;
using Wpf.Ui.Controls.Interfaces;
using Wpf.Ui.Mvvm.Contracts;
using static ValdeTec.UIHandle.UIMasterControl;
using static ValdeTec.UIHandle.UIWindow;
using Application = System.Windows.Application;
using CheckBox = System.Windows.Controls.CheckBox;
using Clipboard = System.Windows.Clipboard;
using ComboBox = System.Windows.Controls.ComboBox;
using MenuItem = System.Windows.Controls.MenuItem;
using MessageBox = System.Windows.MessageBox;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using Path = System.IO.Path;
using Point = System.Windows.Point;
using TextBox = System.Windows.Controls.TextBox;
using ToolTip = System.Windows.Controls.ToolTip;
using UserControl = System.Windows.Controls.UserControl;
using static ValdeTec.Helpers.MultiLanguageServiceHelper;

using static MultiLanguageForXAML.MultiLanguageServiceHelper;
using MultiLanguageForXAML;
using System.Windows.Shapes;
using System.IO;
using static System.Net.Mime.MediaTypeNames;
using ValdeTec.Network;

namespace ValdeTec.Views.Windows
{
    public partial class MainWindow : UiWindow, INavigationWindow
    {
        private void Rotation_Click(object sender, RoutedEventArgs e)
        {
            // When isLimit is set and CheckIsExisttCloud returns false, the purchase window opens
            // instead of the action. The same gate repeats in the other device-action handlers
            // below.
            if (isLimit && !MApiHttpClient.CheckIsExisttCloud())
            {
                ShowBuyWindow();
                return;
            }
            if (PublicVar.DevicePage == null) return;
            // The global rotation is switched before the per-device sizes are swapped.
            // UniformGriChange then lays out the grid using the swapped sizes.
            UIWindow.Instance.setRotate();

            foreach(var device in PublicVar.DevicePage.ViewModel.DeviceList)
            {
                // Swaps each device's video width and height, so 1080x1920 becomes 1920x1080,
                // matching the new orientation.
                var temp = device.VideoHeight;
                device.VideoHeight = device.VideoWidth;
                device.VideoWidth = temp;
                if (device.IsHost)
                {
                    device.Icon = ImageSourceHelper.GetDeviceMain();
                }
                // This runs after the host check, so a disconnected host ends up with the
                // disconnect icon for its connect type and not the main-device icon.
                if (device.IsDisConnect)
                {
                    device.Icon = ImageSourceHelper.GetDisconnect(device.ConnectType);
                }
            }
            PublicVar.DevicePage.UniformGriChange();

        }

        private void OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            PublicVar.ThisWin.InvokeOnUiThreadIfRequired((() =>
            {
            }));
        }

        /// <summary>
        /// Sets the expiry card from APIAdapter's state. If the device has not expired, the card is
        /// hidden. If it has expired with hours left, the card is shown with the count. If it has
        /// expired with zero hours, the card is shown only when isLimit is set and hidden
        /// otherwise.
        /// </summary>
        public void NoticeDeviceExpire()
        {
            if (APIAdapter.currentIsExpire)
            {
                if (APIAdapter.currentHours == 0)
                {
                    if (isLimit)
                    {
                        PublicVar.ThisWin.ExpireCard.Visibility = Visibility.Visible;
                        //弹框提示
                        try
                        {
                            // Fills the localized template by replacing its {hours} placeholder.
                            // For example, a currentHours of 5 puts "5" in place of {hours}. A
                            // missing key or failed lookup leaves the previous text in place.
                            this.reactivateDialogHours.Text = MultiLanguageForXAML.LanService.Get("reactivateDialog.hours")
                          .Replace("{hours}", APIAdapter.currentHours + "");
                        }
                        catch (Exception)
                        {

                        }
                    }
                    else
                    {
                        PublicVar.ThisWin.ExpireCard.Visibility = Visibility.Hidden;
                        return;
                    }
                }
                else
                {
                    PublicVar.ThisWin.ExpireCard.Visibility = Visibility.Visible;
                    try
                    {
                        this.reactivateDialogHours.Text = MultiLanguageForXAML.LanService.Get("reactivateDialog.hours")
                      .Replace("{hours}", APIAdapter.currentHours + "");
                    }
                    catch (Exception)
                    {

                    }
                    //弹框提示
                }

            }
            else
            {
                PublicVar.ThisWin.ExpireCard.Visibility = Visibility.Hidden;

            }

        }

        private void ActivateNow_Click(object sender, RoutedEventArgs e)
        {
            ShowBuyWindow();
        }

        public void ShowBuyWindow()
        {
            // ShowDialog blocks until the purchase window closes. While it stays visible through
            // PublicVar.BuyWindow, later calls only restore it from minimized and bring it to the
            // front.
            if (PublicVar.BuyWindow == null || !PublicVar.BuyWindow.IsVisible)
            {
                Window window = new BuyWindow();
                window.Owner = this;
                window.Topmost = true;
                window.ShowDialog();
            }
            else
            {
                if (PublicVar.BuyWindow.WindowState == WindowState.Minimized)
                {
                    PublicVar.BuyWindow.WindowState = WindowState.Normal;
                }
                PublicVar.BuyWindow.Activate();
            }
        }

        /// <summary>
        /// Checks the later-reminder setting for optional updates, then handles mandatory updates,
        /// then fetches the download info and opens the update window. Mandatory updates open it
        /// modally; optional ones open it modelessly.
        /// </summary>
        public async Task ShowUpdate(bool isMust, string updateVersionNo)
        {
            if (isOemQian)
            {
                return;
            }
            if (!isMust)
            {
                // updateLaterInfo is read as two comma-separated parts: a time, then a version.
                // The prompt is skipped only when the version equals updateVersionNo and the time
                // parses to a moment still in the future. Any other shape falls through to the
                // prompt.
                if (!string.IsNullOrEmpty(PublicVar.Setting.updateLaterInfo))
                {
                    try
                    {
                        string[] arrayUpdate = PublicVar.Setting.updateLaterInfo.Split(",");
                        if (arrayUpdate.Length == 2)
                        {
                            if (arrayUpdate[1] == updateVersionNo)
                            {
                                if (DateTime.TryParse(arrayUpdate[0], out DateTime dateTime))
                                {
                                    if (dateTime > DateTime.Now)
                                    {
                                        return;
                                    }
                                }
                            }
                        }
                    }
                    catch (System.Exception)
                    {

                    }
                }

            }
            else
            {
                // For a mandatory update without isUpdateForBack, the IsRet flag lets this branch
                // run only once. It opens the configured site, or the default one when oemDicInfo
                // has no "url", and then exits the app instead of showing an update window.
                if (!isUpdateForBack)
                {
                    if (IsRet)
                    {
                        return;
                    }
                    IsRet = true;
                    if (oemDicInfo.TryGetValue("url", out string value))
                    {
                        UIWindow.Instance.openBrowserUrl(value);
                    }
                    else
                    {
                        UIWindow.Instance.openBrowserUrl("http://vendor-site.example/");

                    }
                    APIAdapter.exitValdeTec();
                    return;
                }

            }
            // An update window that is already visible is only restored from minimized, not
            // activated, and no new info is fetched.
            if (PublicVar.UpdateWindow != null && PublicVar.UpdateWindow.IsVisible)
            {
                if (PublicVar.UpdateWindow.WindowState == WindowState.Minimized)
                {
                    PublicVar.UpdateWindow.WindowState = WindowState.Normal;
                }
                return;
            }
            var response = await UILogin.Instance.getUpdateInfo();
            if (response.Code == UIResponseCode.Success)
            {
                string url = "";
                try
                {
                    url = response.Data["download"];
                }
                catch (Exception)
                {

                }
                // An empty download url is logged and reported, but execution continues, so the
                // window can still open with an empty url.
                if (string.IsNullOrEmpty(url))
                {
                    FlashLogger.Error("getUpdateInfo:downUrl isnull");
                    PublicVar.ShowMeg("downUrl isnull");
                }

                if (PublicVar.UpdateWindow == null || !PublicVar.UpdateWindow.IsVisible)
                {
                    // Starts from the passed version number and uses the server's versionNo when
                    // the response has one.
                    string versionNo = updateVersionNo;
                    try
                    {
                        versionNo = response.Data["versionNo"];

                    }
                    catch (Exception)
                    {

                    }
                    string updateLog = "";
                    try
                    {
                        // The server log marks line breaks with the two characters backslash and
                        // n. Splitting on that sequence and joining with CRLF turns them into real
                        // line breaks in the window.
                        updateLog = string.Join("\r\n", response.Data["updateLog"].Split("\\n"));
                    }
                    catch (Exception)
                    {

                    }
                    // Mandatory updates rewrite the url to name the Setup package, and optional
                    // ones to name the Update package. For example, "…/Update.exe" becomes
                    // "…/Setup.exe" when isMust is true.
                    if (isMust)
                    {
                        url = url.Replace("Update", "Setup");
                    }
                    else
                    {
                        url = url.Replace("Setup", "Update");
                    }
                    var updateWindow = new UpdateWindow(url, versionNo, updateLog, isMust);
                    updateWindow.Owner = this;
                    updateWindow.Topmost = true;
                    if (isMust)
                    {
                        updateWindow.ShowDialog();
                    }
                    else
                    {
                        updateWindow.Show();
                    }
                }
                else
                {
                    if (PublicVar.UpdateWindow.WindowState == WindowState.Minimized)
                    {
                        PublicVar.UpdateWindow.WindowState = WindowState.Normal;
                    }
                    PublicVar.UpdateWindow.Activate();
                }
            }
            else
            {
                FlashLogger.Error($"getUpdateInfo:{response.Code}:{response.Message}");
                PublicVar.ShowMeg(response.Message ?? "");
            }
        }

        private void Help_Click(object sender, RoutedEventArgs e)
        {
            // Appends help.html to the url configured in oemDicInfo. Without one, the fixed
            // default help page opens.
            if (oemDicInfo.TryGetValue("url", out string value))
            {
                UIWindow.Instance.openBrowserUrl(Path.Combine(value, "help.html"));
            }
            else
            {
                UIWindow.Instance.openBrowserUrl("http://vendor-site.example/help.html");
            }
        }

        private void ModifyBattery_Click(object sender, RoutedEventArgs e)
        {
            if (isLimit && !MApiHttpClient.CheckIsExisttCloud())
            {
                ShowBuyWindow();
                return;
            }
            // Battery and contact editing apply to the selected devices, so the window opens only
            // when at least one is selected. The window is owned by PublicVar.ThisWin and shown
            // modelessly.
            if (PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Count == 0)
            {
                PublicVar.ShowMeg(LanService.Get("global.warning.noActiveDevices"));
                return;
            }
            if (PublicVar.ModifyBatteryWindow == null || !PublicVar.ModifyBatteryWindow.IsVisible)
            {
                Window window = new ModifyBatteryWindow();
                window.Owner = PublicVar.ThisWin;
                window.Show();
            }
            else
            {
                if (PublicVar.ModifyBatteryWindow.WindowState == WindowState.Minimized)
                {
                    PublicVar.ModifyBatteryWindow.WindowState = WindowState.Normal;
                }
                PublicVar.ModifyBatteryWindow.Activate();
            }
        }

        private void AddContact_Click(object sender, RoutedEventArgs e)
        {
            if (isLimit && !MApiHttpClient.CheckIsExisttCloud())
            {
                ShowBuyWindow();
                return;
            }
            if (PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Count == 0)
            {
                PublicVar.ShowMeg(LanService.Get("global.warning.noActiveDevices"));
                return;
            }
            if (PublicVar.AddContactWindow == null || !PublicVar.AddContactWindow.IsVisible)
            {
                Window window = new AddContactWindow();
                window.Owner = PublicVar.ThisWin;
                window.Show();
            }
            else
            {
                if (PublicVar.AddContactWindow.WindowState == WindowState.Minimized)
                {
                    PublicVar.AddContactWindow.WindowState = WindowState.Normal;
                }
                PublicVar.AddContactWindow.Activate();
            }
        }

        private void ADBMerge_Click(object sender, RoutedEventArgs e)
        {
            if (isLimit && !MApiHttpClient.CheckIsExisttCloud())
            {
                ShowBuyWindow();
                return;
            }
            // Unlike the battery and contact windows, the ADB merge window opens without any
            // device being selected.
            if (PublicVar.AdbMergeWindow == null || !PublicVar.AdbMergeWindow.IsVisible)
            {
                Window window = new AdbMergeWindow();
                window.Owner = PublicVar.ThisWin;
                window.Show();
            }
            else
            {
                if (PublicVar.AdbMergeWindow.WindowState == WindowState.Minimized)
                {
                    PublicVar.AdbMergeWindow.WindowState = WindowState.Normal;
                }
                PublicVar.AdbMergeWindow.Activate();
            }
        }

        private void WSAPI_Click(object sender, RoutedEventArgs e)
        {
            if (isLimit && !MApiHttpClient.CheckIsExisttCloud())
            {
                ShowBuyWindow();
                return;
            }
            // Builds the page address the same way as Help_Click, with wsapi.html appended to the
            // configured url or the default site.
            if (oemDicInfo.TryGetValue("url", out string value))
            {
                UIWindow.Instance.openBrowserUrl(Path.Combine(value, "wsapi.html"));
            }
            else
            {
                UIWindow.Instance.openBrowserUrl("http://vendor-site.example/wsapi.html");
            }
        }

        private async void ModifySize_Click(object sender, RoutedEventArgs e)
        {
            if (isLimit && !MApiHttpClient.CheckIsExisttCloud())
            {
                ShowBuyWindow();
                return;
            }
            // Picks one target device in priority order: a selected host, then the first selected
            // device, then the first host. If none matches, a warning is shown.
            string hostDeviceId = null;
            foreach (var it in PublicVar.DevicePage.ViewModel.DeviceList)
            {
                if (it.IsHost && it.IsSelected)
                {
                    hostDeviceId = it.DeviceId;
                    break;
                }
            }
            if (string.IsNullOrEmpty(hostDeviceId))
            {
                foreach (var it in PublicVar.DevicePage.ViewModel.DeviceList)
                {
                    if (it.IsSelected)
                    {
                        hostDeviceId = it.DeviceId;
                        break;
                    }
                }
            }
            if (string.IsNullOrEmpty(hostDeviceId))
            {
                foreach (var it in PublicVar.DevicePage.ViewModel.DeviceList)
                {
                    if (it.IsHost)
                    {
                        hostDeviceId = it.DeviceId;
                        break;
                    }
                }
            }
            if (string.IsNullOrEmpty(hostDeviceId))
            {
                PublicVar.ShowMeg(LanService.Get("global.warning.noActiveDevices"));
                return;
            }
            // The DPI query runs before the window check, so it is awaited even when an existing
            // window is only brought forward.
            var tuple = await UIMasterControl.Instance.queryDpi(hostDeviceId);
            if (PublicVar.ModifySizeWindow == null || !PublicVar.ModifySizeWindow.IsVisible)
            {
                PhoneControl phoneControl;
                // The window opens only if the chosen id has an entry in devicePhoneDic, which
                // supplies markNo and markName. Otherwise nothing is shown. The tuple items are
                // passed in the order Item2, Item3, Item1.
                if (UIMasterControl.devicePhoneDic.TryGetValue(hostDeviceId, out phoneControl))
                {

                    Window window = new ModifySizeWindow(hostDeviceId, phoneControl.markNo, phoneControl.markName, tuple.Item2, tuple.Item3, tuple.Item1);
                    window.Owner = PublicVar.ThisWin;
                    window.Show();
                }
            }
            else
            {
                if (PublicVar.ModifySizeWindow.WindowState == WindowState.Minimized)
                {
                    PublicVar.ModifySizeWindow.WindowState = WindowState.Normal;
                }
                PublicVar.ModifySizeWindow.Activate();
            }
        }

        private async void CleanMemory_Click(object sender, RoutedEventArgs e)
        {
            if (isLimit && !MApiHttpClient.CheckIsExisttCloud())
            {
                ShowBuyWindow();
                return;
            }
            if (PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Count == 0)
            {
                PublicVar.ShowMeg(LanService.Get("global.warning.noActiveDevices"));
                return;
            }
            // The selected ids are copied into a list and sent together. The success title shows
            // after the awaited call returns, whatever each device's own result.
            await UIMasterControl.Instance.clearMemory(ArrayHelper.ToLMyist(PublicVar.DevicePage.ViewModel.SelectedDeviceIds));
            PublicVar.ShouTitle(LanService.Get("system.clearMenory.success"));
        }

        private async void SystemSetting_Click(object sender, RoutedEventArgs e)
        {
            if (isLimit && !MApiHttpClient.CheckIsExisttCloud())
            {
                ShowBuyWindow();
                return;
            }
            if (PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Count == 0)
            {
                PublicVar.ShowMeg(LanService.Get("global.warning.noActiveDevices"));
                return;
            }
            // Runs the settings launch command on every selected device, then shows the success
            // title.
            await UIMasterControl.Instance.executeCommand(ArrayHelper.ToLMyist(PublicVar.DevicePage.ViewModel.SelectedDeviceIds), "adb shell am start com.android.settings");
            PublicVar.ShouTitle(LanService.Get("system.setting.success"));
        }

        private async void StartPhotoManage_Click(object sender, RoutedEventArgs e)
        {
            if (isLimit && !MApiHttpClient.CheckIsExisttCloud())
            {
                ShowBuyWindow();
                return;
            }
            if (PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Count == 0)
            {
                PublicVar.ShowMeg(LanService.Get("global.warning.noActiveDevices"));
                return;
            }
            // Passes false to startFileManage; StartFileManage_Click uses the same call with true.
            // This handler then shows the album message.
            await UIMasterControl.Instance.startFileManage(ArrayHelper.ToLMyist(PublicVar.DevicePage.ViewModel.SelectedDeviceIds), false);
            PublicVar.ShouTitle(LanService.Get("system.screenshotAlbum.openfilesuccess"));
        }

        private async void StartFileManage_Click(object sender, RoutedEventArgs e)
        {
            if (isLimit && !MApiHttpClient.CheckIsExisttCloud())
            {
                ShowBuyWindow();
                return;
            }
            if (PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Count == 0)
            {
                PublicVar.ShowMeg(LanService.Get("global.warning.noActiveDevices"));
                return;
            }
            await UIMasterControl.Instance.startFileManage(ArrayHelper.ToLMyist(PublicVar.DevicePage.ViewModel.SelectedDeviceIds), true);
            PublicVar.ShouTitle(LanService.Get("system.startfilemanage.success"));
        }

        private async void InputManage_Click(object sender, RoutedEventArgs e)
        {
            if (isLimit && !MApiHttpClient.CheckIsExisttCloud())
            {
                ShowBuyWindow();
                return;
            }
            if (PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Count == 0)
            {
                PublicVar.ShowMeg(LanService.Get("global.warning.noActiveDevices"));
                return;
            }
            // Runs the input-method settings launch command on every selected device, then shows
            // the success title.
            await UIMasterControl.Instance.executeCommand(ArrayHelper.ToLMyist(PublicVar.DevicePage.ViewModel.SelectedDeviceIds), "am start -a android.settings.INPUT_METHOD_SETTINGS");
            PublicVar.ShouTitle(LanService.Get("system.inpumanage.susccess"));
        }

        private void BathScreenshot_Click(object sender, RoutedEventArgs e)
        {
            if (isLimit && !MApiHttpClient.CheckIsExisttCloud())
            {
                ShowBuyWindow();
                return;
            }
            // A menu-launched batch has no host id and saves only to the computer.
            BathScreenshot("", false, true);
        }

        /// <summary>
        /// The counter currentBathScreenshot works as a busy flag: a new batch is ignored until
        /// ScreenshotComple has counted every device of the current one back down to zero.
        /// </summary>
        public void BathScreenshot(string hostId = "", bool isSavePhone = true, bool isSaveComputer = true)
        {
            if (currentBathScreenshot != 0) return;
            CurrentHostId = hostId;
            List<string> bathScreenshotInputIds = ArrayHelper.ToLMyist(PublicVar.DevicePage.ViewModel.SelectedDeviceIds);
            // A host id not among the selected devices is added to the batch. For example, two
            // selected phones plus an unselected host give three devices.
            if (!string.IsNullOrEmpty(hostId))
            {
                if (!bathScreenshotInputIds.Contains(hostId))
                {
                    bathScreenshotInputIds.Add(hostId);
                }
            }

            // The counter is set to the device count, so ScreenshotComple must be called once per
            // device before the batch finishes. In the example above, that is three calls. With
            // zero devices the counter stays 0, a warning is shown and nothing is sent.
            currentBathScreenshot = bathScreenshotInputIds.Count;
            if (currentBathScreenshot == 0)
            {
                PublicVar.ShowMeg(LanService.Get("screenshot.error.noDevice"));
                return;
            }

            // Both screenshot menu items stay disabled until the final ScreenshotComple call
            // enables them again.
            PhotoBathScreenshotMenuItem.IsEnabled = false;
            BathScreenshotMenuItem.IsEnabled = false;

            // These fields are stored so that ScreenshotComple can choose its dialog and its
            // follow-up action after the devices report back.
            this.CurrentIsSaveComputer = isSaveComputer;
            CurrentBathScreenshotInputIds = bathScreenshotInputIds;
            UIMasterControl.Instance.bathScreenshot(bathScreenshotInputIds, isSavePhone, isSaveComputer);



        }

        public async Task ScreenshotComple(string deviceId)
        {
            // Called once per device. Only the call that brings the counter to zero does anything
            // beyond the decrement.
            currentBathScreenshot--;
            if (currentBathScreenshot == 0)
            {
                PhotoBathScreenshotMenuItem.IsEnabled = true;
                BathScreenshotMenuItem.IsEnabled = true;
                try
                {
                    // Without a host id, the result dialog appears on this window. Its left button
                    // opens the computer save folder or the phone album, depending on where the
                    // batch saved.
                    if (string.IsNullOrEmpty(this.CurrentHostId))
                    {
                        string title = CurrentIsSaveComputer ? "system.screenshotComputer.success" : "system.screenshotAlbum.success";
                        _dialogControl.ButtonLeftName = CurrentIsSaveComputer ? LanService.Get("global.openDirectory") : LanService.Get("system.screenshotAlbum.openfile");
                        IDialogControl.ButtonPressed type = await _dialogControl.ShowAndWaitAsync(CurrentIsSaveComputer ? LanService.Get("system.screenshotComputer") : LanService.Get("system.screenshotAlbum"), LanService.Get(title));
                        _dialogControl.Hide();
                        if (type == IDialogControl.ButtonPressed.Left)
                        {
                            if (CurrentIsSaveComputer)
                            {
                                if (!string.IsNullOrEmpty(PublicVar.Setting.image_save_path))
                                {
                                    UIWindow.Instance.openFilePath(PublicVar.Setting.image_save_path);
                                }
                            }
                            else
                            {
                                // For album saves, the left button opens the album on the same
                                // devices that took part in the batch.
                                if (CurrentBathScreenshotInputIds != null)
                                {
                                    await UIMasterControl.Instance.startFileManage(CurrentBathScreenshotInputIds, false);
                                }
                            }
                        }
                    }
                    else
                    {
                        // With a host id, the dialog appears on that host's page instead. This
                        // happens only if HostDevicePageDic still has the page; otherwise no
                        // dialog is shown.
                        if (PublicVar.HostDevicePageDic.TryGetValue(this.CurrentHostId, out HostDevicePage hostDevicePage))
                        {
                            hostDevicePage.SetScreenshot(true);
                            var message = LanService.Get("screenshot.success");
                            // A fresh token source is stored on the page so the wait below can be
                            // cancelled from elsewhere. Cancellation throws into the catch, which
                            // skips the SetPass(false) calls and the state reset.
                            hostDevicePage._cancellationTokenSource = new System.Threading.CancellationTokenSource();
                            HostDeviceWindow hostDeviceWindow = null;
                            if (PublicVar.HostDeviceWindowDic.TryGetValue(CurrentHostId, out hostDeviceWindow))
                            {
                                // SetPass(true) is set on the host window, if there is one, and on
                                // the page while the dialog is open. Both are set back to false
                                // once it returns.
                                hostDeviceWindow.SetPass(true);
                            }
                            hostDevicePage.SetPass(true);

                            hostDevicePage._dialogControl.ButtonLeftName = LanService.Get("global.openDirectory");
                            var result = await hostDevicePage._dialogControl.ShowAndWaitAsync(LanService.Get("screenshot.label"), message).WaitAsync(hostDevicePage._cancellationTokenSource.Token);


                            hostDeviceWindow?.SetPass(false);
                            hostDevicePage.SetPass(false);
                            hostDevicePage._dialogControl.Hide();
                            if (result == IDialogControl.ButtonPressed.Left && !string.IsNullOrEmpty(PublicVar.Setting.image_save_path))
                            {
                                UIWindow.Instance.openFilePath(PublicVar.Setting.image_save_path);
                            }


                        }
                    }
                    // Clearing the host id and device list returns the shared state to the
                    // menu-batch default for the next run.
                    this.CurrentHostId = "";
                    CurrentBathScreenshotInputIds = null;
                }
                catch (Exception e)
                {
                }

            }

        }

        private void PhotoBathScreenshot_Click(object sender, RoutedEventArgs e)
        {
            if (isLimit && !MApiHttpClient.CheckIsExisttCloud())
            {
                ShowBuyWindow();
                return;
            }
            // The photo-album variant saves on the phones only, with no copy on the computer.
            BathScreenshot("", true, false);
        }

    }


}
