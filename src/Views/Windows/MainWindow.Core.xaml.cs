using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using AdvancedSharpAdbClient;
using FFmpeg.AutoGen;
using ValdeTec.Disruptor.UHIDKeycode.Host;
using ValdeTec.Network;
using ValdeTec.Network.IOCP;
using ValdeTec.Sqllite;
using ValdeTec.Tools;
using ValdeTec.UIHandle;
using ValdeTec.ViewModels;
using Wpf.Ui.Appearance;
using Wpf.Ui.Common;
using Wpf.Ui.Controls;
using Wpf.Ui.Controls.Interfaces;
using Wpf.Ui.Mvvm.Contracts;
using GroupItem = ValdeTec.Models.GroupItem;
using HidKeyboard = ValdeTec.ScrcpyNet.HidKeyboard;
using ListBoxItem = System.Windows.Controls.ListBoxItem;
using TextBox = System.Windows.Controls.TextBox;

namespace ValdeTec.Views.Windows
{
    /// <summary>
    /// The core of the main window: construction, start-up of the background work, navigation and
    /// the state the other MainWindow parts share.
    /// </summary>
    public partial class MainWindow : UiWindow, INavigationWindow
    {
        public const int WM_HOTKEY = 0x0312;

        /// <summary>TCP server the phone-side agent app connects to.</summary>
        public static AppService AppService = new AppService();
        /// <summary>Hardware decoder for FFmpeg; NONE decodes on the CPU.</summary>
        public static AVHWDeviceType HWtype = AVHWDeviceType.AV_HWDEVICE_TYPE_NONE;
        /// <summary>Frame intervals in ms of the thumbnail renderer and of the host view.</summary>
        public static int SmallRreshRateInterval = 50;
        public static int HostRreshRateInterval = 40;
        public static int MonthPrice, SeasonPrice, YearPrice;
        public static double CurrentCpu;
        public static double DrawerPanelLeftWidth;

        public MainWindowViewModel ViewModel { get; }
        public Dialog _dialogControl;
        public IDialogService _dialogService;
        public IThemeService _themeService;

        public string SuccessLang;
        public string FailLang;
        public bool isNumLockStart;
        public bool isCapsLockStart;

        private bool isDragging;
        private ListBoxItem dragItem;
        private ListBoxItem listBoxItem;
        private GroupItem sourcePerson;
        private int listboxCurrentSelectIndex;
        private readonly object lockchange = new();
        private bool isHideLeft;
        private bool _isDrawerOpen = true;

        private int currentBathScreenshot;
        private string CurrentHostId = "";
        private bool CurrentIsSaveComputer;
        private List<string> CurrentBathScreenshotInputIds;

        /// <summary>The phone that keyboard input goes to (set when a thumbnail or host view is clicked).</summary>
        private string activeDeviceId;
        private RegisteredWaitHandle registeredWaitHandle;
        private System.Timers.Timer timer;
        private System.Threading.Timer wifiScanTimer;
        private System.Threading.Timer checkDevicesTimer;
        private FileSystemWatcher fileSystemWatcher1;
        private DispatcherTimer toastTimer;

