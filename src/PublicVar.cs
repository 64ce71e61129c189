/*
 * Keeps the state the whole program reads through static members. Settings are one JSON text in
 * row 1 of the SettingModel table: LoadSetting reads it into Setting, and SaveSetting or
 * SaveSettingNow write the current Setting back, one save at a time. The phone, group and cloud
 * caches are filled from four tables by LoadDeviceInfos and then changed in memory, with database
 * writes done by fire-and-forget tasks, awaited saves or the two ActionBlock queues. Both loaders
 * and all writes need Session.SessionDB to be usable first, and toasts reach the screen only after
 * SetThisWin has been called; before that they go to the log.
 */
using System.Collections.Concurrent;
using System.Globalization;
using System.Reflection;
using System.Threading.Tasks.Dataflow;
using ValdeTec.Api.FFmpeg;
using ValdeTec.Model;
using ValdeTec.Sqllite;
using ValdeTec.Sqllite.Entities;
using ValdeTec.Sqllite.Model;
using ValdeTec.Tools;
using ValdeTec.ViewModels;
using ValdeTec.Views.Pages;
using ValdeTec.Views.Windows;

namespace ValdeTec
{
    /// <summary>
    /// Process-wide state: the program folder, the settings (JSON in row 1 of SettingModel), the main
    /// window and device page, the open tool windows, the cached phone/group tables and the flags.
    /// </summary>
    public static class PublicVar
    {
        public static readonly string AppPath = AppDomain.CurrentDomain.BaseDirectory;

        public static string Title { get; } = Assembly.GetExecutingAssembly().GetName().Name;
        public static string Version { get; } = Assembly.GetExecutingAssembly().GetName().Version?.ToString(3) ?? "";
        /// <summary>Latest version the update service reported; empty until then.</summary>
        public static string Latest { get; set; } = "";
        /// <summary>Test mode: the server gives expiry in seconds instead of a date.</summary>
        public static bool IsTest { get; set; } = false;

        public static string AdbHost => (AdvancedSharpAdbClient.AdbClient.CurrentIPAddress ?? System.Net.IPAddress.Loopback).ToString();
        /// <summary>
        /// Also read on each access, so a changed server port shows at once.
        /// </summary>
        public static int AdbPort => AdvancedSharpAdbClient.AdbClient.AdbServerPort;

        /// <summary>OS culture name, e.g. "zh-CN".</summary>
        public static string CurrentCulture => CultureInfo.CurrentCulture.Name;
        /// <summary>
        /// A substring test on the culture name: "zh-CN" and "zh-TW" give true, "en-US" gives
        /// false.
        /// </summary>
        public static bool IsLocalByCurrentCulture() => CurrentCulture.Contains("zh");

        #region 设置
        /// <summary>
        /// Starts as a default object, so code that reads it before LoadSetting does not get null;
        /// LoadSetting swaps in a whole new object rather than changing this one.
        /// </summary>
        public static Setting Setting { get; private set; } = new Setting();

        public static async Task LoadSetting()
        {
            // Looks the row up by primary key 1; with no row, or an empty value, the current
            // Setting is kept unchanged.
            var row = await Session.SessionDB.FindAsync<SettingModel>(1);
            if (row != null && !string.IsNullOrEmpty(row.value))
            {
                // If the JSON turns into null, a fresh default Setting replaces whatever was there
                // before.
                Setting = JsonHelper.ToObject<Setting>(row.value) ?? new Setting();
            }
        }

        public static void SaveSetting()
        {
            // Fire-and-forget: the caller goes on at once and never sees a failure, which
            // SaveSettingNow only logs.
            _ = SaveSettingNow();
        }

        /// <summary>One save at a time, each writing the settings as they are when its turn comes.</summary>
        private static readonly SemaphoreSlim settingSaveLock = new(1, 1);

        public static async Task SaveSettingNow()
        {
            // Waits for any earlier save to finish, so two setting saves do not overlap.
            await settingSaveLock.WaitAsync();
            try
            {
                // The JSON is built only now, inside the lock, and InsertOrReplace with id 1 keeps
                // a single row: the first save creates it, later ones overwrite it.
                await Session.SessionDB.InsertOrReplaceAsync(new SettingModel { id = 1, value = JsonHelper.ToJson(Setting) });
            }
            catch (Exception ex)
            {
                FlashLogger.Error(ex.Message, ex);
            }
            finally
            {
                // Released in finally, so a failed write does not block every later save.
                settingSaveLock.Release();
            }
        }
        #endregion

