/*
 * Acts as the single entry point the UI layer calls to read and change application settings, pick
 * files and folders, manage global hotkeys, flash or close the main window, record the desktop and
 * list script and language files. Most methods wrap their result in a JSON string through
 * UICommonResponse, while a few return a UIResponse or a list directly. Setting changes flow
 * through setSetting, which writes PublicVar.Setting, saves it, updates IME mode on the open
 * windows and then triggers a device or host refresh. Hotkey requests are queued in
 * currentHotKeyDic and applied one second after the last request by regCallback, which reconciles
 * them against HotKeyDic. Static stream parameters are derived from setting codes and from the Max
 * fields that updateHost sets.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using ValdeTec.Api.Common;
using ValdeTec.FFmpeg;
using ValdeTec.Models;
using ValdeTec.Network;
using ValdeTec.Tools;
using ValdeTec.Views.Windows;
using FFmpeg.AutoGen;
using MultiLanguageForXAML;
using ValdeTec.Controls;
using System.Threading;
using Path = System.IO.Path;
using File = System.IO.File;
using FileInfo = System.IO.FileInfo;
using FileInfoModel = ValdeTec.Model.FileInfo;
using ValdeTec.Model;
using ValdeTec.Sqllite;

namespace ValdeTec.UIHandle
{
    public class UIWindow
    {
        /// <summary>
        /// Static, so it is shared by every caller; setSendFileNoSellp only ever sets it to true
        /// and nothing in this class resets it.
        /// </summary>
        public static bool isNoSellp = false;
        public static bool isShareBrokenWait = false;
        /// <summary>
        /// Both start at true and 100 and are changed here only by setFfmpeg; they are public
        /// statics read by other code.
        /// </summary>
        public static bool isFfmpegBroken = true;
        public static int ffmpegClearCount = 100;

        /// <summary>
        /// Rotation counters for the host and small views; setHostRotate and setRotate keep each in
        /// the range 0 to 3.
        /// </summary>
        public static int CurrentHostRotate = 0;
        public static int CurrentSmallRotate = 0;
        /// <summary>
        /// Stored by checkPing; like the flags above, it is only written in this class.
        /// </summary>
        public static bool isCheckPing = false;
        public static bool isAutoInstallVaildName = true;
        /// <summary>
        /// HotKeyDic holds the hotkeys regCallback has already applied, keyed by hotkey id.
        /// currentHotKeyDic holds the latest requested state per id (register or unregister) and is
        /// read by regCallback on each run.
        /// </summary>
        public static ConcurrentDictionary<int, registerHotKeyModel> HotKeyDic = new ConcurrentDictionary<int, registerHotKeyModel>();
        public static ConcurrentDictionary<int, registerHotKeyModel> currentHotKeyDic = new ConcurrentDictionary<int, registerHotKeyModel>();
        /// <summary>
        /// Lock object that keeps regCallback runs from overlapping, since System.Timers.Timer
        /// raises Elapsed on thread-pool threads.
        /// </summary>
        private static object loctime = new object();
        /// <summary>
        /// Cache of app name and icon keyed by the apk file name without extension, so two apks
        /// with the same file name in different folders share one entry. Every access in this class
        /// locks the dictionary itself.
        /// </summary>
        private static Dictionary<string, Tuple<string, string>> APKIconDic = new Dictionary<string, Tuple<string, string>>();
        /// <summary>
        /// One debounce timer shared by registerHotKey and unregisterHotKey; each call replaces it,
        /// so only the newest one fires.
        /// </summary>
        private static System.Timers.Timer timer;
        /// <summary>
        /// Lazy&lt;T&gt; with its default mode builds exactly one instance, on the first read of
        /// Instance, even when several threads read it at once.
        /// </summary>
        private static readonly Lazy<UIWindow> lazy = new Lazy<UIWindow>(() => new UIWindow());
        public static UIWindow Instance
        {
            get { return lazy.Value; }
        }
        /// <summary>
        /// Read by OpenFile; selectFileSend sets it to true and selectTxt sets it to false just
        /// before the dialog opens.
        /// </summary>
        private bool Multiselect = true;
        private UIWindow()
        {
        }
        /// <summary>
        /// One hotkey request: isAdd true asks for registration and false asks for removal; isMust
        /// registers the key even when the main window is not activated.
        /// </summary>
        public class registerHotKeyModel
        {
            public ModifierKeys keyModifiers { get; set; }
            public Key keys { get; set; }
            public bool isAdd { get; set; }
            public bool isMust { get; set; }
        }
        
        /// <summary>
        /// Marks file sending as no-sleep for the rest of the process and reports success as JSON.
        /// </summary>
        public string setSendFileNoSellp() {
            isNoSellp = true;
            return UICommonResponse.ToJsonResponse(new UIResponse() { Code = UIResponseCode.Success });
        }
        public string setShareBrokenWait(bool _isShareBrokenWait)
        {
            isShareBrokenWait = _isShareBrokenWait;
            return UICommonResponse.ToJsonResponse(new UIResponse() { Code = UIResponseCode.Success });
        }
        /// <summary>
        /// Stores the flag as the string "1" or "0" and saves the setting file at once, so it
        /// survives a restart.
        /// </summary>
        public void setPause(bool _setPause)
        {
            PublicVar.Setting.setPause = _setPause ? "1" : "0";
            PublicVar.SaveSetting();
        }
        public string setNoShowCheckADBDevices()
        {
            // Turns the ADB device check dialog off for this session only; it is not written to
            // the saved settings.
            MainWindow.isShowCheckADBDevices = false;
            return UIResponse.SuccessStr;
        }
        public string setNoCheckNoUnauthorized()
        {
            MainWindow.IsCheckNoUnauthorized = false;
            return UIResponse.SuccessStr;
        }
        public string getEnableAbility() {
            return UICommonResponse.ToJsonResponse(new UIResponse() { Code = UIResponseCode.Success, Data = PublicVar.EnableAbility });
        }
        public class selectTxtModel
        {
            public string text { get; set; }
            public int count { get; set; }
            public string fileName { get; set; }
        }

        public string getListEnable()
        {
            return UICommonResponse.ToJsonResponse(new UIResponse() { Code = UIResponseCode.Success, Data = PublicVar.ListEnable });
        }
        public string getComputerNetwork()
        {
            return UICommonResponse.ToJsonResponse(new UIResponse() { Code = UIResponseCode.Success, Data = Computer.Instance.LanIPV4Block });
        }
        /// <summary>
        /// Replaces both FFmpeg options together, so a caller has to pass the current value of the
        /// one it does not want to change.
        /// </summary>
        public string setFfmpeg(int _ffmpegClearCount, bool _isFfmpegBroken)
        {
            ffmpegClearCount = _ffmpegClearCount;
            isFfmpegBroken = _isFfmpegBroken;
            return UIResponse.SuccessStr;
        }
        /// <summary>
        /// The sound file is resolved under the application folder at tools\message.mp3 and played
        /// through clsMCI on the UI thread; the method returns success without waiting for
        /// playback.
        /// </summary>
        public string vocieShow()
        {
            PublicVar.ThisWin.InvokeOnUiThreadIfRequired(() =>
            {
                clsMCI _clsMCI = new clsMCI() { FileName = Path.Combine(PublicVar.AppPath, "tools\\message.mp3") };
                _clsMCI.play();
            });
            return UIResponse.SuccessStr;
        }
        /// <summary>
        /// Each call turns the small view one step and wraps after four steps, e.g. 3 becomes 4 and
        /// is reset to 0.
        /// </summary>
        public void setRotate()
        {
            CurrentSmallRotate++;
            if (CurrentSmallRotate == 4)
                CurrentSmallRotate = 0;
        }
        /// <summary>
        /// Same four-step cycle as setRotate, applied to the host view counter.
        /// </summary>
        public void setHostRotate()
        {
            CurrentHostRotate++;
            if (CurrentHostRotate == 4)
                CurrentHostRotate = 0;
        }
        public string getNetworkInfo()
        {
            // Only IsNetwork is filled in, from Computer.IsConnected, before the object is
            // returned as JSON.
            NetworkInfo networkInfo = new NetworkInfo();
            networkInfo.IsNetwork = Computer.IsConnected();
            return UICommonResponse.ToJsonResponse(new UIResponse() { Code = UIResponseCode.Success, Data = networkInfo });
        }
        /// <summary>
        /// Maps a setting code to a frame rate. While isChangeSendAllPhoneRefush is set the values
        /// are fixed at 20 for the host and 3 for small views. With a null Setting the switch sees
        /// null and falls to the default (25 for the host, 10 for small views). Host code "3"
        /// returns Maxrefresh_rate, which stays 0 until updateHost sets it.
        /// </summary>
        public static int Getrefresh_rate(bool isHost)
        {
            if (MainWindow.isChangeSendAllPhoneRefush)
            {
                if (isHost)
                    return 20;
                else
                    return 3;
            }
            if (isHost)
            {
                // Host codes: "0" gives 15 fps, "1" gives 25 fps, "2" gives 60 fps, and any
                // unknown code gives 25 fps.
                switch (PublicVar.Setting?.hostrefresh_rate)
                {
                    case "0":
                        return 15;
                    case "1":
                        return 25;
                    case "2":
                        return 60;
                    case "3":
                        return Maxrefresh_rate;
                    default:
                        return 25;
                }
            }
            else
            {
                // Small-view codes step by 5 fps from "0" (5 fps) up to "5" (30 fps); any other
                // code gives 10 fps.
                switch (PublicVar.Setting?.refresh_rate)
                {
                    case "0":
                        return 5;
                    case "1":
                        return 10;
                    case "2":
                        return 15;
                    case "3":
                        return 20;
                    case "4":
                        return 25;
                    case "5":
                        return 30;
                    default:
                        return 10;
                }
            }
        }
        /// <summary>
        /// Maps a setting code to a resolution. It uses the same override flag as Getrefresh_rate,
        /// with fixed values 1080 for the host and 360 for small views. Host codes "2" and "3" both
        /// return Maxhostresolving_power, which starts at 1920 and changes only through updateHost.
        /// </summary>
        public static int Getresolving_power(bool isHost)
        {
            if (MainWindow.isChangeSendAllPhoneRefush)
            {
                if (isHost)
                    return 1080;
                else
                    return 360;
            }
            if (isHost)
            {
                switch (PublicVar.Setting?.hostresolving_power)
                {
                    case "0":
                        return 720;
                    case "1":
                        return 1080;
                    case "2":
                        return Maxhostresolving_power;
                    case "3":
                        return Maxhostresolving_power;
                    default:
                        return 1080;
                }
            }
            else
            {
                switch (PublicVar.Setting?.resolving_power)
                {
                    case "0":
                        return 360;
                    case "1":
                        return 540;
                    case "2":
                        return 720;
                    case "3":
                        return 1080;
                    default:
                        return 360;
                }
            }
        }
        /// <summary>
        /// Derives the bitrate from the resolution code, not from the refresh rate, so changing
        /// hostresolving_power also changes this value. For example, host code "2" gives 7,000,000
        /// and small code "1" gives 4,000,000. Unknown codes fall back to 4,000,000 for the host
        /// and 2,000,000 for small views.
        /// </summary>
        public static int GetBitrate(bool isHost)
        {
            if (MainWindow.isChangeSendAllPhoneRefush)
            {
                if (isHost)
                    return 4000000;
                else
                    return 2000000;
            }
            if (isHost)
            {
                switch (PublicVar.Setting?.hostresolving_power)
                {
                    case "0":
                        return 2000000;
                    case "1":
                        return 4000000;
                    case "2":
                        return 7000000;
                    case "3":
                        return 8000000;
                    default:
                        return 4000000;
                }
            }
            else
            {
                switch (PublicVar.Setting?.resolving_power)
                {
                    case "0":
                        return 2000000;
                    case "1":
                        return 4000000;
                    case "2":
                        return 7000000;
                    case "3":
                        return 8000000;
                    default:
                        return 2000000;
                }
            }
        }
        /// <summary>
        /// Derives the quality from the resolution code, like GetBitrate. The host default (90) is
        /// not the same as the host code "1" value (50), so an unknown or null host code gives 90.
        /// The small-view default is 40, which matches code "0".
        /// </summary>
        public static int GetQuality(bool isHost)
        {
            if (MainWindow.isChangeSendAllPhoneRefush)
            {
                if (isHost)
                    return 50;
                else
                    return 20;
            }
            if (isHost)
            {
                switch (PublicVar.Setting?.hostresolving_power)
                {
                    case "0":
                        return 30;
                    case "1":
                        return 50;
                    case "2":
                        return 90;
                    case "3":
                        return 100;
                    default:
                        return 90;
                }
            }
            else
            {
                switch (PublicVar.Setting?.resolving_power)
                {
                    case "0":
                        return 40;
                    case "1":
                        return 50;
                    case "2":
                        return 90;
                    case "3":
                        return 100;
                    default:
                        return 40;
                }
            }
        }
        /// <summary>
        /// Returns a constant 720 whatever the settings are.
        /// </summary>
        public static int GetTemp360Par()
        {
            return 720;
        }
        /// <summary>
        /// Filled by updateHost. Until then, host refresh code "3" yields 0, which setSetting
        /// replaces with 60 before it divides by it.
        /// </summary>
        public static int Maxrefresh_rate = 0;
        public static int Maxhostresolving_power = 1920;
        /// <summary>
        /// The port is stored as a string in the shared settings and saved immediately; setSetting
        /// with key adbserviceport writes the same field.
        /// </summary>
        public string setAdbServicePort(int port)
        {
            PublicVar.Setting.adbServicePort = port.ToString();
            PublicVar.SaveSetting();
            return UIResponse.SuccessStr;
        }
        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern int MoveWindow(IntPtr hWnd, int x, int y, int nWidth, int nHeight, bool bRepaint);

        /// <summary>
        /// Layout used by FlashWindowEx. Its fields keep the Win32 order, and cbSize must hold the
        /// structure's unmanaged size or the call is rejected.
        /// </summary>
        public struct FLASHWINFO
        {
            public uint cbSize;
            public IntPtr hwnd;
            public uint dwFlags;
            public uint uCount;
            public uint dwTimeout;
        }
        public const uint FLASHW_STOP = 0;
        public const uint FLASHW_CAPTION = 1;
        public const uint FLASHW_TRAY = 2;
        public const uint FLASHW_ALL = (FLASHW_CAPTION | FLASHW_TRAY);
        public const uint FLASHW_TIMER = 4;
        /// <summary>
        /// The value 12 is FLASHW_TIMERNOFG from the Win32 API; it keeps flashing until the window
        /// comes to the foreground.
        /// </summary>
        public const uint FLASHW_TIMERNOFG = 12;
        [DllImport("user32.dll")]
        public static extern bool FlashWindowEx(ref FLASHWINFO pwfi);
        /// <summary>
        /// Runs on the UI thread: it can minimize the main window first and then flash its taskbar
        /// button. The method returns success right away, whatever the flash call returns.
        /// </summary>
        public string flash(bool ismin)
        {
            PublicVar.ThisWin.InvokeOnUiThreadIfRequired(() =>
            {
                if (ismin)
                {
                    PublicVar.ThisWin.WindowState = WindowState.Minimized;
                }
                FLASHWINFO fInfo = new UIWindow.FLASHWINFO();
                // Marshal.SizeOf gives the unmanaged size of the struct, which Windows checks
                // against cbSize.
                fInfo.cbSize = Convert.ToUInt32(Marshal.SizeOf(fInfo));
                fInfo.hwnd = PublicVar.ThisWinHandle;
                // TRAY together with TIMERNOFG flashes only the taskbar button and keeps flashing
                // until the user brings the window forward. uCount set to the maximum and
                // dwTimeout 0 (the default blink rate) mean the flashing does not stop on a count.
                fInfo.dwFlags = FLASHW_TRAY | FLASHW_TIMERNOFG;
                fInfo.uCount = uint.MaxValue;
                fInfo.dwTimeout = 0;
                FlashWindowEx(ref fInfo);
            });
            return UIResponse.SuccessStr;
        }

        public string copyText(string text)
        {
            // The WPF clipboard has to be used from the UI thread. Any exception from
            // SetDataObject, such as the clipboard being held open by another process, is
            // swallowed, and success is still returned.
            PublicVar.ThisWin.InvokeOnUiThreadIfRequired(() => { try { System.Windows.Clipboard.SetDataObject(text); } catch (Exception) { } });
            return UIResponse.SuccessStr;
        }

        public void checkPing(bool _isCheckPing)
        {
            isCheckPing = _isCheckPing;
        }
        public void openBrowserUrl(string url)
        {
            try
            {
                // A null or empty URL is ignored. UseShellExecute lets the shell open the URL with
                // the default handler, and any launch error is swallowed.
                if (!string.IsNullOrEmpty(url))
                {
                    Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Turns each AVHWDeviceType value in the helper's decoder table into its enum name, e.g. a
        /// D3D11VA value becomes "D3D11VA". The list follows the table's value order.
        /// </summary>
        public List<string> getAvailableHWDecoders()
        {
            List<string> list = new List<string>();
            foreach (var arg in FFmpegBinariesHelper.availableHWDecoders.Values)
            {
                string typeName = Enum.GetName(typeof(AVHWDeviceType), arg);
                list.Add(typeName);
            }
            return list;
        }

        /// <summary>
        /// Returns 0 while the latest version is unknown (null or empty), 1 when the running
        /// version equals it, and 2 when they differ.
        /// </summary>
        public string getIsUpdate()
        {
            int isUpdate = 0;
            if (!string.IsNullOrEmpty(PublicVar.Latest))
            {
                if (PublicVar.Version == PublicVar.Latest)
                {
                    isUpdate = 1;
                }
                else
                {
                    isUpdate = 2;
                }
            }
            return UICommonResponse.ToJsonResponse(new UIResponse() { Code = UIResponseCode.Success, Data = isUpdate });
        }

        public string autoInstallVaildName(bool isCheck)
        {
            isAutoInstallVaildName = isCheck;
            return UICommonResponse.ToJsonResponse(new UIResponse() { Code = UIResponseCode.Success });
        }

        public string getSetting()
        {
            return UICommonResponse.ToJsonResponse(new UIResponse() { Code = UIResponseCode.Success, Data = PublicVar.Setting });
        }
        /// <summary>
        /// Converts a small-view refresh code into a frame interval in milliseconds. For example,
        /// "2" gives 25 fps and 1000 / 25 = 40 ms, while an unknown code gives 20 fps and 50 ms.
        /// This table differs from the small-view table in Getrefresh_rate, e.g. "0" is 15 here but
        /// 5 there.
        /// </summary>
        public void SetRate(string value)
        {
            int refresh_rate;
            switch (value)
            {
                case "0":
                    refresh_rate = 15;
                    break;
                case "1":
                    refresh_rate = 20;
                    break;
                case "2":
                    refresh_rate = 25;
                    break;
                case "3":
                    refresh_rate = 30;
                    break;
                case "4":
                    refresh_rate = 35;
                    break;
                case "5":
                    refresh_rate = 40;
                    break;
                default:
                    refresh_rate = 20;
                    break;
            }
            MainWindow.SmallRreshRateInterval = 1000 / refresh_rate;
        }
        /// <summary>
        /// Applies one setting by name. The key is lower-cased, so matching ignores case, and a
        /// null key throws. An unknown key, or a null PublicVar.Setting, returns a Failed response
        /// without saving anything. Every accepted key leads to an IME update on the windows and a
        /// save, plus a refresh when a stream setting changed.
        /// </summary>
        public string setSetting(string key, string value)
        {
            Console.WriteLine("-----------" + key + "," + value);
            var _setting = PublicVar.Setting;
            if (_setting != null)
            {
                // isRefush is raised only when a small-view rate or resolution really changes
                // value, and ishostsrrtfail only when a host rate, resolution or quality changes.
                // Setting a value equal to the current one triggers neither.
                bool isRefush = false;
                bool ishostsrrtfail = false;
                switch (key.ToLower())
                {
                    case "refresh_rate":
                        if (_setting.refresh_rate != value)
                        {
                            _setting.refresh_rate = value;
                            isRefush = true;
                            // The new small-view interval takes effect at once; the devices are
                            // refreshed later, after the save.
                            SetRate(value);
                        }
                        break;
                    case "resolving_power":
                        if (_setting.resolving_power != value)
                        {
                            _setting.resolving_power = value;
                            isRefush = true;
                        }
                        break;
                    case "hostrefresh_rate":
                        if (_setting.hostrefresh_rate != value)
                        {
                            _setting.hostrefresh_rate = value;
                            ishostsrrtfail = true;
                            // Repeats the host table of Getrefresh_rate to set the host frame
                            // interval. If code "3" arrives while Maxrefresh_rate is still 0, the
                            // rate becomes 60 so the division below cannot divide by zero. For
                            // example, "1" gives 1000 / 25 = 40 ms, and that fallback gives 1000 /
                            // 60 = 16 ms with integer division.
                            var _refresh_rate = 10;
                            switch (value)
                            {
                                case "0":
                                    _refresh_rate = 15;
                                    break;
                                case "1":
                                    _refresh_rate = 25;
                                    break;
                                case "2":
                                    _refresh_rate = 60;
                                    break;
                                case "3":
                                    _refresh_rate = Maxrefresh_rate;
                                    break;
                                default:
                                    _refresh_rate = 25;
                                    break;
                            }
                            if (_refresh_rate == 0)
                                _refresh_rate = 60;
                            MainWindow.HostRreshRateInterval = 1000 / _refresh_rate;
                        }
                        break;
                    case "hostresolving_power":
                        if (_setting.hostresolving_power != value)
                        {
                            _setting.hostresolving_power = value;
                            ishostsrrtfail = true;
                        }
                        break;
                    case "hostquality":
                        if (_setting.hostquality != value)
                        {
                            _setting.hostquality = value;
                            ishostsrrtfail = true;
                        }
                        break;
                    case "hostsize":
                        // Commas become dots so a decimal typed with a comma separator is stored
                        // in one form, e.g. "1,5" is saved as "1.5". The size key below is handled
                        // the same way.
                        _setting.hostsize = value.Replace(",", ".");
                        break;
                    case "host_display_mode":
                        _setting.host_display_mode = value;
                        break;
                    case "proportion":
                        _setting.proportion = value;
                        break;
                    case "display_count":
                        _setting.display_count = value;
                        break;
                    case "image_save_path":
                        _setting.image_save_path = value;
                        break;
                    case "screencap_save_path":
                        _setting.screencap_save_path = value;
                        break;
                    case "isautostart":
                        _setting.isAutoStart = value;
                        break;
                    case "playdevicesound":
                        _setting.playDeviceSound = value;
                        break;
                    case "isreceivepc":
                        _setting.isReceivePC = value;
                        break;
                    case "taskbar":
                        _setting.taskbar = value;
                        break;
                    case "language":
                        _setting.language = value;
                        break;
                    case "ismsgprompt":
                        _setting.isMsgPrompt = value;
                        break;
                    case "bosskey":
                        _setting.bosskey = value;
                        break;
                    case "back":
                        _setting.back = value;
                        break;
                    case "home":
                        _setting.home = value;
                        break;
                    case "appoverview":
                        _setting.appOverview = value;
                        break;
                    case "swipeleft":
                        _setting.swipeLeft = value;
                        break;
                    case "swiperight":
                        _setting.swipeRight = value;
                        break;
                    case "swipeup":
                        _setting.swipeUp = value;
                        break;
                    case "updatelater":
                        _setting.updateLater = value;
                        break;
                    case "updatelaterinfo":
                        _setting.updateLaterInfo = value;
                        break;
                    case "swipedwn":
                        _setting.swipeDwn = value;
                        break;
                    case "setcloudissync":
                        _setting.setCloudIsSync = value;
                        break;
                    case "deviceinfo":
                        _setting.deviceInfo = value;
                        break;
                    case "otginfo":
                        _setting.otgInfo = value;
                        break;
                    case "adbinfo":
                        _setting.adbInfo = value;
                        break;
                    case "autoinstallapk":
                        _setting.autoInstallAPK = value;
                        break;
                    case "autochangeotg":
                        _setting.autoChangeOtg = value;
                        break;
                    case "size":
                        _setting.size = value.Replace(",", ".");
                        break;
                    case "singlecontrol":
                        _setting.singleControl = value;
                        break;
                    case "adbhistory":
                        _setting.adbhistory = value;
                        break;
                    case "isvoicetips":
                        _setting.isVoiceTips = value;
                        UIMasterControl.Instance.SetIsVoiceTips(value);
                        break;
                    case "isautostopscreen":
                        _setting.isAutoStopScreen = value;
                        break;
                    case "isdeepcolor":
                        _setting.isDeepColor = value;
                        break;
                    case "iskeyboardsyn":
                        _setting.isKeyboardSyn = value;
                        break;
                    case "ismousesyn":
                        _setting.isMouseSyn = value;
                        break;
                    case "iseventdelay":
                        _setting.isEventDelay = value;
                        break;
                    case "iseventrandom":
                        _setting.isEventRandom = value;
                        break;
                    case "delaymillisecond":
                        _setting.delayMilliSecond = value;
                        break;
                    case "currentculture":
                        _setting.currentCulture = value;
                        break;
                    case "stayawake":
                        _setting.stayAwake = value;
                        break;
                    case "isrightbutton":
                        _setting.isRightButton = value;
                        break;
                    case "isoldinput":
                        _setting.isOldInPut = value;
                        break;
                    case "isuseime":
                        // Only a real change restarts the keyboard service on each connected
                        // phone, one after another on a background task. The response does not
                        // wait for it, and errors from that task are not observed here.
                        if (_setting.isUseIme != value)
                        {
                            Task.Run(async () =>
                            {
                                foreach (PhoneControl item in UIMasterControl.devicePhoneDic.Values)
                                {
                                    await item.StartKeyboardServices(value);
                                }
                            });
                        }
                        _setting.isUseIme = value;
                        break;
                    case "isbgr":
                        _setting.isBGR = value;
                        break;
                    case "iscontrolsmall":
                        _setting.isControlSmall = value;
                        break;
                    case "isstarthard":
                        _setting.isStartHard = value;
                        break;
                    case "hardwaredecoderindex":
                        _setting.hardwareDecoderIndex = value;
                        break;
                    case "videocodec":
                        _setting.videoCodec = value;
                        break;
                    case "isaudio":
                        _setting.isAudio = value;
                        break;
                    case "entersend":
                        _setting.enterSend = value;
                        break;
                    case "startsmallcontrol":
                        _setting.startSmallControl = value;
                        break;
                    case "isuigpusrrtfail":
                        _setting.isUIGpuSrrtFail = value;
                        break;
                    case "adbserviceport":
                        _setting.adbServicePort = value;
                        break;
                    case "syncrotation":
                        _setting.syncRotation = value;
                        break;
                    case "hosttaskbarlist":
                        _setting.hostTaskbarList = value;
                        break;
                    case "toolboxinfo":
                        _setting.toolboxInfo = value;
                        break;
                    case "myhostkey":
                        _setting.MyHostKey = value;
                        break;
                    case "showdisconnecteddevice":
                        _setting.ShowDisconnectedDevice = value;
                        break;
                    case "h265maxcount":
                        _setting.h265MaxCount = value;
                        break;
                    case "orientationadb":
                        _setting.OrientationAdb = value;
                        break;
                    case "inputforminfo":
                        _setting.InputFormInfo = value;
                        break;
                    case "isclearupscrcpy":
                        _setting.isClearUpScrcpy = value;
                        break;
                    case "quicktask":
                        _setting.quickTask = value;
                        break;
                    case "istrun":
                        _setting.isTrun = value;
                        break;
                    case "speechcraftinfo":
                        _setting.speechcraftInfo = value;
                        break;
                    case "speechcraftinhost":
                        _setting.speechcraftInHost = value;
                        break;
                    case "reallatest":
                        _setting.realLatest = value;
                        break;
                    case "uiinfo":
                        _setting.uiInfo = value;
                        break;
                    case "batchinputseparatorrecord":
                        _setting.batchInputSeparatorRecord = value;
                        break;
                    case "myhotkey":
                        _setting.MyHotKey = value;
                        break;
                    case "myhotkey2":
                        _setting.MyHotKey2 = value;
                        break;
                    case "ishideleft":
                        _setting.isHideLeft = value;
                        break;
                    case "isgroupmovedelete":
                        _setting.isGroupMoveDelete = value;
                        break;
                    case "isdeviceidkey":
                        _setting.isDeviceIdKey = value;
                        break;
                    case "filesavepath":
                        _setting.fileSavePath = value;
                        break;
                    case "isimgdcimpath":
                        _setting.isImgDCIMPath = value;
                        break;
                    case "isfollowmain":
                        _setting.isFollowMain = value;
                        break;
                    case "ispanelright":
                        _setting.isPanelRight = value;
                        break;
                    case "showpopup":
                        _setting.showPopup = value;
                        break;
                    case "showinfobartip":
                        _setting.showInfoBarTip = value;
                        break;
                    case "showinstallapptip":
                        _setting.showInstallAppTip = value;
                        break;
                    case "noallowdeviceids":
                        _setting.noAllowDeviceIds = value;
                        break;
                    case "isshowbookmark":
                        _setting.isShowBookMark = value;
                        break;
                    case "isshowname":
                        _setting.isShowName = value;
                        break;
                    case "isshowno":
                        _setting.isShowNo = value;
                        break;
                    case "isshowsmallbutton":
                        _setting.isShowSmallButton = value;
                        break;
                    case "smallrationheight":
                        _setting.smallRationHeight = value;
                        break;
                    case "ismainhd":
                        _setting.isMainHD = value;
                        break;
                    case "isshowbuttontask":
                        _setting.isShowButtonTask = value;
                        break;
                    case "istopmostmain":
                        _setting.isTopMostMain = value;
                        break;
                    case "isstartadbaddress":
                        _setting.isStartAdbAddress = value;
                        break;
                    case "startadbaddress":
                        _setting.startAdbAddress = value;
                        break;
                    case "unselectgroupturnon":
                        _setting.unSelectGroupTurnOn = value;
                        break;
                    case "startadbserverport":
                        _setting.StartAdbServerPort = value;
                        break;
                    case "isstartadbserverport":
                        _setting.IsStartAdbServerPort = value;
                        break;
                    case "isautopastefile":
                        _setting.IsAutoPasteFile = value;
                        break;
                    case "issmallspeed":
                        _setting.isSmallSpeed = value;
                        break;
                    case "issmallfps":
                        _setting.isSmallFps = value;
                        break;
                    case "autoscreenorientation":
                        _setting.autoScreenOrientation = value;
                        break;
                    default:
                        return UICommonResponse.ToJsonResponse(new UIResponse() { Code = UIResponseCode.Failed });
                }
                // Runs for every accepted key, not only isuseime. A value of "2" turns IME mode on
                // for the main window and each host device window, and any other value, including
                // null, turns it off.
                if (!string.IsNullOrEmpty(_setting.isUseIme) && _setting.isUseIme == "2")
                {
                    PublicVar.ThisWin?.setTextBoxImeMode(true);
                    foreach (var item in PublicVar.HostDeviceWindowDic.Values)
                    {
                        item.setTextBoxImeMode(true);
                    }
                }
                else
                {
                    PublicVar.ThisWin?.setTextBoxImeMode(false);
                    foreach (var item in PublicVar.HostDeviceWindowDic.Values)
                    {
                        item.setTextBoxImeMode(false);
                    }
                }
                // The setting file is saved before the refresh calls, so devices that reconnect
                // after SendAllPhoneRefush or SetHostSetting read values that are already stored.
                PublicVar.SaveSetting();
                if (isRefush)
                    UIMasterControl.SendAllPhoneRefush(true);
                if (ishostsrrtfail)
                    UIMasterControl.SetHostSetting();
                 return UIResponse.SuccessStr;
            }
            return UICommonResponse.ToJsonResponse(new UIResponse() { Code = UIResponseCode.Failed });
        }
        /// <summary>
        /// Records the request in place of any pending one for the same id and restarts the
        /// one-second one-shot timer. Several quick calls therefore collapse into a single
        /// regCallback run. The method returns before any hotkey is actually registered.
        /// </summary>
        public string registerHotKey(ModifierKeys keyModifiers, Key keys, int hotKey, bool isMust = false)
        {
            Console.WriteLine($"-----------registerHotKey--------{keyModifiers}, {keys}, {hotKey}---------");
            // Removing and then adding replaces a pending entry for this id, so only the newest
            // request for each id is kept.
            currentHotKeyDic.TryRemove(hotKey, out var registerHotKeyModel);
            currentHotKeyDic.TryAdd(hotKey, new registerHotKeyModel { isAdd = true, keyModifiers = keyModifiers, keys = keys, isMust = isMust });
            // The old timer's handler is detached and the timer closed, so a timer that was about
            // to fire cannot run regCallback a second time.
            if (timer != null)
            {
                timer.Elapsed -= regCallback;
                timer.Stop();
                timer.Close();
            }
            timer = new System.Timers.Timer();
            timer = new System.Timers.Timer(1000);
            timer.Elapsed += regCallback;
            timer.AutoReset = false;//设置是否循环执行  false执行一次
            timer.Enabled = true;   //是否触发Elapsed事件
            timer.Start();
            return UIResponse.SuccessStr;
        }
        /// <summary>
        /// Reconciles the requested hotkeys with the applied ones in two passes. The first
        /// unregisters ids marked for removal that are present in HotKeyDic; the second registers
        /// ids that are new or whose keys changed. currentHotKeyDic is never cleared, so each run
        /// walks every entry, and entries that already match HotKeyDic are skipped. For example, id
        /// 5 moving from Ctrl+F to Ctrl+G is removed and then registered again.
        /// </summary>
        private static void regCallback(object sender, ElapsedEventArgs e)
        {
            lock (loctime)
            {
                Console.WriteLine($"-------regCallback---------------");
                foreach (var item in currentHotKeyDic)
                {
                    if (!item.Value.isAdd)
                    {
                        if (HotKeyDic.TryRemove(item.Key, out var registerHotKeyModel))
                        {
                            // Win32 hotkeys belong to the main window handle, so registering and
                            // unregistering go through the UI thread.
                            PublicVar.ThisWin.InvokeOnUiThreadIfRequired(() => { HotKey.UnregisterHotKey(PublicVar.ThisWinHandle, item.Key); });
                        }
                    }
                }
                foreach (var item in currentHotKeyDic)
                {
                    if (item.Value.isAdd)
                    {
                        bool isAdd = false;
                        bool isRemove = false;
                        if (HotKeyDic.TryGetValue(item.Key, out var registerHotKeyModel))
                        {
                            // A stored entry with different keys or modifiers counts as a change:
                            // it is dropped from HotKeyDic and marked for removal and
                            // re-registration.
                            if (registerHotKeyModel.keys != item.Value.keys || registerHotKeyModel.keyModifiers != item.Value.keyModifiers)
                            {
                                isAdd = true;
                                isRemove = true;
                                HotKeyDic.TryRemove(item.Key, out registerHotKeyModel);
                            }
                        }
                        else
                        {
                            isAdd = true;
                        }
                        if (isAdd)
                        {
                            // Only the modifier sets listed below are mapped. mod starts at None
                            // and the switch has no default, so any other set, such as
                            // Ctrl+Alt+Shift, is registered with no modifier.
                            var mod = HotKey.KeyModifiers.None;
                            switch (item.Value.keyModifiers)
                            {
                                case ModifierKeys.Control:
                                    mod = HotKey.KeyModifiers.Ctrl;
                                    break;
                                case ModifierKeys.Shift:
                                    mod = HotKey.KeyModifiers.Shift;
                                    break;
                                case ModifierKeys.Alt:
                                    mod = HotKey.KeyModifiers.Alt;
                                    break;
                                case ModifierKeys.Control | ModifierKeys.Shift:
                                    mod = HotKey.KeyModifiers.CtrlShift;
                                    break;
                                case ModifierKeys.Alt | ModifierKeys.Control:
                                    mod = HotKey.KeyModifiers.AltCtrl;
                                    break;
                                case ModifierKeys.Alt | ModifierKeys.Shift:
                                    mod = HotKey.KeyModifiers.AltShift;
                                    break;
                                case ModifierKeys.None:
                                    mod = HotKey.KeyModifiers.None;
                                    break;
                            }
                            PublicVar.ThisWin.InvokeOnUiThreadIfRequired(() =>
                            {
                                // isMust registers without checking the window or unregistering
                                // first. Other keys are registered only while the main window is
                                // activated, and only in that branch is the old registration
                                // removed first.
                                if (item.Value.isMust)
                                {
                                    HotKey.RegisterHotKey(PublicVar.ThisWinHandle, item.Key, mod, item.Value.keys);
                                }
                                else if (PublicVar.ThisWin != null && PublicVar.ThisWin.CheckIsActivated())
                                {
                                    if (isRemove)
                                    {
                                        HotKey.UnregisterHotKey(PublicVar.ThisWinHandle, item.Key);
                                    }
                                    HotKey.RegisterHotKey(PublicVar.ThisWinHandle, item.Key, mod, item.Value.keys);
                                }
                            });
                            // HotKeyDic is updated here whichever branch the UI-thread action
                            // takes, so a later run treats this id as applied. The stored copy
                            // leaves isMust at its default.
                            HotKeyDic.TryAdd(item.Key, new registerHotKeyModel { isAdd = true, keyModifiers = item.Value.keyModifiers, keys = item.Value.keys });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Queues a removal marker for the id and restarts the same debounce timer. regCallback
        /// unregisters the key only if HotKeyDic holds it.
        /// </summary>
        public string unregisterHotKey(int hotKey)
        {
            Console.WriteLine($"-------------unregisterHotKey------{hotKey},---------");
            currentHotKeyDic.TryRemove(hotKey, out var registerHotKeyModel);
            currentHotKeyDic.TryAdd(hotKey, new registerHotKeyModel { isAdd = false });
            if (timer != null)
            {
                timer.Elapsed -= regCallback;
                timer.Stop();
                timer.Close();
            }
            timer = new System.Timers.Timer();
            timer = new System.Timers.Timer(1000);
            timer.Elapsed += regCallback;
            timer.AutoReset = false;//设置是否循环执行  false执行一次
            timer.Enabled = true;   //是否触发Elapsed事件
            timer.Start();
            return UIResponse.SuccessStr;
        }

        /// <summary>
        /// Closes the main window on the UI thread and returns a TokenError response whose message
        /// asks the user to log in again.
        /// </summary>
        public string exit()
        {
            PublicVar.ThisWin.InvokeOnUiThreadIfRequired(() =>
            {
                PublicVar.ThisWin.Close();
            });
            return UICommonResponse.ToJsonResponse(new UIResponse() { Code = UIResponseCode.TokenError, Message = "请重新登录" });
        }

        /// <summary>
        /// Runs on the UI thread in this order: unregister the wait handle, dispose
        /// App.ProgramStarted, wait for the session to stop, launch a new copy from the entry
        /// assembly's path, then shut down. Kill ends the current process even if Shutdown leaves
        /// something running.
        /// </summary>
        public void restart()
        {
            PublicVar.ThisWin.InvokeOnUiThreadIfRequired(async () =>
            {
                PublicVar.ThisWin.unRegisteredWaitHandle();
                App.ProgramStarted.Dispose();
                await Session.Stop();
                Process.Start(System.Windows.Application.ResourceAssembly.Location);
                System.Windows.Application.Current.Shutdown();
                Process.GetCurrentProcess().Kill();
            });
        }

        /// <summary>
        /// The first argument becomes MinCpu and the second MaxCpu; they are stored on MainWindow
        /// without checking that min is not above max.
        /// </summary>
        public string updateCpu(int minx, int max)
        {
            MainWindow.MaxCpu = max;
            MainWindow.MinCpu = minx;
            return UIResponse.SuccessStr;
        }

        /// <summary>
        /// Sets the limits used by host refresh code "3" and host resolution codes "2" and "3" in
        /// the Get methods above.
        /// </summary>
        public string updateHost(int maxrefresh_rate, int maxhostresolving_power)
        {
            Maxrefresh_rate = maxrefresh_rate;
            Maxhostresolving_power = maxhostresolving_power;
            return UIResponse.SuccessStr;
        }

        /// <summary>
        /// Shows a folder picker, not a file picker, despite the method name. The start folder is
        /// applied only when it exists, Description is not used, and an empty string is returned on
        /// cancel.
        /// </summary>
        public string openFile(string openPathDefaul, string Description)
        {
            string path = "";
            FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog();
            if (!string.IsNullOrEmpty(openPathDefaul)) { 
                if(Directory.Exists(openPathDefaul))
                    folderBrowserDialog.InitialDirectory = openPathDefaul;
            }
            if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                path = folderBrowserDialog.SelectedPath;
            }
            folderBrowserDialog.Dispose();
            return path;
        }
        /// <summary>
        /// Working state shared by the file pickers: each public selector resets ret and sets
        /// filter before OpenFile fills them, so the list belongs to the most recent call.
        /// </summary>
        private List<FileInfoModel> ret = new List<FileInfoModel>();
        private Thread openThread;
        private string filter;
        /// <summary>
        /// Opens a multi-select file dialog. When isDecodeApk is set and no more than maxLenght
        /// files were chosen, it decodes apks that are not yet cached. It then polls at most 50
        /// times with 100 ms sleeps (about 5 seconds) until every distinct name is cached, and
        /// copies name and icon onto the items. Items still missing from the cache keep no APK
        /// data, and the calling thread blocks during the polling.
        /// </summary>
        public List<FileInfoModel> selectFileSend(string filter, string title, bool isDecodeApk = false, int maxLenght = 10)
        {
            ret = new List<FileInfoModel>();
            this.filter = filter;
            Multiselect = true;
            OpenFile(title);
            if (isDecodeApk && ret.Count <= maxLenght)
            {
                foreach (var item in ret)
                {
                    string apkName = Path.GetFileNameWithoutExtension(item.FileName);
                    bool isCached;
                    lock (APKIconDic) { isCached = APKIconDic.ContainsKey(apkName); }
                    if (isCached)
                    {
                        continue;
                    }
                    // The decoder's InfoParsedEvent feeds APKIconDic through apkDecoderInfoParsed,
                    // which the polling loop below waits on.
                    ApkDecoder apkDecoder = new ApkDecoder(item.FileName);
                    apkDecoder.InfoParsedEvent += apkDecoderInfoParsed;
                    apkDecoder.AaptNotFoundEvent += apkDecoder_AaptNotFound;
                }
                // Distinct keeps two selected files with the same name from being counted twice,
                // matching the count compare in ContainsAllApkNames.
                var listnames = ret.Select(x=> Path.GetFileNameWithoutExtension(x.FileName)).Distinct().ToList();
                int i = 0;
                // The loop stops early once every name is cached. apkDecoderInfoParsed caches only
                // apks with an icon, so one apk without an icon makes the loop run the full 50
                // rounds.
                while (!ContainsAllApkNames(listnames) && i < 50)
                {
                    i++;
                    Thread.Sleep(100);
                }
                foreach (var item in ret)
                {
                    string apkName = Path.GetFileNameWithoutExtension(item.FileName);
                    lock (APKIconDic)
                    {
                        if (APKIconDic.ContainsKey(apkName))
                        {
                            item.APKName = APKIconDic[apkName].Item1;
                            item.APKIcon = APKIconDic[apkName].Item2;
                        }
                    }
                }
            }
            return this.ret;
        }
        /// <summary>
        /// Opens a single-select dialog, reads the chosen file as UTF-8 and counts lines by
        /// splitting on CRLF. For example, "a\r\nb" counts 2, while a file with LF-only endings or
        /// an empty file counts 1. Cancelling returns Failed.
        /// </summary>
        public string selectTxt(string filter)
        {
            ret = new List<FileInfoModel>();
            this.filter = filter;
            Multiselect = false;
            OpenFile();
            foreach (var item in ret)
            {
                var text = File.ReadAllText(item.FileName, Encoding.UTF8);
                string[] lines = text.Split(new string[] { "\r\n" }, StringSplitOptions.None);
                return UICommonResponse.ToJsonResponse(new UIResponse() { Code = UIResponseCode.Success, Data = new selectTxtModel { count = lines.Length, text = text, fileName = item.FileName } });
            }
            return UICommonResponse.ToJsonResponse(new UIResponse() { Code = UIResponseCode.Failed });
        }
        public string openFileTxt(string path)
        {
            // Opens the given path in Notepad; the path is not checked, and success is returned
            // whether or not the file exists.
            Process.Start("notepad.exe", path);
            return UIResponse.SuccessStr;
        }
        /// <summary>
        /// Uses the filter and Multiselect fields set by the caller and appends one entry per
        /// chosen file, with its size in bytes read from disk. Cancelling adds nothing, so ret
        /// stays empty.
        /// </summary>
        private void OpenFile(string title = "")
        {
            OpenFileDialog fileDialog = new OpenFileDialog { Filter = filter, Multiselect = Multiselect };
            if (!string.IsNullOrEmpty(title))
                fileDialog.Title = title;
            if (fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                foreach (var fileName in fileDialog.FileNames)
                {
                    long length = new FileInfo(fileName).Length;
                    ret.Add(new FileInfoModel() { FileName = fileName, Lenght = length });
                }
            }

            fileDialog.Dispose();
        }
        /// <summary>
        /// Reports straight away through APIAdapter when the apk name is cached. Otherwise it
        /// starts a decoder and returns success before parsing finishes. The parse result only goes
        /// into the cache through apkDecoderInfoParsed, so a later call with the same name reports
        /// it.
        /// </summary>
        public string decodeApk(string apkPath)
        {
            if(!File.Exists(apkPath))
            {
                return UICommonResponse.ToJsonResponse(new UIResponse() { Code = UIResponseCode.Failed, Data = "apkPath no fild" });
            }
            string apkName = Path.GetFileNameWithoutExtension(apkPath);
            Tuple<string, string> cachedInfo;
            bool isCached;
            lock (APKIconDic) { isCached = APKIconDic.TryGetValue(apkName, out cachedInfo); }
            if (isCached)
            {
                APIAdapter.ApkDecoderInfoParsed(apkName, cachedInfo.Item1, cachedInfo.Item2);
                return UIResponse.SuccessStr;
            }
            ApkDecoder apkDecoder = new ApkDecoder(apkPath);
            apkDecoder.InfoParsedEvent += apkDecoderInfoParsed;
            apkDecoder.AaptNotFoundEvent += apkDecoder_AaptNotFound;
            return UIResponse.SuccessStr;
        }
        private void apkDecoderInfoParsed(ApkDecoder apkDecoder)
        {
            // Results without an icon are not cached. The first result stored for a name wins, so
            // later decodes of another apk with the same file name do not replace it.
            if (!string.IsNullOrEmpty(apkDecoder.AppIcon))
            {
                string apkName = Path.GetFileNameWithoutExtension(apkDecoder.ApkPath);
                lock (APKIconDic)
                {
                    if (!APKIconDic.ContainsKey(apkName))
                    {
                        APKIconDic.Add(apkName, new Tuple<string, string>(apkDecoder.AppName, apkDecoder.AppIcon));
                    }
                }
            }
        }
        private void apkDecoder_AaptNotFound()
        {
        }
        /// <summary>
        /// Counts the cache keys found in the list and compares that count with the list length, so
        /// it is true only when every distinct name is cached. For example, names {a, b} against
        /// cache keys {a, c} give 1 against 2, so the result is false.
        /// </summary>
        private static bool ContainsAllApkNames(List<string> listnames)
        {
            lock (APKIconDic)
            {
                return APKIconDic.Keys.Where(X => listnames.Contains(X)).Count() == listnames.Count;
            }
        }
        public UIResponse openFilePath(string openFolderPath)
        {
            // Explorer opens only an existing, non-empty folder path; anything else returns Failed
            // with a short message.
            if (!string.IsNullOrEmpty(openFolderPath) && Directory.Exists(openFolderPath))
            {
                Process.Start("explorer.exe", openFolderPath);
                return UIResponse.SuccessModel;
            }
            return new UIResponse() { Code = UIResponseCode.Failed, Message = "openFolderPath fail" };
        }
        /// <summary>
        /// Handle of the running FFmpeg recorder; it is non-null from a successful startRecord
        /// until stopRecord clears it.
        /// </summary>
        private Process recordProcess;
        public UIResponse startRecord()
        {
            // A recording already running goes on; stopRecord ends it.
            if (recordProcess != null && !recordProcess.HasExited)
            {
                return new UIResponse() { Code = UIResponseCode.Success };
            }
            // With no save path configured, a ScreencapSave folder under the application base
            // directory is used and written into the saved settings.
            if (string.IsNullOrEmpty(PublicVar.Setting.screencap_save_path))
            {
                PublicVar.Setting.screencap_save_path = AppDomain.CurrentDomain.BaseDirectory + "ScreencapSave";
                PublicVar.SaveSetting();

            }
            // Recordings go into one subfolder per day. Time parts in the file name use dots
            // because Windows file names cannot contain colons, e.g. 2024-01-02 13.45.07.mp4.
            string path = Path.Combine(PublicVar.Setting.screencap_save_path, DateTime.Now.ToString("yyyy-MM-dd"));
            // 如果路径不存在
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            string filename = path + "/" + DateTime.Now.ToString("yyyy-MM-dd HH.mm.ss") + ".mp4";
            try
            {
                // FFmpeg records the desktop (gdigrab) into the file: tools\ffmpeg.exe, else ffmpeg on PATH.
                string ffmpegPath = Path.Combine(PublicVar.AppPath, "tools", "ffmpeg.exe");
                // Standard input is redirected so stopRecord can send the quit key, and that
                // redirect needs UseShellExecute off. The arguments capture the whole desktop at
                // 30 fps into MPEG-4 video with quantizer 5.
                recordProcess = Process.Start(new ProcessStartInfo(File.Exists(ffmpegPath) ? ffmpegPath : "ffmpeg", $"-f gdigrab -framerate 30 -i desktop -c:v mpeg4 -q:v 5 \"{filename}\"")
                {
                    UseShellExecute = false,
                    RedirectStandardInput = true,
                    CreateNoWindow = true
                });
                return new UIResponse() { Code = UIResponseCode.Success };

            }
            catch (Exception ex)
            {
                // Start failures are logged and their message is returned in Data; recordProcess
                // keeps its previous value.
                FlashLogger.Error("2" + ex.Message, ex);
                return new UIResponse() { Code = UIResponseCode.Failed, Data = ex.Message };
            }

        }
        public UIResponse stopRecord()
        {
            if (recordProcess != null)
            {
                try
                {
                    // "q" on stdin makes FFmpeg stop and write the end of the mp4.
                    if (!recordProcess.HasExited)
                    {
                        recordProcess.StandardInput.Write("q");
                        recordProcess.StandardInput.Flush();
                        // Waits up to 10 seconds for FFmpeg to finish the file and kills it after
                        // that, which can leave the mp4 unfinished.
                        if (!recordProcess.WaitForExit(10000))
                        {
                            recordProcess.Kill();
                        }
                    }
                }
                catch (Exception ex)
                {
                    FlashLogger.Error(ex.Message, ex);
                }
                // The handle is disposed and cleared even after an error, so the next startRecord
                // launches a new recorder.
                recordProcess.Dispose();
                recordProcess = null;
            }
            return new UIResponse() { Code = UIResponseCode.Success };
        }
        public string setRemovePhoneSecond(int removePhoneSec)
        {
            // Passes the value on to PublicVar without checking it and always reports success.
            PublicVar.SetDefaultRemovePhoneSec(removePhoneSec);   
            return UIResponse.SuccessStr;
        }

        /// <summary>
        /// Lists the *.js files in AutoJsPath, newest creation time first, with name, size and full
        /// path. It returns null, not an empty list, when the folder is missing.
        /// </summary>
        public List<FileInfoModel> getAutoJsInfo()
        {

            if (!FileHelper.Instance.ExistsDir(MainWindow.AutoJsPath))
                return null;
            var allitems = new DirectoryInfo(MainWindow.AutoJsPath).GetFiles("*.js").Select(f => new { path = f.FullName, fi = new FileInfo(f.FullName) }).OrderByDescending(a => a.fi.CreationTime).Select(x => new FileInfoModel()
            {
                FileName = Path.GetFileName(x.fi.FullName),
                Lenght = x.fi.Length,
                FilePath = x.fi.FullName

            }).ToList();
            return allitems;
        }

        /// <summary>
        /// Returns null when the RecordOperate folder is missing. Otherwise it lists the *.json
        /// files from AutoJsPath, newest creation time first.
        /// </summary>
        public List<FileInfoModel> getMapKeyInfo()
        {

            if (!FileHelper.Instance.ExistsDir(MainWindow.RecordOperate))
                return null;
            var allitems = new DirectoryInfo(MainWindow.AutoJsPath).GetFiles("*.json").Select(f => new { path = f.FullName, fi = new FileInfo(f.FullName) }).
                OrderByDescending(a => a.fi.CreationTime).Select(x => new FileInfoModel()
                {
                    FileName = Path.GetFileName(x.fi.FullName),
                    Lenght = x.fi.Length,
                    FilePath = x.fi.FullName

                }).ToList();
            return allitems;
        }

        /// <summary>
        /// Lists recordings with MainWindow.RecordSuffix as their extension, from the RecordOperate
        /// folder, newest first; it returns null when the folder is missing.
        /// </summary>
        public List<FileInfoModel> getRecordOperateInfo()
        {

            if (!FileHelper.Instance.ExistsDir(MainWindow.RecordOperate))
                return null;
            var allitems = new DirectoryInfo(MainWindow.RecordOperate).GetFiles("*" + MainWindow.RecordSuffix).
                Select(f => new { path = f.FullName, fi = new FileInfo(f.FullName) }).
                OrderByDescending(a => a.fi.CreationTime).
                Select(x => new FileInfoModel()
                {
                    FileName = Path.GetFileName(x.fi.FullName),
                    Lenght = x.fi.Length,
                    FilePath = x.fi.FullName
                }).
                ToList();
            return allitems;
        }
        /// <summary>
        /// Lists *.adb files from RecordOperate as a JSON response. A missing folder returns null
        /// rather than a Failed JSON string.
        /// </summary>
        public string getAndroidInfo()
        {
            if (!FileHelper.Instance.ExistsDir(MainWindow.RecordOperate))
            {
                return null;
            }
            var allitems = new DirectoryInfo(MainWindow.RecordOperate).GetFiles("*.adb").Select(f => new { path = f.FullName, fi = new FileInfo(f.FullName) }).OrderByDescending(a => a.fi.CreationTime).Select(x => new FileInfoModel()
            {
                FileName = Path.GetFileName(x.fi.FullName),
                Lenght = x.fi.Length,
                FilePath = x.fi.FullName

            }).ToList();
            return UICommonResponse.ToJsonResponse(new UIResponse() { Code = UIResponseCode.Success, Data = allitems });
        }

        public string getBatInfoDic()
        {

            // Returns BatPath combined with the application folder. If BatPath is already
            // absolute, Path.Combine returns it unchanged.
            return UICommonResponse.ToJsonResponse(new UIResponse() { Code = UIResponseCode.Success, Data = Path.Combine(PublicVar.AppPath, MainWindow.BatPath) });
        }
        /// <summary>
        /// Lists *.bat files newest first and returns null when the folder is missing. It checks
        /// and reads BatPath as given, not the combined path that getBatInfoDic reports.
        /// </summary>
        public List<FileInfoModel> getBatInfo()
        {
            if (!FileHelper.Instance.ExistsDir(MainWindow.BatPath))
                return null;
            var allitems = new DirectoryInfo(MainWindow.BatPath).GetFiles("*.bat").Select(f => new { path = f.FullName, fi = new FileInfo(f.FullName) }).OrderByDescending(a => a.fi.CreationTime).Select(x => new FileInfoModel()
            {
                FileName = Path.GetFileName(x.fi.FullName),
                Lenght = x.fi.Length,
                FilePath = x.fi.FullName

            }).ToList();
            return allitems;
        }
        public List<LangItem> getLangInfo()
        {
            // Each language file gives a name (the file name with ".json" removed) and an icon
            // path (the same file with .png). The final OrderBy sorts by name, which overrides the
            // creation-time sort. A missing lang folder makes GetFiles throw.
            var allitems = new DirectoryInfo(Path.Combine(MainWindow.OEMPath, "lang")).GetFiles("*.json").Select(f => new { path = f.FullName, fi = new FileInfo(f.FullName) }).OrderByDescending(a => a.fi.CreationTime).Select(x => new LangItem()
            {
                Name = Path.GetFileName(x.fi.FullName).Replace(".json", ""),
                Icon = x.fi.FullName.Replace(".json", ".png"),

            }).ToList().OrderBy(x => x.Name).ToList();
            return allitems;
        }

        /// <summary>
        /// Replaces both drop values, which start at 500 and 100; they are static and shared by all
        /// callers.
        /// </summary>
        public string setDrop(int dropHost, int dropF)
        {
            UIWindow.DropHost = dropHost;
            UIWindow.DropF = dropF;
            return UIResponse.SuccessStr;
        }
        public static int DropHost = 500;
        public static int DropF = 100;

        public string getInputFormInfo()
        {
            // The client sessions are serialized to a JSON string first, so Data holds a string
            // that is then wrapped in the outer JSON response.
            return UICommonResponse.ToJsonResponse(new UIResponse() { Code = UIResponseCode.Success, Data = JsonHelper.ToJson(MainWindow.AppService.WebSocketClientSessions) });
        }

        /// <summary>
        /// Opens the input window for one device. It requires the IME setting "1", a non-empty id
        /// that is a known device, and a running app service; each failure returns Failed with a
        /// localized message. An existing InputFormDevice is reused and pointed at the new device.
        /// If that throws, the method goes on to build a new form.
        /// </summary>
        public async Task<UIResponse> openInputForm(string deviceId, int width, int height, string title, bool isShowTitle)
        {
            if (PublicVar.Setting.isUseIme != "1")
            {
                return new UIResponse() { Code = UIResponseCode.Failed, Message = LanService.Get("settingDialog.mobileInputMethod.App.reminds.content") };
            }
            if (string.IsNullOrEmpty(deviceId))
            {
                return new UIResponse() { Code = UIResponseCode.Failed, Message = LanService.Get("settingDialog.mobileInputMethod.App.reminds.content") };
            }
            if (!UIMasterControl.devicePhoneDic.TryGetValue(deviceId, out var _PhoneControl))
            {
                return new UIResponse() { Code = UIResponseCode.Failed, Message = LanService.Get("settingDialog.mobileInputMethod.App.reminds.content") };
            } 
            if(!await  UIMasterControl.CheckAndStartAppService(_PhoneControl.deviceId))
            {
                return new UIResponse() { Code = UIResponseCode.Failed, Message = LanService.Get("system.installTip") };
            }
            try
            {
                if (InputForm.InputFormDevice != null)
                {
                    PublicVar.ThisWin.InvokeOnUiThreadIfRequired(() =>
                    {
                        InputForm.InputFormDevice.Activate();
                        InputForm.InputFormDevice.deviceId = deviceId;
                        InputForm.InputFormDevice.markName = _PhoneControl.markName;
                        InputForm.InputFormDevice.markNo = _PhoneControl.markNo;
                        InputForm.InputFormDevice.ShowInTaskbar = true;
                        InputForm.InputFormDevice.Show();
                        InputForm.InputFormDevice.WindowState = WindowState.Normal;
                    });
                    return UIResponse.SuccessModel;
                }
            }
            catch (Exception)
            {
            }
            // The caller's width and height become the starting size only while SrcWidth is still
            // 0, so later calls keep the size already stored.
            if (InputForm.SrcWidth == 0 || InputForm.SrcWidth == 0)
            {
                InputForm.SrcWidth = width;
                InputForm.SrcHeight = height;
            }
            InputForm inputForm = new InputForm();
            inputForm.Title = title;
            inputForm.deviceId = _PhoneControl.deviceId;
            inputForm.markName = _PhoneControl.markName;
            inputForm.markNo = _PhoneControl.markNo;
            inputForm.IsShowTitle = isShowTitle;
            // Init and Show run on the UI thread; the properties above are set on the calling
            // thread first.
            PublicVar.ThisWin.InvokeOnUiThreadIfRequired(() =>
            {
                inputForm.Init();
                inputForm.Show();
            });
            return UIResponse.SuccessModel;
        }

        public async Task<string> createCloudUrl()
        {
            // Builds the device fields and requests the cloud.mall_url endpoint; whatever the HTTP
            // client returns is wrapped as JSON without checking it.
            Dictionary<string, string> fields = MApiHttpClient.CreateDeviceMapField();
            return UICommonResponse.ToJsonResponse(await MApiHttpClient.Instance.CommonRequest("cloud.mall_url", fields));
        }
    }
}