        public MainWindow(MainWindowViewModel viewModel, IThemeService themeService, IDialogService dialogService)
        {
            ViewModel = viewModel;
            DataContext = this;
            _themeService = themeService;
            _dialogService = dialogService;
            InitializeComponent();

            _dialogControl = RootDialog;
            _dialogService.SetDialogControl(RootDialog);

            if (DefaultSetting())
            {
                PublicVar.SaveSetting();
            }
            setTextBoxImeMode(PublicVar.Setting.isUseIme == "2");
            MultiLanguageForXAML.LanService.UpdateCulture(PublicVar.Setting.currentCulture);
            ViewModel.ApplicationTitle = PublicVar.Title;
            ViewModel.Verison = PublicVar.Version;
            ViewModel.InitGroup(Task.Run(() => UIGrouping.Instance.getDeviceGroup()).Result);
            ViewModel.Confirm = MultiLanguageForXAML.LanService.Get("global.confirm");
            ViewModel.Cancel = MultiLanguageForXAML.LanService.Get("global.cancel");
            SuccessLang = MultiLanguageForXAML.LanService.Get("upload.success");
            FailLang = MultiLanguageForXAML.LanService.Get("shareDevice.abnormality.title");
            UpdateTextStates();

            if (File.Exists(Path.Combine(PublicVar.AppPath, LogoTop)))
            {
                titleImg.Source = BitmapFrame.Create(new Uri(Path.Combine(PublicVar.AppPath, LogoTop)));
            }
            HWtype = PublicVar.Setting.hardwareDecoderIndex is "0" or "1" or "2" ? AVHWDeviceType.AV_HWDEVICE_TYPE_D3D11VA : AVHWDeviceType.AV_HWDEVICE_TYPE_NONE;
            UIWindow.Instance.SetRate(PublicVar.Setting.refresh_rate);
            // The ADB address turned on in the settings window is used from the start.
            if (PublicVar.Setting.isStartAdbAddress == "1" && System.Net.IPAddress.TryParse(PublicVar.Setting.startAdbAddress, out var adbAddress))
            {
                AdbClient.CurrentIPAddress = adbAddress;
            }

            _themeService.SetTheme(ViewModel.IsDeepColor ? ThemeType.Dark : ThemeType.Light);
            darkSyIcon.Symbol = ViewModel.IsDeepColor ? SymbolRegular.WeatherMoon12 : SymbolRegular.WeatherSunny12;
            ViewModel.ShowDrawerImg = SymbolRegular.ChevronRight24;
            SetIsPanelRight(PublicVar.Setting.isPanelRight == "1");
            if (PublicVar.Setting.isHideLeft == "1")
            {
                HiddeLeft();
            }
            ChangeCardClor();

            // The Wi-Fi ADB ranges are kept in otgInfo as "address:port:true|false:adbServicePort" joined by ",".
            var wifiViewModel = new WIFIADBViewModel();
            foreach (var item in (PublicVar.Setting.otgInfo ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = item.Split(':');
                if (parts.Length == 4 && int.TryParse(parts[1], out int port) && int.TryParse(parts[3], out int adbServicePort))
                {
                    wifiViewModel.AddWifiItem(parts[0], port, parts[2] == "true", adbServicePort);
                }
            }
            PublicVar.SetWIFIADBViewModel(wifiViewModel);

            ViewModel.isChangeBack = true;

            SourceInitialized += MainWindow_SourceInitialized;
            Loaded += MainWindow_Loaded;
        }

        private void MainWindow_SourceInitialized(object sender, EventArgs e)
        {
            IntPtr handle = new WindowInteropHelper(this).Handle;
            PublicVar.SetThisWinHandle(handle);
            HwndSource source = HwndSource.FromHwnd(handle);
            source.AddHook(WndProc);
            source.DpiChanged += OnDpiChanged;
            SettingViewModel.RegisterMyHotKey();
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Loaded -= MainWindow_Loaded;
            DrawerPanelLeftWidth = DrawerPanel.ActualWidth;
            ViewModel.LeftGridMinHeight = ActualHeight - titleImg.ActualHeight - 28;

            ComponentDispatcher.ThreadIdle += Application_Idle;
            registeredWaitHandle = ThreadPool.RegisterWaitForSingleObject(App.ProgramStarted, (state, timedOut) =>
            {
                InvokeOnUiThreadIfRequired(() =>
                {
                    Show();
                    if (WindowState == WindowState.Minimized)
                    {
                        WindowState = WindowState.Normal;
                    }
                    Activate();
                });
            }, null, -1, false);

            timer = new System.Timers.Timer(1000);
            timer.Elapsed += OnTimedEvent;
            timer.Start();
            wifiScanTimer = new System.Threading.Timer(WifiScanTimerCallback, null, 60000, 60000);
            checkDevicesTimer = new System.Threading.Timer(state => CheckADBDevices(), null, 300000, 300000);

            string scriptsPath = Path.Combine(PublicVar.AppPath, AutoJsPath);
            Directory.CreateDirectory(scriptsPath);
            fileSystemWatcher1 = new FileSystemWatcher(scriptsPath) { IncludeSubdirectories = true };
            fileSystemWatcher1.Changed += fileSystemWatcher1_Changed;
            fileSystemWatcher1.Created += fileSystemWatcher1_Created;
            fileSystemWatcher1.Deleted += fileSystemWatcher1_Deleted;
            fileSystemWatcher1.Renamed += fileSystemWatcher1_Renamed;
            fileSystemWatcher1.EnableRaisingEvents = true;

            AppService.Start();
            new Thread(StartADBTask) { IsBackground = true, Name = "StartADBTask" }.Start();
            new Thread(Api.FFmpeg.Render.CapturePush) { IsBackground = true, Name = "RenderSmall" }.Start();
            new Thread(UICloud.CloudAdbTask) { IsBackground = true, Name = "CloudAdbTask" }.Start();
            CpuDrop();
            RestartStatistics();
            // The page is registered now, so the culture's page texts and ADB presets can be built.
            UpdateCulture(PublicVar.Setting.currentCulture);
            _ = ViewModel.RequestBanner();
            _ = ViewModel.CarouselListBoxLoaedCommand.ExecuteAsync(null);
            _ = SignIn();
            _ = LoadSpeechcraftHotKeys();
            UILogin.isCompleUI = true;
        }

        /// <summary>Registers with the API server, then asks for this device's abilities: the licence limits come from that answer.</summary>
        private static async Task SignIn()
        {
            // Limited until the server's answer says otherwise.
            isLimit = true;
            try
            {
                await UILogin.Instance.getCurrentLoginInfo();
            }
            finally
            {
                await MApiHttpClient.Instance.CheckAbility();
            }
        }

        /// <summary>The banner list scrolls to the ad the carousel selects.</summary>
        private void Banner_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var list = (System.Windows.Controls.ListBox)sender;
            if (list.SelectedItem != null)
            {
                list.ScrollIntoView(list.SelectedItem);
            }
        }