        #region 手机/分组缓存
        /// <summary>
        /// Keyed by onlyMark; the value is the last name, number, extend and remark known for that
        /// phone.
        /// </summary>
        public static ConcurrentDictionary<string, Android> LastConnectPhoneInfos = new();
        /// <summary>
        /// Maps a device id to the group ids it belongs to. The dictionary only guards its keys, so
        /// the methods here lock the list itself before reading or changing it.
        /// </summary>
        public static ConcurrentDictionary<string, List<int>> PhoneGroupInfos = new();
        /// <summary>
        /// Keyed by cloud back id; the objects are changed in place by the set and open methods
        /// below.
        /// </summary>
        public static ConcurrentDictionary<int, CloudBackIdAndroid> LastCloudBackIdAndroids = new();
        /// <summary>
        /// Filled with false for each stored onlyMark; only the keys carry meaning here.
        /// </summary>
        public static ConcurrentDictionary<string, bool> UploadNoRelaceDeviceGroups = new();
        /// <summary>
        /// Set only through SetDefaultRemovePhoneSec and 0 until then.
        /// </summary>
        public static int DefaultRemovePhoneSec { get; private set; }

        /// <summary>Fills the caches from the database tables.</summary>
        public static async Task LoadDeviceInfos()
        {
            // Rows with an empty onlyMark are skipped, and a later row with the same onlyMark
            // replaces an earlier one.
            foreach (var android in await Session.SessionDB.Table<Android>().ToListAsync())
            {
                if (!string.IsNullOrEmpty(android.onlyMark))
                    LastConnectPhoneInfos[android.onlyMark] = android;
            }
            foreach (var group in await Session.SessionDB.Table<DeviceGroup>().ToListAsync())
            {
                // androidIds is a comma list: "3,,7" gives "3" and "7", and a null list gives
                // nothing; each id gets this group's id added once.
                foreach (var id in (group.androidIds ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries))
                    SetPhoneGroupInfos(id, group.id);
            }
            foreach (var item in await Session.SessionDB.Table<CloudBackIdAndroid>().ToListAsync())
            {
                // A later row with the same cloudBackId replaces the earlier one.
                LastCloudBackIdAndroids[item.cloudBackId] = item;
            }
            foreach (var item in await Session.SessionDB.Table<NoRelaceDeviceGroup>().ToListAsync())
            {
                // TryAdd keeps the first entry when an onlyMark shows up twice.
                if (!string.IsNullOrEmpty(item.onlyMark))
                    UploadNoRelaceDeviceGroups.TryAdd(item.onlyMark, false);
            }
        }

        /// <summary>A phone's name and number changed; its remark stays.</summary>
        public static void SetLastConnectPhoneInfo(string onlyMark, string markName, int markNo, string extend)
        {
            // Only the remark is carried over; the old entry is replaced by a new object, and
            // nothing is written to the database here.
            string remark = LastConnectPhoneInfos.TryGetValue(onlyMark, out var old) ? old.remark : null;
            LastConnectPhoneInfos[onlyMark] = new Android { onlyMark = onlyMark, markName = markName, markNo = markNo, extend = extend, remark = remark };
        }

        public static void SetPhoneGroupInfos(string deviceId, int groupId)
        {
            // GetOrAdd makes the list the first time a device is seen; the lock then makes
            // Contains and Add one step, so two threads cannot add the same group id twice.
            var ids = PhoneGroupInfos.GetOrAdd(deviceId, _ => new List<int>());
            lock (ids)
            {
                if (!ids.Contains(groupId))
                    ids.Add(groupId);
            }
        }

        public static void DeletePhoneGroupInfos(int groupId)
        {
            // Takes the group out of every device's list; a device left with an empty list keeps
            // its key.
            foreach (var ids in PhoneGroupInfos.Values)
            {
                lock (ids)
                {
                    ids.Remove(groupId);
                }
            }
        }

