/*
 * Holds the bindable state of one device in the device list and the context-menu commands that act
 * on it. Property setters raise change notifications, and several of them rebuild the label
 * ShowNameBar through SetShowNameBar. The IsVisible and IsSelected setters read the main window's
 * show-selected and show-unselected modes, so PublicVar.ThisWin and PublicVar.DevicePage must
 * exist before either is assigned. Most commands first pass the same limit gate. They then resolve
 * their targets through GetInputDeviceId and call UIMasterControl or UILogin. Last, they update
 * every matching item in PublicVar.DevicePage.ViewModel.DeviceList. Two static fields,
 * LastSelectDeviceid and CurrentIsShowDeviceId, are shared by all instances.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using ValdeTec.Api.Common;
using ValdeTec.Helpers;
using ValdeTec.Model;
using ValdeTec.UIHandle;
using ValdeTec.ViewModels;
using ValdeTec.Views.Pages;
using ValdeTec.Views.Windows;
using Clipboard = System.Windows.Clipboard;
using FileInfo = ValdeTec.Model.FileInfo;
using Size = System.Windows.Size;
using ValdeTec.Network;

namespace ValdeTec.Models
{
    public class DeviceItem : ObservableObject, IComparable<DeviceItem>
    {
        /// <summary>
        /// Compares only MarkNo, so sorting orders devices by their number, and two devices with
        /// the same number compare as equal whatever their ids. A null other throws on
        /// other.MarkNo.
        /// </summary>
        public int CompareTo(DeviceItem other)
        {
            return this.MarkNo.CompareTo(other.MarkNo);
        }

        /// <summary>
        /// The commands are get-only properties, so they can only be created here. The async
        /// handlers go through AsyncRelayCommand, which receives the Task each handler returns.
        /// </summary>
        public DeviceItem()
        {
            OpenHostCommand = new RelayCommand(OnOpenHost);
            FileCommand = new RelayCommand(OnFile);
            APKFileCommand = new RelayCommand(OnAPKFile);
            ImportFileCommand = new RelayCommand(OnImportFile);
            ModifyNameCommand = new RelayCommand(OnModifyName);
            ModifyNoCommand = new RelayCommand(OnModifyNo);
            InstallValdeTecCommand = new AsyncRelayCommand(OnInstallValdeTec);
            WallpaperCommand = new RelayCommand(OnWallpaper);
            AutoChangeWifiCommand = new AsyncRelayCommand(OnAutoChangeWifi);
            AutoChangeADBCommand = new AsyncRelayCommand(OnAutoChangeADB);
            RemoveDisConnectCommand = new RelayCommand(OnRemoveDisConnect);
            RemoveGroupCommand = new AsyncRelayCommand(RemoveGroup);
            ScreenOffCommand = new RelayCommand(OnScreenOff);
            ScreenOnCommand = new RelayCommand(OnScreenOn);
            ShowDeviceIdCommand = new RelayCommand(OnShowDeviceId);
            ShowMarkNameCommand = new RelayCommand(OnShowMarkName);
            ShowIPCommand = new AsyncRelayCommand(OnShowIP);
            CancelShowIPCommand = new RelayCommand(OnCancelShowIP);
            ChangeInputCommand = new RelayCommand(OnChangeInput);
            ShareCommand = new RelayCommand(OnShare);
            StopShareCommand = new AsyncRelayCommand(OnStopShare);
            GetClipboardCommand = new AsyncRelayCommand(OnGetClipboard);
            SetClipboardCommand = new RelayCommand(OnsSetClipboard);
            ReConnectCommand = new RelayCommand(OnReConnect);
            SpeechcraftCommand = new AsyncRelayCommand(OnSpeechcraft);
            StopAllJSCommand = new RelayCommand(OnStopAllJS);
            InstallAutoJSCommand = new AsyncRelayCommand(OnInstallAutoJS);
        }

        /// <summary>
        /// 设备的唯一Id
        /// </summary>
        public string DeviceId { get; set; }
        /// <summary>
        /// 设备名称
        /// </summary>
        public string DeviceName { get; set; }
        /// <summary>
        /// 当前版本
        /// </summary>
        public string CurrentVersion { get; set; }
        /// <summary>
        /// 宽
        /// </summary>
        public int Width { get; set; }
        /// <summary>
        /// 高度
        /// </summary>
        public int Height { get; set; }

        private bool _isDisConnect;
        /// <summary>
        /// A disconnected device cannot be selected (see IsSelected). It is the precondition for
        /// OnRemoveDisConnect and, together with a Cloud ConnectType, makes IsCloud true.
        /// </summary>
        public bool IsDisConnect
        {
            get => this._isDisConnect;
            set => SetProperty(ref this._isDisConnect, value);
        }
        private bool _isHide;
        /// <summary>
        /// A hidden device is refused by the IsSelected setter in the same way as a disconnected
        /// one.
        /// </summary>
        public bool IsHide
        {
            get => this._isHide;
            set => SetProperty(ref this._isHide, value);
        }
        private bool _isShowDeviceId;
        /// <summary>
        /// The setter rebuilds ShowNameBar after storing the value, so the label switches between
        /// DeviceId and MarkName at once. The rebuild also runs when the value is unchanged.
        /// </summary>
        public bool IsShowDeviceId
        {
            get => this._isShowDeviceId;
            set
            {
                SetProperty(ref this._isShowDeviceId, value);
                SetShowNameBar();
            }
        }

        private bool _isShowIp;
        /// <summary>
        /// Setting this rebuilds the name label, not an IP label. OnShowIP therefore sets it first
        /// and only then writes the address text into ShowNameBar.
        /// </summary>
        public bool IsShowIp
        {
            get => this._isShowIp;
            set
            {
                SetProperty(ref this._isShowIp, value);
                SetShowNameBar();
            }
        }
        private string _markName;
        /// <summary>
        /// A rename calls SetShowNameBar, so a device showing its id still has its label rebuilt,
        /// though the id text stays the same.
        /// </summary>
        public string MarkName
        {
            get => this._markName;
            set
            {
                SetProperty(ref this._markName, value);
                SetShowNameBar();
            }
        }
        /// <summary>
        /// Builds "label(type)". The label is DeviceId when _isShowDeviceId is set, else the mark
        /// name. Example: MarkName "A1", ConnectType USB, isOtg false gives "A1(usb)". With
        /// ConnectType OTG the type text is "wifi". Any other ConnectType leaves it empty, as in
        /// "A1()". The method ignores _isShowIp, so calling it replaces an IP label.
        /// </summary>
        public void SetShowNameBar()
        {
            var type = "";
            switch (ConnectType)
            {
                case Model.ConnectType.USB:
                    type = "usb";
                    break;
                case Model.ConnectType.OTG:
                    type = "wifi";
                    break;
                case Model.ConnectType.Cloud:
                    type = "cloud";
                    break;
            }
            // This check comes after the switch, so a true isOtg gives "otg" whatever ConnectType
            // is.
            if (this.isOtg)
            {
                type = "otg";
            }

            // A null label concatenates as empty text. A device with no mark name on USB shows
            // just "(usb)".
            ShowNameBar = (this._isShowDeviceId ? DeviceId : this._markName) + "(" + type + ")";
        }
        private string _showNameBar;
        public string ShowNameBar
        {
            get => this._showNameBar;
            set => SetProperty(ref this._showNameBar, value);
        }
        private int _markNo;
        /// <summary>
        /// MarkNo drives CompareTo, the wallpaper text, host window titles and the number sent with
        /// a single rename.
        /// </summary>
        public int MarkNo
        {
            get => this._markNo;
            set => SetProperty(ref this._markNo, value);
        }
        private bool _isVisible;
        /// <summary>
        /// The setter first copies the requested value to IsNumberVisible, then filters what
        /// _isVisible receives. In show-selected mode it stays true only for a selected device, and
        /// in show-unselected mode only for an unselected one. Otherwise it takes the value
        /// unchanged. Example: in show-selected mode, setting true on an unselected device leaves
        /// IsVisible false but IsNumberVisible true.
        /// </summary>
        public bool IsVisible
        {
            get => this._isVisible;
            set
            {
                // Assigned before any filtering, so the number badge follows the requested value
                // even when the card itself is filtered out.
                this.IsNumberVisible = value;

                // Reads the main window view model on every assignment, so this throws if
                // PublicVar.ThisWin or its ViewModel is not yet set.
                if (PublicVar.ThisWin.ViewModel.IsUIShowSelected)
                {
                    if (value == true && this.isSelected == true)
                    {
                        SetProperty(ref this._isVisible, value);
                    }
                    else
                    {
                        SetProperty(ref this._isVisible, false);
                    }
                }
                else if (PublicVar.ThisWin.ViewModel.IsUIShowNoSelected)
                {
                    if (value == true && this.isSelected == false)
                    {
                        SetProperty(ref this._isVisible, value);
                    }
                    else
                    {
                        SetProperty(ref this._isVisible, false);
                    }
                }
                else
                {
                    SetProperty(ref this._isVisible, value);
                }
            }
        }
        private bool _isNumberVisible;
        public bool IsNumberVisible
        {
            get => this._isNumberVisible;
            set => SetProperty(ref this._isNumberVisible, value);
        }
        /// <summary>
        /// Read by SetShowNameBar and IsCloud. Setting it does not rebuild ShowNameBar, so assign
        /// it before MarkName or the show flags, or call SetShowNameBar afterwards.
        /// </summary>
        public Model.ConnectType ConnectType { get; set; }
        public List<int> Groupids { get; set; }
        /// <summary>
        /// 箱子的ip
        /// </summary>
        public string BoxIp { get; set; }
        /// <summary>
        /// 箱子的编号
        /// </summary>
        public int BoxNo { get; set; }

        /// <summary>
        /// 当前设备对应的deviceId
        /// </summary>
        public string Orideviceid { get; set; }
        public int WMWith { get; set; }
        public int WMHeight { get; set; }
        public bool CurrentIsOrientation { get; set; }
        private bool _isShare;
        public bool IsShare
        {
            get => this._isShare;
            set => SetProperty(ref this._isShare, value);
        }
        private bool _isBeShare;
        public bool IsBeShare
        {
            get => this._isBeShare;
            set => SetProperty(ref this._isBeShare, value);
        }

        public String shareType { get; set; }

        public long BackSessionId { get; set; }
        /// <summary>
        /// 是否是thirdAgent启动时添加
        /// </summary>
        public bool isOtg { get; set; }
        /// <summary>
        /// Computed on each read and true only for a Cloud device that is also disconnected. It
        /// raises no change notification of its own.
        /// </summary>
        public bool IsCloud
        {
            get => this.ConnectType == Model.ConnectType.Cloud && this.IsDisConnect;
        }
        private string _cloudBrandside;
        public string CloudBrandside
        {
            get => this._cloudBrandside;
            set => SetProperty(ref this._cloudBrandside, value);
        }
        private string _cloudErrcode;
        public string CloudErrcode
        {
            get => this._cloudErrcode;
            set => SetProperty(ref this._cloudErrcode, value);
        }
        private string _cloudAutourl;
        public string CloudAutourl
        {
            get => this._cloudAutourl;
            set => SetProperty(ref this._cloudAutourl, value);
        }
        private string _cloudContack;
        public string CloudContack
        {
            get => this._cloudContack;
            set => SetProperty(ref this._cloudContack, value);
        }

        private int _videoWidth;
        /// <summary>
        /// The setter also derives VideoWidthAdd as the width plus 4, so 360 gives 364.
        /// </summary>
        public int VideoWidth
        {
            get => this._videoWidth;
            set
            {
                SetProperty(ref this._videoWidth, value);
                VideoWidthAdd = value + 4;
            }
        }
        private int _videoWidthAdd;
        public int VideoWidthAdd
        {
            get => this._videoWidthAdd;
            set => SetProperty(ref this._videoWidthAdd, value);
        }

        private int _videoHeight;
        public int VideoHeight
        {
            get => this._videoHeight;
            set => SetProperty(ref this._videoHeight, value);
        }
        private ImageSource _icon;
        public ImageSource Icon
        {
            get => this._icon;
            set => SetProperty(ref this._icon, value);
        }
        /// <summary>
        /// Static and shared by every device item. It is written on each IsSelected assignment,
        /// even one the setter then refuses.
        /// </summary>
        public static string LastSelectDeviceid;
        private bool isSelected;
        /// <summary>
        /// The setter refuses some changes. Deselecting a host is ignored unless host_display_mode
        /// is "2", and selecting a disconnected or hidden device is ignored. A refused change
        /// returns early, but the finally block still runs to update the batch-sync marker and the
        /// visibility check.
        /// </summary>
        public bool IsSelected
        {
            get => isSelected;
            set
            {

                // Written before the guards, so it records this device even when the assignment
                // below is rejected.
                LastSelectDeviceid = this.DeviceId;

                try
                {
                    if (value == false)
                    {
                        // Example: with host_display_mode "1" and IsHost true, assigning false
                        // returns here and the device stays selected.
                        if (PublicVar.Setting.host_display_mode != "2" && this.IsHost)
                        {
                            return;
                        }
                    }
                    else
                    {
                        if (this.IsDisConnect || this.IsHide)
                        {
                            return;
                        }
                    }

                    // The backing field is written directly, and OnPropertyChanged picks up
                    // IsSelected as the property name from the caller. It notifies even when the
                    // value did not change.
                    isSelected = value;
                    OnPropertyChanged();
                }
                finally
                {
                    // The batch-sync marker shows only on a selected device while the main view
                    // model's IsBathSync is on. In every other case, including a refused change,
                    // it is cleared.
                    if (isSelected == true && PublicVar.ThisWin.ViewModel.IsBathSync)
                    {
                        IsShowBathSync = true;
                    }
                    else
                    {
                        IsShowBathSync = false;
                    }
                    // In show-selected mode, a mismatch between selection and visibility means the
                    // filtered view is stale: a selected card is hidden, or an unselected one is
                    // shown. The group is then rebuilt for the current group id through the
                    // debouncer, instead of IsVisible being set here.
                    if (PublicVar.ThisWin.ViewModel.IsUIShowSelected)
                    {
                        if (this.IsSelected)
                        {
                            if (this.IsVisible == false)
                            {
                                HighPerformanceDebouncer.Debounce(PublicVar.ThisWin, () =>
                                {
                                    DeviceViewModel.InitGroupStatic(PublicVar.DevicePage.ViewModel.currentSelectGroupId);
                                });
                            }

                        }
                        else
                        {
                            if (this.IsVisible == true)
                            {
                                HighPerformanceDebouncer.Debounce(PublicVar.ThisWin, () =>
                                {
                                    DeviceViewModel.InitGroupStatic(PublicVar.DevicePage.ViewModel.currentSelectGroupId);
                                });
                            }
                        }
                    }
                    else if (PublicVar.ThisWin.ViewModel.IsUIShowNoSelected)
                    {
                        if (!this.IsSelected)
                        {
                            if (this.IsVisible == false)
                            {
                                HighPerformanceDebouncer.Debounce(PublicVar.ThisWin, () =>
                                {
                                    DeviceViewModel.InitGroupStatic(PublicVar.DevicePage.ViewModel.currentSelectGroupId);
                                });
                            }

                        }
                        else
                        {
                            if (this.IsVisible == true)
                            {
                                HighPerformanceDebouncer.Debounce(PublicVar.ThisWin, () =>
                                {
                                    DeviceViewModel.InitGroupStatic(PublicVar.DevicePage.ViewModel.currentSelectGroupId);
                                });
                            }
                        }
                    }
                }
            }
        }
        private bool isHost;
        /// <summary>
        /// Read by the IsSelected guard and by renames, which also update the open host page and
        /// window of host devices. Every assignment notifies.
        /// </summary>
        public bool IsHost
        {
            get { return isHost; }
            set
            {
                isHost = value;
                OnPropertyChanged();
            }
        }
        private bool currentIsStopScreen;
        /// <summary>
        /// Set true by OnScreenOff and false by OnScreenOn. Those handlers write the backing field,
        /// so they raise no notification for this property.
        /// </summary>
        public bool CurrentIsStopScreen
        {
            get { return currentIsStopScreen; }
            set
            {
                currentIsStopScreen = value;
                OnPropertyChanged();
            }
        }

        private bool isAnimation;
        public bool IsAnimation
        {
            get { return isAnimation; }
            set
            {
                isAnimation = value;
                OnPropertyChanged();
            }
        }
        private bool isShowBathSync;
        /// <summary>
        /// Assigned only from the finally block of IsSelected.
        /// </summary>
        public bool IsShowBathSync
        {
            get { return isShowBathSync; }
            set
            {
                isShowBathSync = value;
                OnPropertyChanged();
            }
        }
        #region 指令
        public IRelayCommand OpenHostCommand { get; }
        /// <summary>
        /// This command has no limit gate and hands this device to the page's StartHost.
        /// </summary>
        private void OnOpenHost()
        {
            PublicVar.DevicePage.StartHost(this);
        }

        public IRelayCommand ShareCommand { get; }
        /// <summary>
        /// Opens the share window. A disabled share setting (UILogin.isDisShare) shows a message
        /// instead. The window held in PublicVar.DeviceShareWindow is restored and activated when
        /// it is visible, otherwise a new one owned by the main window is shown.
        /// </summary>
        private void OnShare()
        {
            // The limit gate shared by most commands: when MainWindow.isLimit is set and
            // CheckIsExisttCloud returns false, the buy window opens and the command does nothing
            // else.
            if (MainWindow.isLimit && !MApiHttpClient.CheckIsExisttCloud())
            {
                PublicVar.ThisWin.ShowBuyWindow();
                return;
            }
            if (UILogin.isDisShare)
            {
                PublicVar.ShowMeg(MultiLanguageForXAML.LanService.Get("system.share.dis"));
                return;
            }
            if (PublicVar.DeviceShareWindow == null || !PublicVar.DeviceShareWindow.IsVisible)
            {
                Window newWindow = new DeviceShareWindow(new DeviceShareWindowViewModel())
                {
                    Owner = PublicVar.ThisWin
                };
                newWindow.Show();
            }
            else
            {
                if (PublicVar.DeviceShareWindow.WindowState == WindowState.Minimized)
                {
                    PublicVar.DeviceShareWindow.WindowState = WindowState.Normal;
                }
                PublicVar.DeviceShareWindow.Activate();
            }
        }

        public IAsyncRelayCommand StopShareCommand { get; }
        /// <summary>
        /// Splits the targets into devices this client shares out (IsShare) and devices shared to
        /// it (IsBeShare). A device can be in both lists. Each non-empty list goes to
        /// removeShareDevices, with true for outgoing shares and false for incoming ones.
        /// </summary>
        private async Task OnStopShare()
        {
            if (MainWindow.isLimit && !MApiHttpClient.CheckIsExisttCloud())
            {
                PublicVar.ThisWin.ShowBuyWindow();
                return;
            }
            var inPuttDeviceIds = GetInputDeviceId();
            var stopShareList = new List<string>();
            var beshareIds = new List<string>();
            foreach (var device in PublicVar.DevicePage.ViewModel.DeviceList)
            {
                if (inPuttDeviceIds.Contains(device.DeviceId))
                {
                    if (device.IsShare)
                    {
                        stopShareList.Add(device.DeviceId);
                        // The flag is cleared locally before the removal call is awaited.
                        device.IsShare = false;
                    }
                    if (device.IsBeShare)
                    {
                        beshareIds.Add(device.DeviceId);
                    }
                }
            }

            if (stopShareList.Count > 0)
            {
                await UIShare.Instance.removeShareDevices(stopShareList, true);
            }
            if (beshareIds.Count > 0)
            {
                await UIShare.Instance.removeShareDevices(beshareIds, false);
            }
            // Shown after both calls in every case, including when neither list had any entries.
            PublicVar.ShouTitle(MultiLanguageForXAML.LanService.Get("system.share.stopdeviceShareSuccess"));
        }

        public IRelayCommand FileCommand { get; }
        /// <summary>
        /// The guard checks the page's selection count, not GetInputDeviceId, so with nothing
        /// selected the warning shows even for the clicked device. The file window opens only when
        /// the picker returns at least one file. A visible PublicVar.FileWindow is restored and
        /// activated instead.
        /// </summary>
        private void OnFile()
        {
            if (MainWindow.isLimit && !MApiHttpClient.CheckIsExisttCloud())
            {
                PublicVar.ThisWin.ShowBuyWindow();
                return;
            }
            if (PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Count == 0)
            {
                PublicVar.ShowMeg(MultiLanguageForXAML.LanService.Get("upload.transfer.warning.noDevice"));
                return;
            }
            if (PublicVar.FileWindow == null || !PublicVar.FileWindow.IsVisible)
            {

                var list = UIWindow.Instance.selectFileSend("", MultiLanguageForXAML.LanService.Get("upload.transfer"), false, 10);
                if (list.Count > 0)
                {
                    var window = new FileWindow(new FileWindowViewModel(list))
                    {
                        Owner = PublicVar.ThisWin
                    };
                    window.Show();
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
        }

        public IRelayCommand APKFileCommand { get; }
        /// <summary>
        /// Same flow as OnFile, with the picker limited to .apk, .aab, .xapk and .apk.1 files and
        /// the view model built with true. Both commands check the same PublicVar.FileWindow, so
        /// while either window is visible this one only activates it.
        /// </summary>
        private void OnAPKFile()
        {
            if (MainWindow.isLimit && !MApiHttpClient.CheckIsExisttCloud())
            {
                PublicVar.ThisWin.ShowBuyWindow();
                return;
            }
            if (PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Count == 0)
            {
                PublicVar.ShowMeg(MultiLanguageForXAML.LanService.Get("upload.install.warning.noDevice"));
                return;
            }
            if (PublicVar.FileWindow == null||!PublicVar.FileWindow.IsVisible)
            {
                var list = UIWindow.Instance.selectFileSend("(*.apk;*.aab;*.xapk;*.apk.1)|*.apk;*.aab;*.xapk;*.apk.1", MultiLanguageForXAML.LanService.Get("upload.install"), false, 10);
                if (list.Count > 0)
                {
                    var window = new FileWindow(new FileWindowViewModel(list, true))
                    {
                        Owner = PublicVar.ThisWin
                    };
                    window.Show();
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
        }

        public IRelayCommand ImportFileCommand { get; }
        /// <summary>
        /// Opens a new phone file browser for this device on each call, with no reuse check, once
        /// the gate and selection guard pass.
        /// </summary>
        private void OnImportFile()
        {
            if (MainWindow.isLimit && !MApiHttpClient.CheckIsExisttCloud())
            {
                PublicVar.ThisWin.ShowBuyWindow();
                return;
            }
            if (PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Count == 0)
            {
                PublicVar.ShowMeg(MultiLanguageForXAML.LanService.Get("global.warning.noActiveDevices"));
                return;
            }

            Window newWindow = new BrowsePhoneFileWindow(this, true)
            {
                Owner = PublicVar.ThisWin
            };
            newWindow.Show();
   
        }

        public IAsyncRelayCommand SpeechcraftCommand { get; }
        /// <summary>
        /// The list is loaded from UISpeechcraft and awaited before the window is built, so a new
        /// window appears already filled. An open window is only restored and activated and is not
        /// reloaded.
        /// </summary>
        private async Task OnSpeechcraft()
        {
            if (MainWindow.isLimit && !MApiHttpClient.CheckIsExisttCloud())
            {
                PublicVar.ThisWin.ShowBuyWindow();
                return;
            }
            if (PublicVar.SpeechcraftWindow == null || !PublicVar.SpeechcraftWindow.IsVisible)
            {
                var viewMode = new SpeechcraftViewModel();
                viewMode.SpeechcraftInfoList = new ObservableCollection<Sqllite.Entities.Speechcraft>(await UISpeechcraft.Instance.getSpeechcraft());
                Window newWindow = new SpeechcraftWindow(viewMode)
                {
                    Owner = PublicVar.ThisWin
                };
                newWindow.Show();
            }
            else
            {
                if (PublicVar.SpeechcraftWindow.WindowState == WindowState.Minimized)
                {
                    PublicVar.SpeechcraftWindow.WindowState = WindowState.Normal;
                }
                PublicVar.SpeechcraftWindow.Activate();
            }
        }

        public IAsyncRelayCommand InstallAutoJSCommand { get; }
        /// <summary>
        /// When a download address is configured and the local package at PhoneControl.autojsPath
        /// is missing or zero bytes long, the address opens in the browser and nothing is
        /// installed. A blank address skips the file check and goes straight to the reinstall.
        /// </summary>
        private async Task OnInstallAutoJS()
        {
            if (MainWindow.isLimit && !MApiHttpClient.CheckIsExisttCloud())
            {
                PublicVar.ThisWin.ShowBuyWindow();
                return;
            }
            if (!string.IsNullOrWhiteSpace(UILogin.autoJsDownUrl))
            {
                if (!System.IO.File.Exists(PhoneControl.autojsPath) || new System.IO.FileInfo(PhoneControl.autojsPath).Length == 0)
                {
                    UIWindow.Instance.openBrowserUrl(UILogin.autoJsDownUrl);
                    return;
                }
            }
            var deviceids = GetInputDeviceId();
            await UIMasterControl.Instance.reInstallAutojs(deviceids);
            // Shown after the awaited reinstall returns.
            PublicVar.ShouTitle(MultiLanguageForXAML.LanService.Get("system.scripts.installsuccess"));
        }

        public IRelayCommand StopAllJSCommand { get; }
        /// <summary>
        /// Issues the three stop or remove calls in this order for every target without awaiting
        /// them, then shows the success title at once.
        /// </summary>
        private void OnStopAllJS()
        {
            if (MainWindow.isLimit && !MApiHttpClient.CheckIsExisttCloud())
            {
                PublicVar.ThisWin.ShowBuyWindow();
                return;
            }
            var deviceids = GetInputDeviceId();
            UIMasterControl.Instance.stopAutoJs(deviceids);
            UIMasterControl.Instance.stopBat(deviceids);
            UIMasterControl.Instance.removeAutojsDevice(deviceids);
            PublicVar.ShouTitle(MultiLanguageForXAML.LanService.Get("system.scripts.stopallSuccess"));
        }

        public IRelayCommand ModifyNameCommand { get; }
        /// <summary>
        /// Opens a modal input dialog pre-filled with MarkName. Confirming with an empty name only
        /// closes it. With more than one device selected, the name is applied to the whole
        /// selection after a confirmation. Otherwise only this device is renamed.
        /// </summary>
        private void OnModifyName()
        {
            if (MainWindow.isLimit && !MApiHttpClient.CheckIsExisttCloud())
            {
                PublicVar.ThisWin.ShowBuyWindow();
                return;
            }
            var newWindow = new InputWindow(MultiLanguageForXAML.LanService.Get("device.mouseMenu.modifyName"), MarkName, MultiLanguageForXAML.LanService.Get("quickScripGroupDialog.edit.title"), 30, 420, 187, MarkName)
            {
                Owner = PublicVar.ThisWin
            };
            // The handler is an async lambda, so Close at its end runs only after the awaited
            // confirmation and server call have finished.
            newWindow.ConfirmClicked += async (name) =>
            {
                if (!string.IsNullOrEmpty(name))
                {
                    if (PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Count > 1)
                    {
                        try
                        {
                            newWindow.SetDialog();
                            var content=MultiLanguageForXAML.LanService.Get("device.mouseMenu.modifyNameDialog.content");
                            if (!string.IsNullOrEmpty(content))
                            {
                                // Fills the prompt template. Example: with 3 selected devices and
                                // the name "Shop", "{devicesCount}" becomes "3" and "{deviceName}"
                                // becomes "Shop".
                                content = content.Replace("{devicesCount}", $"{PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Count}")
                                    .Replace("{deviceName}",name);
                            }
                            // A fresh token source is stored on the input window for each prompt.
                            // Cancelling it makes WaitAsync throw, and the empty catch below
                            // absorbs that, leaving the names unchanged.
                            PublicVar.InputWindow._cancellationTokenSource = new CancellationTokenSource();
                            var result = await PublicVar.InputWindow._dialogControl.ShowAndWaitAsync(MultiLanguageForXAML.LanService.Get("device.mouseMenu.modifyName"),content).WaitAsync(PublicVar.InputWindow._cancellationTokenSource.Token);
                            PublicVar.InputWindow._dialogControl.Hide();
                            // Only the left button goes on to the batch rename. Any other result
                            // just falls through to Close.
                            if (result == Wpf.Ui.Controls.Interfaces.IDialogControl.ButtonPressed.Left)
                            {
                                // The targets are the items whose isSelected flag is set, not
                                // GetInputDeviceId, so the clicked device is renamed only when it
                                // is itself selected.
                                var res = await UILogin.Instance.editBathPhoneName(PublicVar.DevicePage.ViewModel.DeviceList.Where(x => x.isSelected).Select(x => x.DeviceId).ToList(), name);
                                if (res.Code == UIResponseCode.Success)
                                {
                                    foreach (var item in PublicVar.DevicePage.ViewModel.DeviceList)
                                    {
                                        if (item.isSelected)
                                        {
                                            item.MarkName = name;
                                        }
                                        // This runs for every host in the list, selected or not.
                                        // An unselected host has its page name and window title
                                        // rewritten with its unchanged name.
                                        if (item.IsHost)
                                        {
                                            if (PublicVar.HostDevicePageDic.TryGetValue(item.DeviceId, out HostDevicePage hostDevicePage))
                                            {
                                                hostDevicePage.ViewModel.Name = item.MarkName;
                                            }
                                            if (PublicVar.HostDeviceWindowDic.TryGetValue(item.DeviceId, out HostDeviceWindow hostDeviceWindow))
                                            {
                                                hostDeviceWindow.SetTitle(item.MarkName, item.MarkNo);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    PublicVar.ShowMeg(res.Message);
                                }
                            }
                        }
                        catch (Exception ex) { }
                    }
                    else
                    {
                        // The single rename sends the current MarkNo along with the new name. The
                        // local name and any host page or window title change only on a Success
                        // code.
                        var res = await UILogin.Instance.editPhoneInfo(DeviceId, name, MarkNo);
                        if (res.Code == UIResponseCode.Success)
                        {
                            MarkName = name;
                            if (IsHost)
                            {
                                if (PublicVar.HostDevicePageDic.TryGetValue(this.DeviceId, out HostDevicePage hostDevicePage))
                                {
                                    hostDevicePage.ViewModel.Name = name;
                                }
                                if (PublicVar.HostDeviceWindowDic.TryGetValue(this.DeviceId, out HostDeviceWindow hostDeviceWindow))
                                {
                                    hostDeviceWindow.SetTitle(name, MarkNo);
                                }
                            }
                        }
                        else
                        {
                            PublicVar.ShowMeg(res.Message);
                        }
                    }
                }

                // Reached after success, after a failure message and for an empty name, so the
                // dialog always closes once the handler finishes.
                newWindow.Close();
            };
            newWindow.CancelClicked += () =>
            {
            };
            newWindow.ShowDialog();
        }

        public IRelayCommand ModifyNoCommand { get; }
        /// <summary>
        /// Reuses the window held in PublicVar.ModifyNoWindow when it is visible, otherwise opens a
        /// new one owned by the main window.
        /// </summary>
        private void OnModifyNo()
        {
            if (MainWindow.isLimit && !MApiHttpClient.CheckIsExisttCloud())
            {
                PublicVar.ThisWin.ShowBuyWindow();
                return;
            }
            if (PublicVar.ModifyNoWindow == null || !PublicVar.ModifyNoWindow.IsVisible)
            {
                Window newWindow = new ModifyNoWindow()
                {
                    Owner = PublicVar.ThisWin
                };
                newWindow.Show();
            }
            else
            {
                if (PublicVar.ModifyNoWindow.WindowState == WindowState.Minimized)
                {
                    PublicVar.ModifyNoWindow.WindowState = WindowState.Normal;
                }
                PublicVar.ModifyNoWindow.Activate();
            }
        }

        public IAsyncRelayCommand InstallValdeTecCommand { get; }
        /// <summary>
        /// The success title is shown before the reinstall is awaited, so it appears whatever the
        /// outcome.
        /// </summary>
        private async Task OnInstallValdeTec()
        {
            if (MainWindow.isLimit && !MApiHttpClient.CheckIsExisttCloud())
            {
                PublicVar.ThisWin.ShowBuyWindow();
                return;
            }
            if (PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Count == 0)
            {
                PublicVar.ShowMeg(MultiLanguageForXAML.LanService.Get("reinstallApp.warning"));
                return;
            }
            PublicVar.ShouTitle(MultiLanguageForXAML.LanService.Get("reinstallApp.success"));
            await UIMasterControl.Instance.reInstallValdeTec(GetInputDeviceId());
        }

        public IRelayCommand WallpaperCommand { get; }
        /// <summary>
        /// Sends each target its own MarkNo as text, for example "12" for device number 12. The
        /// per-device calls are not awaited.
        /// </summary>
        private void OnWallpaper()
        {
            if (MainWindow.isLimit && !MApiHttpClient.CheckIsExisttCloud())
            {
                PublicVar.ThisWin.ShowBuyWindow();
                return;
            }
            if (PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Count == 0)
            {
                PublicVar.ShowMeg(MultiLanguageForXAML.LanService.Get("setWallpaperNumber.warning"));
                return;
            }
            PublicVar.ShouTitle(MultiLanguageForXAML.LanService.Get("setWallpaperNumber.start"));
            var ids=GetInputDeviceId();
            foreach (var item in PublicVar.DevicePage.ViewModel.DeviceList)
            {
                if (ids.Contains(item.DeviceId))
                {
                    UIMasterControl.Instance.wallpaperSend(item.DeviceId, item.MarkNo.ToString());
                }
            }
        }

        public IAsyncRelayCommand GetClipboardCommand { get; }
        /// <summary>
        /// Acts on this device only, not the selection. The boolean result chooses between the
        /// success title and the failure message.
        /// </summary>
        private async Task OnGetClipboard()
        {
            if (MainWindow.isLimit && !MApiHttpClient.CheckIsExisttCloud())
            {
                PublicVar.ThisWin.ShowBuyWindow();
                return;
            }
            if (await UIMasterControl.Instance.getClipboard(this.DeviceId))
            {
                PublicVar.ShouTitle(MultiLanguageForXAML.LanService.Get("system.getClipboard.success"));
            }
            else
            {
                PublicVar.ShowMeg(MultiLanguageForXAML.LanService.Get("system.getClipboard.fail"));
            }
        }

        public IRelayCommand SetClipboardCommand { get; }
        /// <summary>
        /// Reads text from the desktop clipboard and sends it to every target. A clipboard access
        /// exception is swallowed and leaves text empty. Empty text sends nothing and shows no
        /// message.
        /// </summary>
        private void OnsSetClipboard()
        {
            if (MainWindow.isLimit && !MApiHttpClient.CheckIsExisttCloud())
            {
                PublicVar.ThisWin.ShowBuyWindow();
                return;
            }
            string text = "";
            try
            {
                if (Clipboard.ContainsText())
                {
                    text= Clipboard.GetText();
                }               
            }
            catch (Exception)
            {
            }
            if (!string.IsNullOrEmpty(text))
            {
                UIMasterControl.SendText(text, GetInputDeviceId());
                PublicVar.ShouTitle(MultiLanguageForXAML.LanService.Get("mainDevice.taskbar.acquire.settipSuccess"));
            }
        }

        public IAsyncRelayCommand AutoChangeWifiCommand { get; }
        /// <summary>
        /// The success title lists the numbers that changeOtg returns, joined by commas: [3, 7]
        /// gives "3,7" in place of "{number}". A null or empty result shows the failure message.
        /// </summary>
        private async Task OnAutoChangeWifi()
        {
            if (MainWindow.isLimit && !MApiHttpClient.CheckIsExisttCloud())
            {
                PublicVar.ThisWin.ShowBuyWindow();
                return;
            }
            if (PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Count == 0)
            {
                PublicVar.ShowMeg(MultiLanguageForXAML.LanService.Get("switchWifi.warning.noDevice"));
                return;
            }
            var numbers = await UIMasterControl.Instance.changeOtg(GetInputDeviceId());
            if (numbers != null && numbers.Count > 0)
            {
                PublicVar.ShouTitle(MultiLanguageForXAML.LanService.Get("switchWifi.success").Replace("{number}", String.Join(",", numbers)));
            }
            else
            {
                PublicVar.ShowMeg(MultiLanguageForXAML.LanService.Get("switchWifi.fail"));
            }
        }

        public IAsyncRelayCommand AutoChangeADBCommand { get; }
        /// <summary>
        /// Same flow as OnAutoChangeWifi, using changeUsb and the switchUsb texts.
        /// </summary>
        private async Task OnAutoChangeADB()
        {
            if (MainWindow.isLimit && !MApiHttpClient.CheckIsExisttCloud())
            {
                PublicVar.ThisWin.ShowBuyWindow();
                return;
            }
            if (PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Count == 0)
            {
                PublicVar.ShowMeg(MultiLanguageForXAML.LanService.Get("switchUsb.warning.noDevice"));
                return;
            }
            var numbers = await UIMasterControl.Instance.changeUsb(GetInputDeviceId());
            if (numbers != null && numbers.Count > 0)
            {
                PublicVar.ShouTitle(MultiLanguageForXAML.LanService.Get("switchUsb.success").Replace("{number}", String.Join(",", numbers)));
            }
            else
            {
                PublicVar.ShowMeg(MultiLanguageForXAML.LanService.Get("switchUsb.fail"));
            }
        }

        public IRelayCommand RemoveDisConnectCommand { get; }
        /// <summary>
        /// Acts only while this device is disconnected and has no limit gate. It hands the id to
        /// the page's OnUdpBreak with the arguments shown.
        /// </summary>
        private void OnRemoveDisConnect()
        {
            if (IsDisConnect)
            {
                PublicVar.DevicePage.ViewModel.OnUdpBreak(4, DeviceId, true);
            }
        }

        public IAsyncRelayCommand RemoveGroupCommand { get; }
        /// <summary>
        /// Looks up the page's current group in GroupList and then in GroupList2, and calls
        /// MoveToGroupHandle(false) on the first match. It does nothing when neither list has the
        /// group. This command has no limit gate.
        /// </summary>
        public async Task RemoveGroup()
        {
            var group= PublicVar.ThisWin.ViewModel.GroupList.FirstOrDefault(x=>x.Id== PublicVar.DevicePage.ViewModel.currentSelectGroupId);
            if (group == null)
            {
                group = PublicVar.ThisWin.ViewModel.GroupList2.FirstOrDefault(x => x.Id == PublicVar.DevicePage.ViewModel.currentSelectGroupId);
            }
            if (group != null)
            {
                await group.MoveToGroupHandle(false);
            }
        }

        public IRelayCommand ScreenOffCommand { get; }
        /// <summary>
        /// Sends StopScreen to every target. It then marks each matching item as screen-off and
        /// flips that device's ScreenDims host button to the screen-on icon and label, so the
        /// button now offers the opposite action.
        /// </summary>
        private void OnScreenOff()
        {
            if (MainWindow.isLimit && !MApiHttpClient.CheckIsExisttCloud())
            {
                PublicVar.ThisWin.ShowBuyWindow();
                return;
            }
            if (PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Count == 0)
            {
                PublicVar.ShowMeg(MultiLanguageForXAML.LanService.Get("global.warning.noActiveDevices"));
                return;
            }            
            var ids = GetInputDeviceId();
            UIMasterControl.Instance.bathBasisOperate(ids, BasisOperateType.StopScreen);
            foreach (var item in PublicVar.DevicePage.ViewModel.DeviceList)
            {
                if (ids.Contains(item.DeviceId))
                {
                    // Writes the backing field, so no PropertyChanged for CurrentIsStopScreen is
                    // raised here.
                    item.currentIsStopScreen = true;
                    if (PublicVar.HostDevicePageDic.TryGetValue(item.DeviceId, out HostDevicePage hostDevicePage))
                    {
                        var hostItem = hostDevicePage.ViewModel.HostButtonList.FirstOrDefault(x => x.HostBasisOperate == HostBasisOperateType.ScreenDims);
                        if (hostItem != null)
                        {
                            hostItem.Icon = "BrightnessHigh24";
                            hostItem.Lable = MultiLanguageForXAML.LanService.Get("settingDialog.screenOn");
                        }
                    }
                }
            }
        }
        public IRelayCommand ScreenOnCommand { get; }
        /// <summary>
        /// Mirror of OnScreenOff: it sends OpenScreen, clears the screen-off mark and turns the
        /// host button back into the screen-off action.
        /// </summary>
        private void OnScreenOn()
        {
            if (MainWindow.isLimit && !MApiHttpClient.CheckIsExisttCloud())
            {
                PublicVar.ThisWin.ShowBuyWindow();
                return;
            }
            if (PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Count == 0)
            {
                PublicVar.ShowMeg(MultiLanguageForXAML.LanService.Get("global.warning.noActiveDevices"));
                return;
            }
            var ids = GetInputDeviceId();
            UIMasterControl.Instance.bathBasisOperate(ids, BasisOperateType.OpenScreen);
            foreach (var item in PublicVar.DevicePage.ViewModel.DeviceList)
            {
                if (ids.Contains(item.DeviceId))
                {
                    item.currentIsStopScreen = false;
                    if (PublicVar.HostDevicePageDic.TryGetValue(item.DeviceId, out HostDevicePage hostDevicePage))
                    {
                        var hostItem = hostDevicePage.ViewModel.HostButtonList.FirstOrDefault(x => x.HostBasisOperate == HostBasisOperateType.ScreenDims);
                        if (hostItem != null)
                        {
                            hostItem.Icon = "WeatherMoon24";
                            hostItem.Lable = MultiLanguageForXAML.LanService.Get("settingDialog.screenOff");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resolves which devices a command acts on. With mouse sync on ("1"), the targets are the
        /// page's selected ids plus this device if it is not among them. Example: selected [a, b]
        /// and command on c gives [a, b, c]; on a it gives [a, b]. With sync off, the result is
        /// only this device, or an empty list when DeviceId is null or empty.
        /// </summary>
        public List<string> GetInputDeviceId()
        {
            List<string> result = new List<string>();
            if(PublicVar.Setting.isMouseSyn == "1")
            {
                result = PublicVar.DevicePage.ViewModel.SelectedDeviceIds.ToLMyist();
                if (!string.IsNullOrEmpty(this.DeviceId) && !PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Contains(this.DeviceId))
                {
                    // The clicked device is appended after the selected ids, so it comes last in
                    // the result.
                    result = PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Concat(new List<string>() { this.DeviceId }).ToList();
                }
            }else
            {
                if (!string.IsNullOrEmpty(this.DeviceId))
                {
                    result = new List<string>() { this.DeviceId };
                }
            }
            return result;
        }
        public IRelayCommand ReConnectCommand { get; }
        /// <summary>
        /// Reconnects only this device, not the selection, and shows the in-progress title without
        /// waiting for a result.
        /// </summary>
        private void OnReConnect()
        {
            if (MainWindow.isLimit && !MApiHttpClient.CheckIsExisttCloud())
            {
                PublicVar.ThisWin.ShowBuyWindow();
                return;
            }
            UIMasterControl.Instance.ReConnect(this.DeviceId);
            PublicVar.ShouTitle(MultiLanguageForXAML.LanService.Get("system.reConnect.ing"));
        }

        /// <summary>
        /// Static and shared by every item. It records the label mode last chosen through
        /// ShowDeviceId or ShowMarkName.
        /// </summary>
        public static bool CurrentIsShowDeviceId;


        public IRelayCommand ShowDeviceIdCommand { get; }
        /// <summary>
        /// Sets the shared flag, then switches each target to its id. Each IsShowDeviceId setter
        /// rebuilds that item's label.
        /// </summary>
        private void OnShowDeviceId()
        {
            if (MainWindow.isLimit && !MApiHttpClient.CheckIsExisttCloud())
            {
                PublicVar.ThisWin.ShowBuyWindow();
                return;
            }
            CurrentIsShowDeviceId = true;
            var ids = GetInputDeviceId();
            foreach (var item in PublicVar.DevicePage.ViewModel.DeviceList)
            {
                if (ids.Contains(item.DeviceId))
                {
                    item.IsShowDeviceId = true;
                }
            }
        }

        public IRelayCommand ShowMarkNameCommand { get; }
        /// <summary>
        /// The reverse of OnShowDeviceId: it clears the shared flag and returns each target to its
        /// mark name.
        /// </summary>
        private void OnShowMarkName()
        {
            if (MainWindow.isLimit && !MApiHttpClient.CheckIsExisttCloud())
            {
                PublicVar.ThisWin.ShowBuyWindow();
                return;
            }
            CurrentIsShowDeviceId = false;
            var ids = GetInputDeviceId();
            foreach (var item in PublicVar.DevicePage.ViewModel.DeviceList)
            {
                if (ids.Contains(item.DeviceId))
                {
                    item.IsShowDeviceId = false;
                }
            }
        }

        public IAsyncRelayCommand ShowIPCommand { get; }
        /// <summary>
        /// Fetches a map from device id to address for the targets, then labels each target as
        /// "address(type)". Targets with no entry get "Null(type)". The type text uses the same
        /// rules as SetShowNameBar, including "otg" overriding ConnectType.
        /// </summary>
        private async Task OnShowIP()
        {
            if (MainWindow.isLimit && !MApiHttpClient.CheckIsExisttCloud())
            {
                PublicVar.ThisWin.ShowBuyWindow();
                return;
            }
            List<string> InputListDeviceid = GetInputDeviceId();
            var pingResult = await UIMasterControl.Instance.getIp(InputListDeviceid);
            foreach (var item in PublicVar.DevicePage.ViewModel.DeviceList)
            {
                if (InputListDeviceid.Contains(item.DeviceId))
                {
                    // Must come before the ShowNameBar assignment below, because this setter
                    // rebuilds the name label and would otherwise replace the address.
                    item.IsShowIp = true;

                    var type = "";
                    switch (item.ConnectType)
                    {
                        case Model.ConnectType.USB:
                            type = "usb";
                            break;
                        case Model.ConnectType.OTG:
                            type = "wifi";
                            break;
                        case Model.ConnectType.Cloud:
                            type = "cloud";
                            break;
                    }
                    if (item.isOtg)
                    {
                        type = "otg";
                    }
                    if (pingResult.ContainsKey(item.DeviceId))
                    {
                        item.ShowNameBar = pingResult[item.DeviceId] + "(" + type + ")";
                    }
                    else
                    {
                        item.ShowNameBar = "Null" + "(" + type + ")";
                    }
                }
            }
        }

        public IRelayCommand CancelShowIPCommand { get; }
        /// <summary>
        /// Clears IsShowIp on each target and rebuilds the name label, which replaces the address
        /// text. The setter already rebuilds it, so the explicit SetShowNameBar call repeats the
        /// same result.
        /// </summary>
        private void OnCancelShowIP()
        {
            if (MainWindow.isLimit && !MApiHttpClient.CheckIsExisttCloud())
            {
                PublicVar.ThisWin.ShowBuyWindow();
                return;
            }
            var ids = GetInputDeviceId();
            foreach (var item in PublicVar.DevicePage.ViewModel.DeviceList)
            {
                if (ids.Contains(item.DeviceId))
                {
                    item.IsShowIp = false;
                    item.SetShowNameBar();
                }
            }
        }

        public IRelayCommand ChangeInputCommand { get; }
        /// <summary>
        /// Opens an input-switch window for this device. When one is already visible, it is
        /// restored, activated and pointed at this device through ChangeDevcie instead.
        /// </summary>
        private void OnChangeInput()
        {
            if (MainWindow.isLimit && !MApiHttpClient.CheckIsExisttCloud())
            {
                PublicVar.ThisWin.ShowBuyWindow();
                return;
            }
            if (PublicVar.SwitchInputWindow == null || !PublicVar.SwitchInputWindow.IsVisible)
            {
                Window newWindow = new SwitchInputWindow(this.DeviceId);
                newWindow.Owner = PublicVar.ThisWin;
                newWindow.Show();
            }
            else
            {
                if (PublicVar.SwitchInputWindow.WindowState == WindowState.Minimized)
                {
                    PublicVar.SwitchInputWindow.WindowState = WindowState.Normal;
                }
                PublicVar.SwitchInputWindow.Activate();
                PublicVar.SwitchInputWindow.ChangeDevcie(this.DeviceId);
            }
        }
        #endregion
    }
}
