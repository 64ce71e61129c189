/*
 * Backs the settings window: the constructor copies the paths, the ADB server port and the hotkeys
 * from PublicVar.Setting into properties while isChangeBack is still false, so loading writes
 * nothing back. Once the caller sets isChangeBack, each path setter writes its setting and each
 * hotkey setter goes through SaveHotKey, which rereads the MyHotKey2 JSON, updates one entry,
 * stores it and re-registers that hotkey through UIWindow. TryParseHotKey turns stored text into
 * modifiers and a key, and text it refuses unregisters the id instead. RegisterMyHotKey and
 * AddSmallSize are static and work without a window instance.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using Newtonsoft.Json;
using ValdeTec.UIHandle;

namespace ValdeTec.ViewModels
{
    /// <summary>
    /// Ids of the global hotkeys kept in the MyHotKey2 setting; WM_HOTKEY hands the id to
    /// APIAdapter.MyHotKeyNotice.
    /// </summary>
    public enum HotkeyEnum
    {
        /// <summary>
        /// These values are the ids passed to registerHotKey and unregisterHotKey, so each must
        /// stay distinct.
        /// </summary>
        SelectAllDevices = 0x1001,
        DeselectAll = 0x1002,
        SyncOperation = 0x1003,
        UpHostDevice = 0x1004,
        NextHostDevice = 0x1005,
    }

    /// <summary>
    /// 设置弹窗。值从 PublicVar.Setting 读出；isChangeBack 为 true(窗口加载后)时，改动写回设置，
    /// 快捷键同时重新注册。
    /// </summary>
    public partial class SettingViewModel : ObservableObject
    {
        /// <summary>
        /// Thumbnail size slider range (MainWindowViewModel.Smallsize): step 1 is size 1.0 and every
        /// step adds 0.2, so 21 is size 5.0.
        /// </summary>
        public const int SmallSizeMin = 1;
        public const int SmallSizeMax = 21;

        /// <summary>
        /// Setting key in MyHotKey2 → hotkey id. The keys are the ones SpeechcraftWindow.CheckExistHotKey
        /// reads.
        /// </summary>
        private static readonly Dictionary<string, HotkeyEnum> HotKeyIds = new Dictionary<string, HotkeyEnum>
        {
            { "selectAllDevices", HotkeyEnum.SelectAllDevices },
            { "deselectAll", HotkeyEnum.DeselectAll },
            { "syncOperation", HotkeyEnum.SyncOperation },
            { "UpHostDevice", HotkeyEnum.UpHostDevice },
            { "NextHostDevice", HotkeyEnum.NextHostDevice },
        };

        /// <summary>
        /// Default hotkeys, in the "Modifiers + Key" form the setting window writes.
        /// </summary>
        private static readonly Dictionary<string, string> DefaultHotKeys = new Dictionary<string, string>
        {
            { "selectAllDevices", "Ctrl, Shift + A" },
            { "deselectAll", "Ctrl, Shift + D" },
            { "syncOperation", "Ctrl, Shift + S" },
            { "UpHostDevice", "Ctrl, Shift + PageUp" },
            { "NextHostDevice", "Ctrl, Shift + PageDown" },
        };

        /// <summary>
        /// False during construction and during RestoreMyHotKey's reload, so property assignments
        /// there neither write settings nor register hotkeys.
        /// </summary>
        public bool isChangeBack;

        [ObservableProperty]
        private string _windowTitle;

        [ObservableProperty]
        private bool _isStartAdbAddressEnable;

        [ObservableProperty]
        private bool _isStartAdbAddressStrEnable;

        [ObservableProperty]
        private bool _isStartAdbServerPortEnable;

        [ObservableProperty]
        private bool _isStartAdbServerPortStrEnable;

        [ObservableProperty]
        private string _startAdbServerPort;

        private string _imageSaveText;
        public string ImageSaveText
        {
            get => _imageSaveText;
            set
            {
                SetProperty(ref _imageSaveText, value);
                // Writes on every assignment while isChangeBack is set, even when the value is
                // unchanged, unlike the hotkey setters, which save only when SetProperty reports a
                // change.
                if (isChangeBack)
                {
                    UIWindow.Instance.setSetting("image_save_path", value);
                }
            }
        }

        private string _screencapSaveText;
        public string ScreencapSaveText
        {
            get => _screencapSaveText;
            set
            {
                SetProperty(ref _screencapSaveText, value);
                if (isChangeBack)
                {
                    UIWindow.Instance.setSetting("screencap_save_path", value);
                }
            }
        }

        private string _syncOperation;
        public string SyncOperation
        {
            get => _syncOperation;
            // Saving only when SetProperty returns true means that reassigning the same text
            // neither rewrites MyHotKey2 nor re-registers the key.
            set { if (SetProperty(ref _syncOperation, value) && isChangeBack) SaveHotKey("syncOperation", value); }
        }

        private string _selectAllDevices;
        public string SelectAllDevices
        {
            get => _selectAllDevices;
            set { if (SetProperty(ref _selectAllDevices, value) && isChangeBack) SaveHotKey("selectAllDevices", value); }
        }

        private string _deselectAll;
        public string DeselectAll
        {
            get => _deselectAll;
            set { if (SetProperty(ref _deselectAll, value) && isChangeBack) SaveHotKey("deselectAll", value); }
        }

        private string _upHostDevice;
        public string UpHostDevice
        {
            get => _upHostDevice;
            set { if (SetProperty(ref _upHostDevice, value) && isChangeBack) SaveHotKey("UpHostDevice", value); }
        }

        private string _nextHostDevice;
        public string NextHostDevice
        {
            get => _nextHostDevice;
            set { if (SetProperty(ref _nextHostDevice, value) && isChangeBack) SaveHotKey("NextHostDevice", value); }
        }

        public SettingViewModel()
        {
            InitLang();
            ImageSaveText = PublicVar.Setting.image_save_path;
            ScreencapSaveText = PublicVar.Setting.screencap_save_path;
            // An empty stored port shows the library's default ADB server port instead; this
            // property has no write-back, unlike the path properties.
            StartAdbServerPort = string.IsNullOrEmpty(PublicVar.Setting.StartAdbServerPort)
                ? AdvancedSharpAdbClient.AdbClient.AdbServerPort.ToString()
                : PublicVar.Setting.StartAdbServerPort;
            // While a custom address or port is active, its boxes are locked until it is turned off.
            IsStartAdbAddressStrEnable = PublicVar.Setting.isStartAdbAddress != "1";
            IsStartAdbServerPortStrEnable = PublicVar.Setting.IsStartAdbServerPort != "1";
            // ReadHotKeys gives the defaults when MyHotKey2 is blank or unreadable, so a fresh
            // setting still fills the boxes.
            LoadHotKey(ReadHotKeys());
        }

        public void InitLang()
        {
            WindowTitle = MultiLanguageForXAML.LanService.Get("settingDialog.title");
            if (string.IsNullOrEmpty(WindowTitle))
            {
                WindowTitle = "Setting";
            }
        }

        /// <summary>
        /// Puts every hotkey back to its default, saves and registers them.
        /// </summary>
        public void RestoreMyHotKey()
        {
            UIWindow.Instance.setSetting("MyHotKey2", JsonConvert.SerializeObject(DefaultHotKeys));
            // The defaults are stored first, and isChangeBack is turned off around LoadHotKey so
            // the five setters do not each reread, rewrite and register; RegisterMyHotKey then
            // registers all five in one pass.
            bool back = isChangeBack;
            isChangeBack = false;
            LoadHotKey(DefaultHotKeys);
            isChangeBack = back;
            RegisterMyHotKey();
        }

        /// <summary>
        /// Registers the hotkeys stored in MyHotKey2, first storing the defaults when the setting is
        /// empty. Start-up calls this once the main window handle exists.
        /// </summary>
        public static void RegisterMyHotKey()
        {
            // A blank setting gets the defaults stored, and ReadHotKeys falls back to the same
            // defaults for blank text anyway, so the loop registers them either way.
            if (string.IsNullOrWhiteSpace(PublicVar.Setting.MyHotKey2))
            {
                UIWindow.Instance.setSetting("MyHotKey2", JsonConvert.SerializeObject(DefaultHotKeys));
            }
            var hotKeys = ReadHotKeys();
            foreach (var item in HotKeyIds)
            {
                // A key missing from the stored JSON leaves text null, which RegisterHotKey cannot
                // parse, so that id is unregistered.
                hotKeys.TryGetValue(item.Key, out var text);
                RegisterHotKey(item.Value, text);
            }
        }

        /// <summary>
        /// Ctrl+Shift+wheel on the main window: one slider step bigger or smaller, within the slider
        /// range.
        /// </summary>
        public static void AddSmallSize(bool grow)
        {
            var viewModel = PublicVar.ThisWin?.ViewModel;
            if (viewModel == null)
            {
                return;
            }
            // One wheel notch is one slider step; for example, Smallsize 21 growing gives 22,
            // which is above SmallSizeMax, so nothing changes, and shrinking from 1 gives 0, which
            // is ignored the same way.
            int value = viewModel.Smallsize + (grow ? 1 : -1);
            if (value >= SmallSizeMin && value <= SmallSizeMax)
            {
                viewModel.Smallsize = value;
            }
        }

        private void LoadHotKey(Dictionary<string, string> hotKeys)
        {
            // Keys absent from the dictionary yield null, which clears the matching box; with
            // isChangeBack set, that null is saved as an empty string and unregisters the hotkey.
            hotKeys.TryGetValue("syncOperation", out var syncOperation);
            hotKeys.TryGetValue("selectAllDevices", out var selectAllDevices);
            hotKeys.TryGetValue("deselectAll", out var deselectAll);
            hotKeys.TryGetValue("UpHostDevice", out var upHostDevice);
            hotKeys.TryGetValue("NextHostDevice", out var nextHostDevice);
            SyncOperation = syncOperation;
            SelectAllDevices = selectAllDevices;
            DeselectAll = deselectAll;
            UpHostDevice = upHostDevice;
            NextHostDevice = nextHostDevice;
        }

        /// <summary>
        /// Any deserialization failure is swallowed and a copy of the defaults is returned, so
        /// callers such as SaveHotKey can modify the result without touching DefaultHotKeys; a JSON
        /// literal null gives an empty dictionary rather than null.
        /// </summary>
        private static Dictionary<string, string> ReadHotKeys()
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(PublicVar.Setting.MyHotKey2))
                {
                    return JsonConvert.DeserializeObject<Dictionary<string, string>>(PublicVar.Setting.MyHotKey2) ?? new Dictionary<string, string>();
                }
            }
            catch (Exception)
            {
            }
            return new Dictionary<string, string>(DefaultHotKeys);
        }

        /// <summary>
        /// Stores one hotkey in MyHotKey2 and registers it; an empty value unregisters it.
        /// </summary>
        private static void SaveHotKey(string name, string value)
        {
            var hotKeys = ReadHotKeys();
            // Null is stored as an empty string so the JSON keeps the key, and this
            // read-modify-write keeps the other entries as stored.
            hotKeys[name] = value ?? "";
            UIWindow.Instance.setSetting("MyHotKey2", JsonConvert.SerializeObject(hotKeys));
            RegisterHotKey(HotKeyIds[name], value);
        }

        private static void RegisterHotKey(HotkeyEnum id, string text)
        {
            // A parse failure unregisters the id, so clearing a box or entering an unsupported
            // combination removes the old hotkey.
            if (TryParseHotKey(text, out var modifiers, out var key))
            {
                UIWindow.Instance.registerHotKey(modifiers, key, (int)id);
            }
            else
            {
                UIWindow.Instance.unregisterHotKey((int)id);
            }
        }

        /// <summary>
        /// Reads "Ctrl, Shift + K" or "LeftAlt + K" (the forms SettingWindow writes) into modifiers and
        /// key. Text without a modifier or with an unknown key is refused.
        /// </summary>
        private static bool TryParseHotKey(string text, out ModifierKeys modifiers, out Key key)
        {
            modifiers = ModifierKeys.None;
            key = Key.None;
            if (string.IsNullOrWhiteSpace(text))
            {
                return false;
            }
            // Splitting at the last '+' keeps the key name whole; for "Ctrl, Shift + PageUp" the
            // index is 12, the key text is "PageUp" and the modifier text is "Ctrl, Shift ". An
            // index of 0 or -1 means there is no modifier part, so the text is refused.
            int index = text.LastIndexOf('+');
            // The parse ignores case, so "pageup" also gives Key.PageUp.
            if (index <= 0 || !Enum.TryParse(text.Substring(index + 1).Trim(), true, out key) || key == Key.None)
            {
                return false;
            }
            // Unrecognized parts, such as the empty string between two commas, are skipped, so
            // "Ctrl,, Shift + A" still yields Control and Shift.
            foreach (var part in text.Substring(0, index).Split(','))
            {
                switch (part.Trim())
                {
                    case "Ctrl":
                    case "Control":
                        modifiers |= ModifierKeys.Control;
                        break;
                    case "Shift":
                        modifiers |= ModifierKeys.Shift;
                        break;
                    case "Alt":
                    case "LeftAlt":
                    case "RightAlt":
                        modifiers |= ModifierKeys.Alt;
                        break;
                    case "Windows":
                        // UIWindow.regCallback registers no Windows-key combination.
                        return false;
                }
            }
            // Text whose modifier names are all unknown, such as "Foo + A", ends with no modifiers
            // and is refused.
            return modifiers != ModifierKeys.None;
        }
    }
}