        public static void DeletePhoneGroupInfosById(string deviceId, int groupId)
        {
            // A device not in the cache is left alone.
            if (PhoneGroupInfos.TryGetValue(deviceId, out var ids))
            {
                lock (ids)
                {
                    ids.Remove(groupId);
                }
            }
        }

        /// <summary>Remembers which phone each cloud back id stands for and stores new pairs.</summary>
        public static void SetCloudBackIdAndroid(List<order_devices> devices)
        {
            foreach (var device in devices)
            {
                // A pair already known with the same phone is skipped, so unchanged pairs cost no
                // database write.
                if (LastCloudBackIdAndroids.TryGetValue(device.id, out var known) && known.android == device.deviceId)
                    continue;
                // A known entry is reused, keeping its stored id so the save updates its row; only
                // a new cloud back id gets a new object, with id 0, which the save inserts.
                var item = known ?? new CloudBackIdAndroid { cloudBackId = device.id };
                item.android = device.deviceId;
                LastCloudBackIdAndroids[device.id] = item;
                // Not awaited: the loop goes on at once, so saves for several devices can run at
                // the same time.
                _ = SaveCloudBackIdAndroid(item);
            }
        }

        /// <summary>Marks the cloud devices as opened (white-listed) at the given address.</summary>
        public static async Task OpenCloudBackIdAndroid(List<openWhiteModel> models)
        {
            foreach (var model in models)
            {
                // A new entry takes its phone from model.device; an entry already cached keeps its
                // own phone value, and only the address, port and the two flags change.
                var item = LastCloudBackIdAndroids.GetOrAdd(model.id, id => new CloudBackIdAndroid { cloudBackId = id, android = model.device });
                item.ip = model.ip;
                item.port = model.port;
                item.isOpenWhile = true;
                item.isOpened = true;
                // Awaited, so the saves run one after another in list order.
                await SaveCloudBackIdAndroid(item);
            }
        }

        private static async Task SaveCloudBackIdAndroid(CloudBackIdAndroid item)
        {
            try
            {
                // An id of 0 is taken as a row not stored yet and is inserted; any other id
                // updates the existing row.
                if (item.id == 0)
                    await Session.SessionDB.InsertAsync(item);
                else
                    await Session.SessionDB.UpdateAsync(item);
            }
            catch (Exception ex)
            {
                FlashLogger.Error(ex.Message, ex);
            }
        }

        public static void SetDefaultRemovePhoneSec(int sec)
        {
            DefaultRemovePhoneSec = sec;
        }