        /// <summary>Phrase hotkeys saved with the phrases work from the start (MainWindow_KeyDown reads SpeechcraftDic).</summary>
        private static async Task LoadSpeechcraftHotKeys()
        {
            foreach (var item in await UISpeechcraft.Instance.getSpeechcraft())
            {
                if (!string.IsNullOrEmpty(item.hotkey))
                {
                    SpeechcraftWindow.SpeechcraftDic[item.hotkey] = item.text;
                }
            }
        }

        #region 授权信息 / WIFI ADB
        /// <summary>The licence icon (its tooltip is the licence window's title) opens the licence window.</summary>
        private async void vipInfoImg_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (PublicVar.UserInfoWindow == null || !PublicVar.UserInfoWindow.IsVisible)
            {
                var window = new UserInfoWindow(await UILogin.Instance.getCurrentBindInfo())
                {
                    Owner = this
                };
                window.Show();
            }
            else
            {
                if (PublicVar.UserInfoWindow.WindowState == WindowState.Minimized)
                {
                    PublicVar.UserInfoWindow.WindowState = WindowState.Normal;
                }
                PublicVar.UserInfoWindow.Activate();
            }
        }

        /// <summary>The Wi-Fi entry of the connection-type list also opens the Wi-Fi ADB window (scan ranges, connect).</summary>
        private void WIFIADBWindow_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (PublicVar.WIFIADBWindow == null || !PublicVar.WIFIADBWindow.IsVisible)
            {
                var window = new WIFIADBWindow(PublicVar.WIFIADBViewModel)
                {
                    Owner = this
                };
                window.CloseAction += () => PublicVar.SetWIFIADBWindow(null);
                window.Show();
                PublicVar.SetWIFIADBWindow(window);
            }
            else
            {
                if (PublicVar.WIFIADBWindow.WindowState == WindowState.Minimized)
                {
                    PublicVar.WIFIADBWindow.WindowState = WindowState.Normal;
                }
                PublicVar.WIFIADBWindow.Activate();
            }
        }
        #endregion

        public void InvokeOnUiThreadIfRequired(Action action)
        {
            if (Dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                Dispatcher.Invoke(action);
            }
        }

        /// <summary>Shows a short message over the device area (red for errors, green for success).</summary>
        public void ShowToast(string msg, bool isError)
        {
            ToastText.Text = msg;
            ToastBorder.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(isError ? "#CD5C5C" : "#2E8B57"));
            ToastBorder.Visibility = Visibility.Visible;
            toastTimer?.Stop();
            toastTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(3) };
            toastTimer.Tick += (s, e) =>
            {
                toastTimer.Stop();
                ToastBorder.Visibility = Visibility.Collapsed;
            };
            toastTimer.Start();
        }

        #region 键盘输入
        /// <summary>Makes the clicked thumbnail's phone the keyboard target.</summary>
        public void ActiveContro(string deviceId, Point point)
        {
            ActiveControHost(deviceId, point.X, point.Y, textBox1);
        }

        /// <summary>Makes the phone the keyboard target; the hidden box takes the keys at the click point (where the IME shows).</summary>
        public void ActiveControHost(string deviceId, double x, double y, TextBox box)
        {
            // A phone shown in its own window takes keys in that window's box.
            if (box == textBox1 && PublicVar.HostDeviceWindowDic.TryGetValue(deviceId, out var window))
            {
                box = window.textBox1;
            }
            activeDeviceId = deviceId;
            Canvas.SetLeft(box, x);
            Canvas.SetTop(box, y);
            box.Focus();
        }

        /// <summary>The phones input goes to: with keyboard sync on the selection plus the active phone, else the active phone.</summary>
        public List<string> GetInputDeviceId()
        {
            List<string> result = new List<string>();
            if (PublicVar.Setting.isKeyboardSyn == "1" && PublicVar.DevicePage != null)
            {
                result = new List<string>(PublicVar.DevicePage.ViewModel.SelectedDeviceIds);
            }
            if (!string.IsNullOrEmpty(activeDeviceId) && !result.Contains(activeDeviceId))
            {
                result.Add(activeDeviceId);
            }
            return result;
        }

        /// <summary>Text typed into an input box (this window's or a host window's) goes to the input phones.</summary>
        public void textBox1_TextChanged(object sender, TextChangedEventArgs e)
        {
            var box = (TextBox)sender;
            if (!isUseTextChanged || string.IsNullOrEmpty(box.Text))
            {
                return;
            }
            string text = box.Text;
            isUseTextChanged = false;
            box.Text = "";
            isUseTextChanged = true;
            UIMasterControl.SendText(text, GetInputDeviceId());
        }

        /// <summary>
        /// Keys on an input box go to the active phone's key map first, as the mouse buttons do
        /// (F13–F17): the quick key restarts a stopped map, a mapped key is taken and goes no further.
        /// </summary>
        public void textBox1_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var key = e.Key == Key.System ? e.SystemKey : e.Key;
            if (activeDeviceId != null && PublicVar.HostDevicePageDic.TryGetValue(activeDeviceId, out var page))
            {
                e.Handled = (page.ViewModel.IsUIStopGameing && page.CheckStart(key)) || (page.ViewModel.IsGameing && page.HandleGameKeyDown(key, e.IsRepeat));
            }
            // A key the map did not take that types no text goes to the phones' virtual keyboard
            // and no further; a held key's repeats are the phone's own.
            if (!e.Handled && IsHidKey(sender, e, key))
            {
                e.Handled = hidKeys.Contains(key) || (PublishHidKey(key, HidKeyboard.ScAction.Down) && hidKeys.Add(key));
            }
        }

        public void textBox1_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            var key = e.Key == Key.System ? e.SystemKey : e.Key;
            if (activeDeviceId != null && PublicVar.HostDevicePageDic.TryGetValue(activeDeviceId, out var page))
            {
                e.Handled = page.ViewModel.IsGameing && page.HandleGameKeyUp(key);
            }
            if (hidKeys.Remove(key))
            {
                PublishHidKey(key, HidKeyboard.ScAction.Up);
            }
        }

        /// <summary>Keys whose press went to the phones as a HID report, so their release goes too.</summary>
        private readonly HashSet<Key> hidKeys = new HashSet<Key>();

        /// <summary>
        /// A key goes as HID unless it is a modifier on its own (Keyboard.Modifiers carries those),
        /// types text (TextChanged sends it, AltGr's too; Ctrl+V pastes there) or is a shortcut
        /// MainWindow_KeyDown takes from this window's box (recording Esc/F2, Ctrl+F, phrase hotkeys).
        /// </summary>
        private bool IsHidKey(object sender, KeyEventArgs e, Key key)
        {
            var modifiers = Keyboard.Modifiers;
            bool isText = (modifiers & (ModifierKeys.Control | ModifierKeys.Alt)) is ModifierKeys.None or (ModifierKeys.Control | ModifierKeys.Alt)
                ? key == Key.Space || (key >= Key.D0 && key <= Key.Z) || (key >= Key.NumPad0 && key <= Key.Divide) || (key >= Key.Oem1 && key <= Key.Oem102)
                : modifiers == ModifierKeys.Control && key == Key.V;
            bool isShortcut = sender == textBox1 && ((Pages.HostDevicePage.isRecordIng && (e.Key == Key.Escape || e.Key == Key.F2))
                || (modifiers.HasFlag(ModifierKeys.Control) && e.Key == Key.F)
                || (modifiers != ModifierKeys.None && SpeechcraftWindow.SpeechcraftDic.ContainsKey($"{modifiers} + {e.Key}".Replace("Control", "Ctrl"))));
            return !isText && !isShortcut && !new HidKeyboard().ScancodeIsModifier(HidKeyboard.TranslateKey(key));
        }

        /// <summary>Publishes the key's report to the input phones; false for a key HID has no report for.</summary>
        private bool PublishHidKey(Key key, HidKeyboard.ScAction action)
        {
            var message = HidKeyboard.ScHidKeyboardEventFromKey(key, Keyboard.Modifiers, action);
            if (message == null)
            {
                return false;
            }
            using (var context = UHIDKeycodeHostClient.Instance.disruptor.PublishEvent())
            {
                var data = context.Event();
                data.msg = message.ToBytes().ToArray();
                data.selectDeviceIds = GetInputDeviceId();
            }
            return true;
        }

        public void setTextBoxImeMode(bool isOpen)
        {
            InvokeOnUiThreadIfRequired(() => InputMethod.SetIsInputMethodEnabled(textBox1, isOpen));
        }
        #endregion

        #region 热键
        public bool CheckIsActivated() => IsActive;

        /// <summary>Registers the hot keys that only work while the main window is active.</summary>
        public void AddKeyDIC()
        {
            foreach (var item in UIWindow.currentHotKeyDic)
            {
                if (item.Value.isAdd && !item.Value.isMust)
                {
                    HotKey.RegisterHotKey(PublicVar.ThisWinHandle, item.Key, (HotKey.KeyModifiers)(int)item.Value.keyModifiers, item.Value.keys);
                }
            }
        }

        public void RemoveKeyDIC()
        {
            foreach (var item in UIWindow.currentHotKeyDic)
            {
                if (item.Value.isAdd && !item.Value.isMust)
                {
                    HotKey.UnregisterHotKey(PublicVar.ThisWinHandle, item.Key);
                }
            }
        }
        #endregion

        public void unRegisteredWaitHandle()
        {
            registeredWaitHandle?.Unregister(null);
        }

        /// <summary>True when the screens stand side by side, top-aligned, with no gap, so one window can span them.</summary>
        public bool AreScreensSeamless()
        {
            var bounds = System.Windows.Forms.Screen.AllScreens.Select(x => x.Bounds).OrderBy(x => x.X).ToList();
            for (int i = 1; i < bounds.Count; i++)
            {
                if (bounds[i].Left != bounds[i - 1].Right || bounds[i].Top != bounds[i - 1].Top)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>A phone left the adb device list: it is counted as dropped and handed on as offline.</summary>
        public void DeviceDisconnected(DeviceData deviceData)
        {
            DeviceOffice.AddOrUpdate(deviceData.Serial, 1, (key, count) => count + 1);
            deviceData.State = DeviceState.Offline;
            UIMasterControl.ADBConnect(deviceData);
        }

        /// <summary>Re-applies stream quality to every phone (CpuDrop switches isChangeSendAllPhoneRefush first).</summary>
        public static void SetAllSetQuality()
        {
            UIMasterControl.SendAllPhoneRefush(true);
            UIMasterControl.SetHostSetting();
        }

        public static void StartTaskVoid(Func<object, Task> action, string name)
        {
            Task.Factory.StartNew(async state =>
            {
                try
                {
                    await action(state);
                }
                catch (Exception ex)
                {
                    FlashLogger.Error($"{name}:{ex.Message}", ex);
                }
            }, name, TaskCreationOptions.LongRunning);
        }

        /// <summary>Ends every share this program runs or receives.</summary>
        public static void StopShare()
        {
            _ = UIShare.Instance.stopShare("");
        }

        /// <summary>Stops the background work, ends the shares, closes the database and ends the process.</summary>
        public static void Quit()
        {
            isStop = true;
            WaitPumping(Task.Run(() => UIShare.Instance.stopShare("")), 3000);
            WaitPumping(Task.Run(() => Session.Stop()), 3000);
            Environment.Exit(0);
        }

        /// <summary>
        /// Waits for the task at most timeoutMs while this (UI) thread keeps running what the task
        /// asks of it, such as the share cards it takes away.
        /// </summary>
        private static void WaitPumping(Task task, int timeoutMs)
        {
            var frame = new DispatcherFrame();
            var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(timeoutMs) };
            timer.Tick += (s, e) => frame.Continue = false;
            task.ContinueWith(t =>
            {
                if (t.Exception != null)
                {
                    FlashLogger.Error(t.Exception.Message, t.Exception);
                }
                frame.Continue = false;
            });
            timer.Start();
            Dispatcher.PushFrame(frame);
            timer.Stop();
        }
    }
}
