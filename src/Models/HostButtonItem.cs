/*
 * Represents one action button on a device host page and carries out its action when clicked.
 * Views bind to the observable display properties. A click runs ButtonCommand with a device id,
 * and OnButtonCommandp picks the target devices from the batch-sync setting and the device page's
 * selection. HostBasisOperate then selects one branch. Many branches pass the targets to
 * UIMasterControl as key, swipe, screen or shell operations. Others open or bring forward a single
 * tool window kept in PublicVar, or change the host page layout and button list. The item holds no
 * device state itself, except Icon and Lable, which the screen toggle rewrites.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ValdeTec.Helpers;
using ValdeTec.Model;
using ValdeTec.UIHandle;
using ValdeTec.ViewModels;
using ValdeTec.Views.Pages;
using ValdeTec.Views.Windows;
using MultiLanguageForXAML;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using Wpf.Ui.Controls.Interfaces;

namespace ValdeTec.Models
{
    /// <summary>
    /// 主控操作按钮
    /// </summary>
    public class HostButtonItem : ObservableObject
    {
        public HostButtonItem()
        {
            // The command is created once per item, and its string parameter arrives in the
            // handler as deviceId, the device the click is aimed at.
            ButtonCommand = new AsyncRelayCommand<string>(OnButtonCommandp);
        }
        private HostBasisOperateType _hostBasisOperate;
        /// <summary>
        /// Chooses which branch of OnButtonCommandp runs on a click; the handler reads the backing
        /// field directly.
        /// </summary>
        public HostBasisOperateType HostBasisOperate
        {
            get { return _hostBasisOperate; }
            set { SetProperty(ref _hostBasisOperate, value); }
        }
        private string _name;
        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }
        private string _lable;
        /// <summary>
        /// Button caption; the ScreenDims branch rewrites it, together with Icon, to name the
        /// action the next click will perform.
        /// </summary>
        public string Lable
        {
            get { return _lable; }
            set { SetProperty(ref _lable, value); }
        }
        private bool _isActive;
        public bool IsActive
        {
            get { return _isActive; }
            set { SetProperty(ref _isActive, value); }
        }

        private string _icon;
        /// <summary>
        /// Icon name string; ScreenDims switches it between the moon and brightness icon names each
        /// time the screen state toggles.
        /// </summary>
        public string Icon
        {
            get { return _icon; }
            set { SetProperty(ref _icon, value); }
        }
        private bool _isImg;
        public bool IsImg
        {
            get { return _isImg; }
            set { SetProperty(ref _isImg, value); }
        }
        private string _img;
        public string Img
        {
            get { return _img; }
            set { SetProperty(ref _img, value); }
        }
        private bool _isEnable;//标记是否可用
        public bool IsEnable
        {
            get { return _isEnable; }
            set { SetProperty(ref _isEnable, value); }
        }

        private int _sort;//标记排序
        public int Sort
        {
            get { return _sort; }
            set { SetProperty(ref _sort, value); }
        }




        /// <summary>
        /// Bound by the view; it is assigned in the constructor and never replaced.
        /// </summary>
        public IAsyncRelayCommand ButtonCommand { get; }
        /// <summary>
        /// 点击事件
        /// </summary>
        /// <param name="deviceId"></param>
        /// <returns></returns>
        private async Task OnButtonCommandp(string deviceId)
        {
            //判断是否启用批量操作
            List<string> InputDeviceIds = PublicVar.DevicePage.ViewModel.SelectedDeviceIds;
            // Target selection: with batch sync on, the selected devices are used, and in host
            // display mode "2" the clicked device is added when it is not already selected; with
            // batch sync off only the clicked device is used. Example: selection {A, B} and a
            // click for C with sync on gives {A, B, C} in mode "2", but stays {A, B} in any other
            // mode, leaving C out.
            if (PublicVar.ThisWin.ViewModel.IsBathSync)
            {

                if (PublicVar.Setting.host_display_mode == "2")
                {
                    if (!PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Contains(deviceId))
                    {
                        // Concat and ToList build a separate list, so the added device does not
                        // enter the page's own selection.
                        InputDeviceIds = PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Concat(new List<string>() { deviceId }).ToList();
                    }
                }
            }
            else
            {
                InputDeviceIds = new List<string>() { deviceId };
            }

            // Each branch acts either on InputDeviceIds or on deviceId alone, depending on the
            // operation; several branches look deviceId up in a PublicVar dictionary and skip
            // their work when it is absent.
            switch (_hostBasisOperate)
            {
                case HostBasisOperateType.VolumeAdd:
                    // Key-style operations map one-to-one onto BasisOperateType and reach every
                    // target through a single batch call.
                    UIMasterControl.Instance.bathBasisOperate(InputDeviceIds, BasisOperateType.VolumeAdd);
                    break;
                case HostBasisOperateType.VolumeReduce:
                    UIMasterControl.Instance.bathBasisOperate(InputDeviceIds, BasisOperateType.VolumeReduce);
                    break;
                case HostBasisOperateType.Back:
                    UIMasterControl.Instance.bathBasisOperate(InputDeviceIds, BasisOperateType.Back);
                    break;
                case HostBasisOperateType.Home:
                    UIMasterControl.Instance.bathBasisOperate(InputDeviceIds, BasisOperateType.Home);
                    break;
                case HostBasisOperateType.Keyboard:
                    // The keyboard branch needs the IME setting equal to "1", otherwise it only
                    // shows a prompt and returns. It opens the input form for the clicked device
                    // alone, not for the batch targets, and shows the form's message only when the
                    // response code is Success.
                    if (PublicVar.Setting.isUseIme != "1")
                    {
                        PublicVar.ShowMeg(LanService.Get("batchInputDialog.inputMethod.prompt"));
                        return;
                    }
                    UIResponse r = await UIWindow.Instance.openInputForm(deviceId, 530, 480, PublicVar.Title + " Keyboard ", true);
                    if (r.Code == UIResponseCode.Success)
                    {
                        PublicVar.ShowMeg(r.Message);
                    }


                    break;

                case HostBasisOperateType.RecentTasks:
                    UIMasterControl.Instance.bathBasisOperate(InputDeviceIds, BasisOperateType.RecentTasks);
                    break;

                case HostBasisOperateType.UpSlide:
                    // Swipe endpoints as pairs of values between 0 and 1; the first value of a
                    // pair moves in left and right swipes and the second in up and down swipes, so
                    // this default is an upward swipe from the centre toward 0.2 on the second
                    // axis.
                    float start_p_1 = 0.5f;
                    float start_p_2 = 0.5f;
                    float end_p_1 = 0.5f;
                    float end_p_2 = 0.2f;

                    int roate = UIWindow.CurrentHostRotate;

                    int thiRotate = 0;
                    // The clicked device's orientation decides the remap. For a horizontal device
                    // the host rotation r becomes 0→1, 1→4, 2→3, 3→2; the ternary yields 1 only
                    // for r = 0, where 4 - r exceeds 3. Otherwise r is used as is. A result of 0
                    // or 4 matches no case below, so the swipe keeps its default coordinates.
                    if (UIMasterControl.Instance.getDeviceIsHor(deviceId))
                    {
                        thiRotate = (4 - roate) > 3 ? 1 : (5 - roate);
                    }
                    else
                    {
                        thiRotate = roate;
                    }

                    // Each case transforms both points: case 1 maps (a, b) to (b, 1 - a), case 2
                    // mirrors both values, and case 3 maps (a, b) to (1 - b, a). For this end
                    // point (0.5, 0.2), case 1 gives (0.2, 0.5), case 2 gives (0.5, 0.8) and case
                    // 3 gives (0.8, 0.5), while the centre start stays (0.5, 0.5).
                    switch (thiRotate)
                    {
                        case 1:
                            // The old first value goes into a temporary because it is overwritten
                            // before the second value is computed from it.
                            float temp_rotate_change_ups_start_p_1 = 1 - start_p_1;
                            start_p_1 = start_p_2;
                            start_p_2 = temp_rotate_change_ups_start_p_1;

                            float temp_rotate_change_ups_end_p_1 = 1 - end_p_1;
                            end_p_1 = end_p_2;
                            end_p_2 = temp_rotate_change_ups_end_p_1;
                            break;

                        case 2:
                            start_p_1 = 1 - start_p_1;
                            end_p_1 = 1 - end_p_1;
                            start_p_2 = 1 - start_p_2;
                            end_p_2 = 1 - end_p_2;
                            break;

                        case 3:
                            float temp_rotate_change_ups_start_1 = start_p_1;
                            start_p_1 = 1 - start_p_2;
                            start_p_2 = temp_rotate_change_ups_start_1;

                            float temp_rotate_change_ups_end_p_2 = end_p_1;
                            end_p_1 = 1 - end_p_2;
                            end_p_2 = temp_rotate_change_ups_end_p_2;
                            break;
                    }

                    // The same remapped points go to every target, while the orientation was
                    // checked for the clicked device only.
                    UIMasterControl.Instance.bathPointerEvent2(InputDeviceIds, PointerEventType.SlideUp, start_p_1, start_p_2, end_p_1, end_p_2);
                    break;
                case HostBasisOperateType.DownSlide:
                    // Same scheme as the up swipe with the end at 0.8. Case 1 turns the end (0.5,
                    // 0.8) into (0.8, 0.5), and case 3 turns it into (0.2, 0.5).
                    float start_p_down_1 = 0.5f;
                    float start_p_down_2 = 0.5f;
                    float end_p_down_1 = 0.5f;
                    float end_p_down_2 = 0.8f;

                    int roate_down = UIWindow.CurrentHostRotate;
                    int thiRotate_down=0;

                    if (UIMasterControl.Instance.getDeviceIsHor(deviceId))
                    {
                        thiRotate_down = (4 - roate_down) > 3 ? 1 : (5 - roate_down);
                    }
                    else
                    {
                        thiRotate_down = roate_down;
                    }
                    
                    switch (thiRotate_down)
                    {
                        case 1:
                            float temp_rotate_change_down_start_p_1 = 1 - start_p_down_1;
                            start_p_down_1 = start_p_down_2;
                            start_p_down_2 = temp_rotate_change_down_start_p_1;

                            float temp_rotate_change_down_end_p_1 = 1 - end_p_down_1;
                            end_p_down_1 = end_p_down_2;
                            end_p_down_2 = temp_rotate_change_down_end_p_1;
                            break;

                        case 2:
                            start_p_down_1 = 1 - start_p_down_1;
                            end_p_down_1 = 1 - end_p_down_1;
                            start_p_down_2 = 1 - start_p_down_2;
                            end_p_down_2 = 1 - end_p_down_2;
                            break;

                        case 3:
                            float temp_rotate_change_down_start_1 = start_p_down_1;
                            start_p_down_1 = 1 - start_p_down_2;
                            start_p_down_2 = temp_rotate_change_down_start_1;

                            float temp_rotate_change_down_end_p_2 = end_p_down_1;
                            end_p_down_1 = 1 - end_p_down_2;
                            end_p_down_2 = temp_rotate_change_down_end_p_2;
                            break;
                    }



                    UIMasterControl.Instance.bathPointerEvent2(InputDeviceIds, PointerEventType.SlideDown, start_p_down_1, start_p_down_2, end_p_down_1, end_p_down_2);
                    break;
                case HostBasisOperateType.LeftSlide:
                    // Horizontal swipe toward 0.2 on the first axis. The end (0.2, 0.5) becomes
                    // (0.5, 0.8) in case 1, (0.8, 0.5) in case 2 and (0.5, 0.2) in case 3.
                    float start_p_left_1 = 0.5f;
                    float start_p_left_2 = 0.5f;
                    float end_p_left_1 = 0.2f;
                    float end_p_left_2 = 0.5f;

                    int roate_left = UIWindow.CurrentHostRotate;
                    int thiRotate_left=0;

                    if (UIMasterControl.Instance.getDeviceIsHor(deviceId))
                    {
                        thiRotate_left = (4 - roate_left) > 3 ? 1 : (5 - roate_left);
                    }
                    else
                    {
                        thiRotate_left = roate_left;
                    }

                    switch (thiRotate_left)
                    {
                        case 1:
                            float temp_rotate_change_left_start_p_1 = 1 - start_p_left_1;
                            start_p_left_1 = start_p_left_2;
                            start_p_left_2 = temp_rotate_change_left_start_p_1;

                            float temp_rotate_change_left_end_p_1 = 1 - end_p_left_1;
                            end_p_left_1 = end_p_left_2;
                            end_p_left_2 = temp_rotate_change_left_end_p_1;
                            break;

                        case 2:
                            start_p_left_1 = 1 - start_p_left_1;
                            end_p_left_1 = 1 - end_p_left_1;
                            start_p_left_2 = 1 - start_p_left_2;
                            end_p_left_2 = 1 - end_p_left_2;
                            break;

                        case 3:
                            float temp_rotate_change_left_start_1 = start_p_left_1;
                            start_p_left_1 = 1 - start_p_left_2;
                            start_p_left_2 = temp_rotate_change_left_start_1;

                            float temp_rotate_change_left_end_p_2 = end_p_left_1;
                            end_p_left_1 = 1 - end_p_left_2;
                            end_p_left_2 = temp_rotate_change_left_end_p_2;
                            break;
                    }
                    
                    UIMasterControl.Instance.bathPointerEvent2(InputDeviceIds, PointerEventType.SlideLeft, start_p_left_1, start_p_left_2, end_p_left_1, end_p_left_2);
                    break;
                case HostBasisOperateType.RightSlide:
                    // Right swipe ending at 0.8 on the first axis. Case 1 gives the end (0.5, 0.2)
                    // and case 3 gives (0.5, 0.8).
                    float start_p_right_1 = 0.5f;
                    float start_p_right_2 = 0.5f;
                    float end_p_right_1 = 0.8f;
                    float end_p_right_2 = 0.5f;

                    int roate_right = UIWindow.CurrentHostRotate;
                    int thiRotate_right=0;
                    
                    if (UIMasterControl.Instance.getDeviceIsHor(deviceId))
                    {
                        thiRotate_right = (4 - roate_right) > 3 ? 1 : (5 - roate_right);
                    }
                    else
                    {
                        thiRotate_right = roate_right;
                    }

                    switch (thiRotate_right)
                    {
                        case 1:
                            float temp_rotate_change_right_start_p_1 = 1 - start_p_right_1;
                            start_p_right_1 = start_p_right_2;
                            start_p_right_2 = temp_rotate_change_right_start_p_1;

                            float temp_rotate_change_right_end_p_1 = 1 - end_p_right_1;
                            end_p_right_1 = end_p_right_2;
                            end_p_right_2 = temp_rotate_change_right_end_p_1;
                            break;

                        case 2:
                            start_p_right_1 = 1 - start_p_right_1;
                            end_p_right_1 = 1 - end_p_right_1;
                            start_p_right_2 = 1 - start_p_right_2;
                            end_p_right_2 = 1 - end_p_right_2;
                            break;

                        case 3:
                            float temp_rotate_change_right_start_1 = start_p_right_1;
                            start_p_right_1 = 1 - start_p_right_2;
                            start_p_right_2 = temp_rotate_change_right_start_1;

                            float temp_rotate_change_right_end_p_2 = end_p_right_1;
                            end_p_right_1 = 1 - end_p_right_2;
                            end_p_right_2 = temp_rotate_change_right_end_p_2;
                            break;
                    }    
                    
                    UIMasterControl.Instance.bathPointerEvent2(InputDeviceIds, PointerEventType.SlideRight, start_p_right_1, start_p_right_2, end_p_right_1, end_p_right_2);
                    break;
                case HostBasisOperateType.Wallpaper:
                    // Wallpaper is sent one device at a time in DeviceList order, with each
                    // device's MarkNo as text; targets not present in DeviceList get nothing.
                    foreach (DeviceItem item in PublicVar.DevicePage.ViewModel.DeviceList)
                    {
                        if (InputDeviceIds.Contains(item.DeviceId))
                        {
                            UIMasterControl.Instance.wallpaperSend(item.DeviceId, item.MarkNo.ToString());
                        }
                    }
                    break;
                case HostBasisOperateType.GetClipboard:
                    // The targets' clipboard contents come back in res.Data, which is passed to
                    // Notepad as its command-line argument. Failing to start Notepad is ignored
                    // after the success title has been shown, and a null response counts as
                    // failure.
                    UIResponse res = await UIMasterControl.Instance.getClipboard(InputDeviceIds.ToLMyist());
                    if (res != null && res.Code == UIResponseCode.Success)
                    {
                        PublicVar.ShouTitle(LanService.Get("mainDevice.taskbar.acquire.success"));
                        //打开记事本展示标识
                        try
                        {
                            Process.Start("notepad.exe", res.Data);
                        }
                        catch (Exception) { }
                    }
                    else
                    {
                        PublicVar.ShowMeg(LanService.Get("mainDevice.taskbar.acquire.fail"));
                    }
                    break;
                case HostBasisOperateType.SetClipboard:
                    // Host clipboard text is read inside a try because clipboard access can throw.
                    // An empty or unreadable clipboard sends nothing and shows no message.
                    string str = "";
                    try
                    {
                        if (Clipboard.ContainsText())
                        {
                            str = Clipboard.GetText();
                        }
                    }
                    catch (Exception)
                    {

                    }
                    if (!string.IsNullOrEmpty(str))
                    {
                        UIMasterControl.SendText(str, InputDeviceIds.ToLMyist());
                        PublicVar.ShouTitle(LanService.Get("mainDevice.taskbar.acquire.settipSuccess"));
                    }
                    break;
                case HostBasisOperateType.ScreenDims:
                    // The toggle direction comes from the clicked device only. If it is in
                    // StopScreenDic, the screens of all targets are turned back on, otherwise all
                    // are stopped, and each matching DeviceItem's CurrentIsStopScreen is set to
                    // match.
                    if (UIMasterControl.StopScreenDic.ContainsKey(deviceId))
                    {
                        Icon = "WeatherMoon24";
                        Lable = LanService.Get("settingDialog.screenOff");
                        UIMasterControl.Instance.bathBasisOperate(InputDeviceIds, BasisOperateType.OpenScreen);
                        foreach (DeviceItem item in PublicVar.DevicePage.ViewModel.DeviceList)
                        {
                            if (InputDeviceIds.Contains(item.DeviceId))
                            {
                                item.CurrentIsStopScreen = false;
                            }
                        }
                    }
                    else
                    {
                        Icon = "BrightnessHigh24";
                        Lable = LanService.Get("settingDialog.screenOn");
                        UIMasterControl.Instance.bathBasisOperate(InputDeviceIds, BasisOperateType.StopScreen);
                        foreach (DeviceItem item in PublicVar.DevicePage.ViewModel.DeviceList)
                        {
                            if (InputDeviceIds.Contains(item.DeviceId))
                            {
                                item.CurrentIsStopScreen = true;
                            }
                        }
                    }
                    break;
                case HostBasisOperateType.Restart:
                    try
                    {
                        // Confirmation runs on the clicked device's page, and without that page in
                        // HostDevicePageDic nothing happens. The {count} placeholder becomes the
                        // number of targets, e.g. 3 for three selected devices.
                        if (PublicVar.HostDevicePageDic.TryGetValue(deviceId, out HostDevicePage currentHostDevicePage))
                        {
                            string message = LanService.Get("shutDown.confirm");
                            if (!string.IsNullOrEmpty(message))
                            {
                                message = message.Replace("{count}", $"{InputDeviceIds.Count}");
                            }
                            // A fresh token source is stored on the page so the pending dialog can
                            // be cancelled. Cancellation makes WaitAsync throw, and the catch
                            // below then ends the branch before SetPass(false) and Hide run.
                            currentHostDevicePage._cancellationTokenSource = new CancellationTokenSource();
                            HostDeviceWindow win = null;
                            if (PublicVar.HostDeviceWindowDic.TryGetValue(deviceId, out win))
                            {
                                win.SetPass(true);
                            }
                            // SetPass(true) is applied to the device window, if any, and to the
                            // page while the dialog is open; both are reset to false once it
                            // returns.
                            currentHostDevicePage.SetPass(true);
                            var returnValue = await currentHostDevicePage._dialogControl.ShowAndWaitAsync(LanService.Get("global.reboot"), message).WaitAsync(currentHostDevicePage._cancellationTokenSource.Token);
                            win?.SetPass(false);
                            currentHostDevicePage.SetPass(false);
                            currentHostDevicePage._dialogControl.Hide();
                            // Only the left dialog button confirms; the command then goes to all
                            // targets, not just the clicked device.
                            if (returnValue == IDialogControl.ButtonPressed.Left)
                            {
                                await UIMasterControl.Instance.executeCommand(InputDeviceIds.ToLMyist(), "reboot");
                            }
                        }
                    }
                    catch (Exception) { }
                    break;
                case HostBasisOperateType.ShutDown:
                    try
                    {
                        // Same confirmation flow as Restart, with the same "shutDown.confirm"
                        // text, but confirming sends "reboot -p" instead.
                        if (PublicVar.HostDevicePageDic.TryGetValue(deviceId, out HostDevicePage currentHostDevicePage1))
                        {
                            currentHostDevicePage1._cancellationTokenSource = new CancellationTokenSource();
                            string message = LanService.Get("shutDown.confirm");
                            if (!string.IsNullOrEmpty(message))
                            {
                                message = message.Replace("{count}", $"{InputDeviceIds.Count}");
                            }
                            HostDeviceWindow win = null;
                            if (PublicVar.HostDeviceWindowDic.TryGetValue(deviceId, out win))
                            {
                                win.SetPass(true);
                            }
                            currentHostDevicePage1.SetPass(true);
                            var returnValue = await currentHostDevicePage1._dialogControl.ShowAndWaitAsync(LanService.Get("global.shutDown"), message).WaitAsync(currentHostDevicePage1._cancellationTokenSource.Token);
                            win?.SetPass(false);
                            currentHostDevicePage1.SetPass(false);
                            currentHostDevicePage1._dialogControl.Hide();
                            if (returnValue == IDialogControl.ButtonPressed.Left)
                            {
                                await UIMasterControl.Instance.executeCommand(InputDeviceIds.ToLMyist(), "reboot -p");
                            }
                        }
                    }
                    catch (Exception) { }
                    break;
                case HostBasisOperateType.Rotate:
                    // Changes the host rotation through UIWindow, then has every open host page
                    // reapply its rotation, whatever the targets are.
                    UIWindow.Instance.setHostRotate();
                    foreach (HostDevicePage currentHostDevicePage2 in PublicVar.HostDevicePageDic.Values)
                    {
                        currentHostDevicePage2.SetRotate();
                    }
                    break;

                case HostBasisOperateType.Upload:
                    // Requires a non-empty selection even when batch sync is off. The file window
                    // is single-instance: if none is visible, a new one opens only when files were
                    // picked; a visible one is restored from minimized and focused without a new
                    // pick.
                    if (PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Count == 0)
                    {
                        PublicVar.ShowMeg(LanService.Get("upload.transfer.warning.noDevice"));
                        return;
                    }
                    if (PublicVar.FileWindow == null || PublicVar.FileWindow.IsVisible == false)
                    {
                        List<ValdeTec.Model.FileInfo> files = UIWindow.Instance.selectFileSend("", LanService.Get("upload.transfer"));

                        if (files.Count > 0)
                        {

                            // Owned by the main window, so in WPF it stays above that window and
                            // minimizes with it.
                            FileWindow adbWindow = new FileWindow(new FileWindowViewModel(files));
                            adbWindow.Owner = PublicVar.ThisWin;
                            adbWindow.Show();
                        }
                    }
                    else
                    {
                        if (PublicVar.FileWindow.WindowState == WindowState.Minimized)
                        {
                            PublicVar.FileWindow.WindowState = WindowState.Normal;
                        }
                        PublicVar.FileWindow.Activate();
                    }
                    break;
                case HostBasisOperateType.ADB:
                    // A new ADB window opens only for a device found in devicePhoneDic and
                    // receives its markNo. An already open window is brought forward and switched
                    // to this device when the device is known.
                    if (PublicVar.ADBWindow == null || PublicVar.ADBWindow.IsVisible == false)
                    {
                        if (UIMasterControl.devicePhoneDic.TryGetValue(deviceId, out PhoneControl ChangeDeviceId))
                        {
                            ADBWindow adbWindow = new ADBWindow(deviceId, ChangeDeviceId.markNo);
                            adbWindow.Owner = PublicVar.ThisWin;
                            adbWindow.Show();
                        }
                    }
                    else
                    {
                        if (PublicVar.ADBWindow.WindowState == WindowState.Minimized)
                        {
                            PublicVar.ADBWindow.WindowState = WindowState.Normal;
                        }
                        PublicVar.ADBWindow.Activate();
                        if (UIMasterControl.devicePhoneDic.TryGetValue(deviceId, out PhoneControl ChangeDeviceId1))
                        {
                            PublicVar.ADBWindow.ChangeDevcie(deviceId, ChangeDeviceId1.markNo);
                        }
                    }
                    break;
                case HostBasisOperateType.AppManage:
                    if (PublicVar.AppManageWindow == null || PublicVar.AppManageWindow.IsVisible == false)
                    {
                        // The PhoneControl is looked up only to check that the device is known;
                        // the window itself receives just the id.
                        if (UIMasterControl.devicePhoneDic.TryGetValue(deviceId, out PhoneControl ChangeDeviceId))
                        {
                            AppManageWindow appManageWindow = new AppManageWindow(deviceId);
                            appManageWindow.Owner = PublicVar.ThisWin;
                            appManageWindow.Show();
                        }
                    }
                    else
                    {
                        if (PublicVar.AppManageWindow.WindowState == WindowState.Minimized)
                        {
                            PublicVar.AppManageWindow.WindowState = WindowState.Normal;
                        }
                        PublicVar.AppManageWindow.Activate();
                        if (UIMasterControl.devicePhoneDic.TryGetValue(deviceId, out PhoneControl ChangeDeviceId1))
                        {
                            PublicVar.AppManageWindow.ChangeDevcie(deviceId);
                        }
                    }
                    break;
                case HostBasisOperateType.ChangeInput:
                    // No device lookup here: the input switch window opens, or switches, for any
                    // id.
                    if (PublicVar.SwitchInputWindow == null || PublicVar.SwitchInputWindow.IsVisible == false)
                    {
                        SwitchInputWindow switchInputWindows = new SwitchInputWindow(deviceId);
                        switchInputWindows.Owner = PublicVar.ThisWin;
                        switchInputWindows.Show();
                    }
                    else
                    {
                        if (PublicVar.SwitchInputWindow.WindowState == WindowState.Minimized)
                        {
                            PublicVar.SwitchInputWindow.WindowState = WindowState.Normal;
                        }
                        PublicVar.SwitchInputWindow.Activate();
                        PublicVar.SwitchInputWindow.ChangeDevcie(deviceId);
                    }
                    break;
                case HostBasisOperateType.Maximized:
                    // Only applies to a device shown in its own HostDeviceWindow. The page
                    // receives a new collection copied from hostButtonItemsMin, so changes to the
                    // page's list leave the shared list alone, though the items are shared.
                    if (PublicVar.HostDeviceWindowDic.TryGetValue(deviceId, out HostDeviceWindow win_Maximized))
                    {

                        win_Maximized.hostDevicePage.ViewModel.CurrentIsFull = true;
                        win_Maximized.hostDevicePage.ViewModel.HostButtonList = new System.Collections.ObjectModel.ObservableCollection<HostButtonItem>(PublicVar.DevicePage.hostButtonItemsMin);
                        win_Maximized.hostDevicePage.SetFull();
                        Console.WriteLine("窗口最大化");
                    }

                    break;
                case HostBasisOperateType.Normal:
                    // Reverse of Maximized: the page gets a copy of hostButtonItemsMax, and
                    // SetHostWH runs before SetFull.
                    if (PublicVar.HostDeviceWindowDic.TryGetValue(deviceId, out HostDeviceWindow win_Normal))
                    {
                        win_Normal.hostDevicePage.ViewModel.CurrentIsFull = false;
                        win_Normal.hostDevicePage.ViewModel.HostButtonList = new System.Collections.ObjectModel.ObservableCollection<HostButtonItem>(PublicVar.DevicePage.hostButtonItemsMax);
                        win_Normal.hostDevicePage.SetHostWH();
                        win_Normal.hostDevicePage.SetFull();
                    }
                    break;
                case HostBasisOperateType.Speechcraft:

                    if (PublicVar.SpeechcraftWindow == null || PublicVar.SpeechcraftWindow.IsVisible == false)
                    {
                        SpeechcraftViewModel model = new SpeechcraftViewModel();
                        // Entries are loaded through UISpeechcraft before the window is built, so
                        // the click waits for that load.
                        model.SpeechcraftInfoList = new System.Collections.ObjectModel.ObservableCollection<Sqllite.Entities.Speechcraft>(await UISpeechcraft.Instance.getSpeechcraft());
                        var speechWin = new SpeechcraftWindow(model);
            
                        speechWin.Owner = PublicVar.ThisWin;
                        speechWin.Show();
                    }
                    else
                    {
                        if (PublicVar.SpeechcraftWindow.WindowState == WindowState.Minimized)
                        {
                            PublicVar.SpeechcraftWindow.WindowState = WindowState.Normal;
                        }
                        PublicVar.SpeechcraftWindow.Activate();
                    }




                    break;


                case HostBasisOperateType.UploadApk:
                    if (PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Count == 0)
                    {
                        PublicVar.ShowMeg(LanService.Get("upload.install.warning.noDevice"));
                        return;
                    }
                    if (PublicVar.FileWindow == null || PublicVar.FileWindow.IsVisible == false)
                    {
                        // Same single-window pattern as Upload, but the picker is filtered to the
                        // extensions in the filter string, and the view model gets true as its
                        // second argument.
                        List<ValdeTec.Model.FileInfo> files = UIWindow.Instance.selectFileSend("(*.apk;*.aab;*.xapk;*.apk.1)|*.apk;*.aab;*.xapk;*.apk.1", LanService.Get("upload.install"));
                        if (files.Count > 0)
                        {
                            FileWindow adbWindow = new FileWindow(new FileWindowViewModel(files, true));
                            adbWindow.Owner = PublicVar.ThisWin;
                            adbWindow.Show();
                        }
                    }
                    else
                    {
                        if (PublicVar.FileWindow.WindowState == WindowState.Minimized)
                        {
                            PublicVar.FileWindow.WindowState = WindowState.Normal;
                        }
                        PublicVar.FileWindow.Activate();
                    }
                    break;
                case HostBasisOperateType.ModifyNumber:
                    // Needs a non-empty selection; the numbering window is created without
                    // arguments.
                    if (PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Count == 0)
                    {
                        PublicVar.ShowMeg(LanService.Get("global.warning.noActiveDevices"));
                        return;
                    }
                    if (PublicVar.ModifyNoWindow == null || PublicVar.ModifyNoWindow.IsVisible == false)
                    {
                        ModifyNoWindow modifyNoWindow = new ModifyNoWindow();
                        modifyNoWindow.Owner = PublicVar.ThisWin;
                        modifyNoWindow.Show();
                    }
                    else
                    {
                        if (PublicVar.ModifyNoWindow.WindowState == WindowState.Minimized)
                        {
                            PublicVar.ModifyNoWindow.WindowState = WindowState.Normal;
                        }
                        PublicVar.ModifyNoWindow.Activate();
                    }
                    break;
                case HostBasisOperateType.Screenshot:
                    if (PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Count == 0)
                    {
                        PublicVar.ShowMeg(LanService.Get("global.warning.noActiveDevices"));
                        return;
                    }
                    // The clicked device's page gets SetScreenshot(false) when it exists, and the
                    // batch screenshot call runs either way.
                    if (PublicVar.HostDevicePageDic.TryGetValue(deviceId, out HostDevicePage hostDevicePage))
                    {
                        hostDevicePage.SetScreenshot(false);
                    }

                    PublicVar.ThisWin.BathScreenshot(deviceId, true, true);
                    break;
                case HostBasisOperateType.LockScreen:
                    // Sends a fixed shell key-event command to all targets with no confirmation
                    // step.
                    await UIMasterControl.Instance.executeCommand(InputDeviceIds.ToLMyist(), "adb shell input keyevent 26");
                    break;
                case HostBasisOperateType.MapKeyboard:
                    if (PublicVar.MapKeyboardWindow == null || PublicVar.MapKeyboardWindow.IsVisible == false)
                    {
                        // When the device has its own HostDeviceWindow, that window owns the
                        // key-mapping window; otherwise the main window does.
                        MapKeyboardWindow mapKeyboardWindow = new MapKeyboardWindow(new MapKeyboardWindowViewModel() { DeviceId = deviceId });
                        if (PublicVar.HostDeviceWindowDic.TryGetValue(deviceId, out HostDeviceWindow hostDeviceWindow))
                        {
                            mapKeyboardWindow.Owner = hostDeviceWindow;
                        }
                        else
                        {
                            mapKeyboardWindow.Owner = PublicVar.ThisWin;
                        }
                        mapKeyboardWindow.Show();
                    }
                    else
                    {
                        if (PublicVar.MapKeyboardWindow.WindowState == WindowState.Minimized)
                        {
                            PublicVar.MapKeyboardWindow.WindowState = WindowState.Normal;
                        }
                        PublicVar.MapKeyboardWindow.Activate();
                    }
                    break;
                case HostBasisOperateType.UoHostDevice:
                    // SwitchHost(false) here and SwitchHost(true) for NextHostDevice; neither uses
                    // the targets.
                    PublicVar.DevicePage.SwitchHost(false);
                    break;
                case HostBasisOperateType.NextHostDevice:
                    PublicVar.DevicePage.SwitchHost(true);
                    break;
                case HostBasisOperateType.Custom:
                    if (PublicVar.HostCustomWindow == null || PublicVar.HostCustomWindow.IsVisible == false)
                    {
                        var windows=new HostCustomWindow();
                        windows.Owner=PublicVar.ThisWin;
                        windows.Show();
                    }
                    else
                    {
                        if (PublicVar.HostCustomWindow.WindowState == WindowState.Minimized)
                        {
                            PublicVar.HostCustomWindow.WindowState = WindowState.Normal;
                        }
                        PublicVar.HostCustomWindow.Activate();
                    }
                    break;
                // Any other operation type does nothing.
                default:
                    break;
            }
        }
    }
}