        /// <summary>Writes a phone's name/number and remark to the Android table, one at a time.</summary>
        public static readonly ActionBlock<Android> UpdatePhoneChangeAction = new(async phone =>
        {
            try
            {
                var row = await Session.SessionDB.FindAsync<Android>(x => x.onlyMark == phone.onlyMark);
                if (row == null)
                {
                    await Session.SessionDB.InsertAsync(phone);
                }
                else
                {
                    row.markName = phone.markName;
                    row.markNo = phone.markNo;
                    row.extend = phone.extend;
                    row.remark = phone.remark;
                    await Session.SessionDB.UpdateAsync(row);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so one bad item does not stop the block from
                // taking the next.
                FlashLogger.Error(ex.Message, ex);
            }
        });

        /// <summary>Stores script runs in the JsTask table, one at a time.</summary>
        public static readonly ActionBlock<JsTask> InsertJsTaskAction = new(async task =>
        {
            try
            {
                // Each item is one insert; a failure is logged and the block goes on with the next
                // task.
                await Session.SessionDB.InsertAsync(task);
            }
            catch (Exception ex)
            {
                FlashLogger.Error(ex.Message, ex);
            }
        });
        #endregion

        #region 限制
        public static bool EnableAbility { get; private set; }
        public static bool ListEnable { get; private set; }
        /// <summary>
        /// Public fields that start as true and can be set directly by any code, unlike the two
        /// properties above with private setters.
        /// </summary>
        public static bool limit_files_backup = true;
        public static bool limit_script_rcs = true;
        public static bool limit_script_tt = true;
        public static bool limit_script_whatsapp = true;

        /// <summary>
        /// Not kept here: the value goes straight to the static isLimit on MainWindow.
        /// </summary>
        public static void SetIsGobleLimit(bool value) => MainWindow.isLimit = value;

        public static void SetEnableAbility(bool value) => EnableAbility = value;

        public static void SetListEnable(bool value) => ListEnable = value;
        #endregion

        #region 提示
        /// <summary>Error toast on the main window.</summary>
        public static void ShowMeg(string msg) => Toast(msg, true);

        /// <summary>Success toast on the main window.</summary>
        public static void ShouTitle(string msg) => Toast(msg, false);

        private static void Toast(string msg, bool isError)
        {
            // Until SetThisWin has given a window, the message is only logged.
            if (ThisWin == null)
            {
                FlashLogger.Info(msg);
                return;
            }
            // BeginInvoke queues the toast on the window's UI thread, so callers on any thread can
            // use it and do not wait for it to show.
            ThisWin.Dispatcher.BeginInvoke(() => ThisWin.ShowToast(msg, isError));
        }

        /// <summary>Analytics event data (handed to APIAdapter.handleCollectEvent).</summary>
        public class BuryingModel
        {
        }
        #endregion

        #region 主窗体
        /// <summary>
        /// Null until SetThisWin is called; Toast checks it before use.
        /// </summary>
        public static MainWindow ThisWin { get; private set; }
        public static IntPtr ThisWinHandle { get; private set; }
        public static DevicePage DevicePage { get; private set; }
        public static D3DImageSourceSmall D3DImageSourceSmall { get; private set; }
        // made on first use, so that the settings and database parts load without WPF
        private static ConcurrentDictionary<string, HostDevicePage> hostDevicePageDic;
        private static ConcurrentDictionary<string, HostDeviceWindow> hostDeviceWindowDic;
        /// <summary>
        /// EnsureInitialized makes the dictionary on first read; if two threads race, only one
        /// instance is stored and both get that one.
        /// </summary>
        public static ConcurrentDictionary<string, HostDevicePage> HostDevicePageDic => LazyInitializer.EnsureInitialized(ref hostDevicePageDic);
        public static ConcurrentDictionary<string, HostDeviceWindow> HostDeviceWindowDic => LazyInitializer.EnsureInitialized(ref hostDeviceWindowDic);

        public static void SetThisWin(MainWindow win) => ThisWin = win;
        public static void SetThisWinHandle(IntPtr handle) => ThisWinHandle = handle;
        public static void SetDevicePage(DevicePage page) => DevicePage = page;
        public static void SetD3DImageSourceSmall(D3DImageSourceSmall source) => D3DImageSourceSmall = source;
        /// <summary>
        /// Keyed by the page's DeviceId, so a second page for the same device replaces the first
        /// entry.
        /// </summary>
        public static void SetHostDevicePage(HostDevicePage page) => HostDevicePageDic[page.ViewModel.DeviceId] = page;
        #endregion

        #region 窗体登记
        /// <summary>
        /// Each window property below holds whatever its setter was last given, null included;
        /// nothing here checks whether that window is still open.
        /// </summary>
        public static ADBWindow ADBWindow { get; private set; }
        public static AdbMergeWindow AdbMergeWindow { get; private set; }
        public static AddADBWindow AddADBWindow { get; private set; }
        public static AddCloudWindow AddCloudWindow { get; private set; }
        public static AddContactWindow AddContactWindow { get; private set; }
        public static AddSpeechcraftWindow AddSpeechcraftWindow { get; private set; }
        public static AppManageWindow AppManageWindow { get; private set; }
        public static BathInputWindow BathInputWindow { get; private set; }
        public static BrowsePhoneFileWindow BrowsePhoneFileWindow { get; private set; }
        public static BuyBindEmailWindow BuyBindEmailWindow { get; private set; }
        public static BuyWindow BuyWindow { get; private set; }
        public static CloudWindow CloudWindow { get; private set; }
        public static DeviceListWindow DeviceListWindow { get; private set; }
        public static DeviceShareWindow DeviceShareWindow { get; private set; }
        public static FileDistributeWindow FileDistributeWindow { get; private set; }
        public static FileWindow FileWindow { get; private set; }
        public static HostCustomWindow HostCustomWindow { get; private set; }
        public static InputWindow InputWindow { get; private set; }
        public static MapKeyboardWindow MapKeyboardWindow { get; private set; }
        public static ModifyBatteryWindow ModifyBatteryWindow { get; private set; }
        public static ModifyNoWindow ModifyNoWindow { get; private set; }
        public static ModifySizeWindow ModifySizeWindow { get; private set; }
        public static ScriptsWindow ScriptsWindow { get; private set; }
        public static SearchDeviceWindow SearchDeviceWindow { get; private set; }
        public static SetRecordWindow SetRecordWindow { get; private set; }
        public static SettingWindow SettingWindow { get; private set; }
        public static SpeechcraftWindow SpeechcraftWindow { get; private set; }
        public static SwitchInputWindow SwitchInputWindow { get; private set; }
        public static UpdateWindow UpdateWindow { get; private set; }
        public static UserInfoWindow UserInfoWindow { get; private set; }
        public static WIFIADBWindow WIFIADBWindow { get; private set; }
        public static WIFIADBViewModel WIFIADBViewModel { get; private set; }

        /// <summary>
        /// The setters only store the reference; they open, show or close nothing.
        /// </summary>
        public static void SetADBWindow(ADBWindow w) => ADBWindow = w;
        public static void SetAdbMergeWindow(AdbMergeWindow w) => AdbMergeWindow = w;
        public static void SetAddADBWindow(AddADBWindow w) => AddADBWindow = w;
        public static void SetAddCloudWindow(AddCloudWindow w) => AddCloudWindow = w;
        public static void SetAddContactWindow(AddContactWindow w) => AddContactWindow = w;
        public static void SetAddSpeechcraftWindow(AddSpeechcraftWindow w) => AddSpeechcraftWindow = w;
        public static void SetAppManageWindow(AppManageWindow w) => AppManageWindow = w;
        public static void SetBathInputWindow(BathInputWindow w) => BathInputWindow = w;
        public static void SetBrowsePhoneFileWindow(BrowsePhoneFileWindow w) => BrowsePhoneFileWindow = w;
        public static void SetBuyBindEmailWindow(BuyBindEmailWindow w) => BuyBindEmailWindow = w;
        public static void SetBuyWindow(BuyWindow w) => BuyWindow = w;
        public static void SetCloudWindow(CloudWindow w) => CloudWindow = w;
        public static void SetDeviceListWindow(DeviceListWindow w) => DeviceListWindow = w;
        public static void SetDeviceShareWindow(DeviceShareWindow w) => DeviceShareWindow = w;
        public static void SetFileDistributeWindow(FileDistributeWindow w) => FileDistributeWindow = w;
        public static void SetFileWindow(FileWindow w) => FileWindow = w;
        public static void SetHostCustomWindow(HostCustomWindow w) => HostCustomWindow = w;
        public static void SetInputWindow(InputWindow w) => InputWindow = w;
        public static void SetMapKeyboardWindow(MapKeyboardWindow w) => MapKeyboardWindow = w;
        public static void SetModifyBatteryWindow(ModifyBatteryWindow w) => ModifyBatteryWindow = w;
        public static void SetModifyNoWindowHandle(ModifyNoWindow w) => ModifyNoWindow = w;
        public static void SetModifySizeWindow(ModifySizeWindow w) => ModifySizeWindow = w;
        public static void SetScriptsWindow(ScriptsWindow w) => ScriptsWindow = w;
        public static void SetSearchDeviceWindow(SearchDeviceWindow w) => SearchDeviceWindow = w;
        public static void SetSetRecordWindow(SetRecordWindow w) => SetRecordWindow = w;
        public static void SetSettingWindow(SettingWindow w) => SettingWindow = w;
        public static void SetSpeechcraftWindow(SpeechcraftWindow w) => SpeechcraftWindow = w;
        public static void SetSwitchInputWindow(SwitchInputWindow w) => SwitchInputWindow = w;
        public static void SetUpdateWindow(UpdateWindow w) => UpdateWindow = w;
        public static void SetUserInfoWindow(UserInfoWindow w) => UserInfoWindow = w;
        public static void SetWIFIADBWindow(WIFIADBWindow w) => WIFIADBWindow = w;
        public static void SetWIFIADBViewModel(WIFIADBViewModel vm) => WIFIADBViewModel = vm;
        #endregion
    }
}
