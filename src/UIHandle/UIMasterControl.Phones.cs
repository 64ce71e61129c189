using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Text;
using AdvancedSharpAdbClient;
using Google.Protobuf;
using Newtonsoft.Json;
using ValdeTec.Api.Common;
using ValdeTec.Api.Model;
using ValdeTec.Disruptor.Connect;
using ValdeTec.Model;
using ValdeTec.Models;
using ValdeTec.Network;
using ValdeTec.Network.UDPSDK;
using ValdeTec.Tools;
using ValdeTec.Views.Windows;
using static ValdeTec.ScrcpyNet.GameKeyboard;

namespace ValdeTec.UIHandle
{
    /// <summary>
    /// The phones: connecting them, and the operations that run on many phones at once.
    /// </summary>
    public partial class UIMasterControl
    {
        public static UIMasterControl Instance { get; } = new UIMasterControl();

        /// <summary>
        /// Every phone by its id (the adb serial).
        /// </summary>
        public static ConcurrentDictionary<string, PhoneControl> devicePhoneDic = new();
        /// <summary>
        /// Phones whose preview is on screen (drawn by the Render loop).
        /// </summary>
        public static ConcurrentDictionary<string, PhoneControl> EnableDevice = new();
        public static HashSet<string> EnableDeviceHashSet = new();
        /// <summary>
        /// Preview positions that arrived before the phone's decoder existed.
        /// </summary>
        public static ConcurrentDictionary<string, (double, double, double, double)> setParCache = new();
        public static ConcurrentDictionary<string, bool> StopScreenDic = new();
        /// <summary>
        /// Real serial (ro.serialno) to phone id.
        /// </summary>
        public static ConcurrentDictionary<string, string> RealDeviceId = new();
        /// <summary>
        /// Serials the user blocked from connecting.
        /// </summary>
        public static ConcurrentDictionary<string, bool> NoAllowDeviceId = new();
        /// <summary>
        /// "WxH" screen size of each phone.
        /// </summary>
        public static ConcurrentDictionary<string, string> WMSize = new();
        public static ConcurrentDictionary<string, List<AutojsOperateItem>> excuteDevicesTask = new();
        /// <summary>
        /// Errors seen per serial while connecting.
        /// </summary>
        public static ConcurrentDictionary<string, DeviceBrokenModel> DeviceBrokenDic = new();
        /// <summary>
        /// The folder of the bundled adb.
        /// </summary>
        public static string adbPath = Path.Combine(PublicVar.AppPath, "tools");
        /// <summary>
        /// Side of the square host surface used when the host renderer is not supported.
        /// </summary>
        public static int MaxHostHeight => (int)(System.Windows.SystemParameters.PrimaryScreenHeight * Math.Max(DpiHelper.yAdapter, 1));

        private object locChange = new();
        private bool isbeginRecord;
        private List<RecordOperateModel> RecordOperateModelList = new();
        private Stopwatch recordStartTime = new();
        private CancellationTokenSource deviceListCts;
        private readonly ConcurrentDictionary<string, CancellationTokenSource> sendFileCts = new();

        static UIMasterControl()
        {
            if (!string.IsNullOrEmpty(PublicVar.Setting?.noAllowDeviceIds))
            {
                foreach (var id in PublicVar.Setting.noAllowDeviceIds.Split(',', StringSplitOptions.RemoveEmptyEntries))
                {
                    NoAllowDeviceId[id] = true;
                }
            }
        }

        #region 连接
        /// <summary>
        /// Called every second for every phone adb lists: an online phone that is not connected
        /// (or whose connection broke) is connected; blocked serials are skipped.
        /// </summary>
        public static void ADBConnect(DeviceData deviceData)
        {
            if (deviceData == null || string.IsNullOrEmpty(deviceData.Serial) || NoAllowDeviceId.ContainsKey(deviceData.Serial))
            {
                return;
            }
            if (deviceData.State != DeviceState.Online)
            {
                DeviceBrokenDic.AddOrUpdate(deviceData.Serial, new DeviceBrokenModel { errCount = 1, State = deviceData.State },
                    (_, old) => { old.errCount++; old.State = deviceData.State; return old; });
                return;
            }
            if (deviceData.ADBServicePort == 0)
            {
                deviceData.ADBServicePort = AdbClient.AdbServerPort;
            }
            if (devicePhoneDic.TryGetValue(deviceData.Serial, out var phone) && !phone.isStop && !phone.isBreak)
            {
                return;
            }
            if (phone != null && phone.isStart && !phone.isStop)
            {
                return;
            }
            DeviceBrokenDic.TryRemove(deviceData.Serial, out _);
            // A serial with a port, or a wireless-debugging one, is a phone reached over the network.
            var connectType = deviceData.Serial.Contains(':') || deviceData.Serial.Contains("._adb-tls-connect.") ? ConnectType.OTG : ConnectType.USB;
            // Cloud phones are the adb addresses of the subscribed cloud devices that were opened.
            if (UICloud.OpenedServers.ContainsKey(deviceData.Serial))
            {
                connectType = ConnectType.Cloud;
            }
            var newPhone = new PhoneControl(deviceData, connectType, false);
            using (var context = ConnectClient.Instance.disruptor.PublishEvent())
            {
                context.Event().devideId = newPhone.deviceId;
            }
        }

        /// <summary>
        /// The adb server on this port is gone: its phones are stopped and removed.
        /// </summary>
        public static void RemoveAllPhone(int adbServerPort)
        {
            foreach (var item in devicePhoneDic.Where(x => x.Value.adbServicePort == adbServerPort && !x.Value.isBeShare).ToList())
            {
                item.Value.Stop();
                devicePhoneDic.TryRemove(item.Key, out _);
                APIAdapter.onUdpBreak(1, item.Key);
            }
        }

        public static void RemoveDeviceBroken()
        {
            DeviceBrokenDic.Clear();
        }

        /// <summary>
        /// Connects the phone again (stop, then start with the same settings).
        /// </summary>
        public void ReConnect(string deviceId)
        {
            if (devicePhoneDic.TryGetValue(deviceId, out var phone))
            {
                // The phone comes back as a thumbnail, so its open host view is closed first.
                if (PublicVar.HostDevicePageDic.TryGetValue(deviceId, out var page))
                {
                    PublicVar.ThisWin.InvokeOnUiThreadIfRequired(() => page.Close(true));
                }
                // A stopped phone is not restarted by the connect worker, so a new one is made.
                if (phone.isStop)
                {
                    phone = new PhoneControl(phone.deviceData, phone.connectType, phone.isBeShare);
                }
                using (var context = ConnectClient.Instance.disruptor.PublishEvent())
                {
                    context.Event().devideId = phone.deviceId;
                }
            }
        }

        /// <summary>
        /// Allows or blocks a serial; a blocked phone is disconnected.
        /// </summary>
        public void AllowConnect(string serial, bool isAllow)
        {
            if (isAllow)
            {
                NoAllowDeviceId.TryRemove(serial, out _);
                return;
            }
            NoAllowDeviceId[serial] = true;
            if (devicePhoneDic.TryRemove(serial, out var phone))
            {
                phone.isRemoveDis = true;
                phone.Stop();
                APIAdapter.onUdpBreak(1, serial, true);
            }
        }

        /// <summary>
        /// The known phones, shown while adb is asked for the current list.
        /// </summary>
        public List<DeviceInfoItem> GetDefaultDevice()
        {
            return devicePhoneDic.Values.OrderBy(x => x.markNo).Select(ToDeviceInfo).ToList();
        }

        private static DeviceInfoItem ToDeviceInfo(PhoneControl phone)
        {
            return new DeviceInfoItem
            {
                Serial = phone.deviceId,
                MarkNo = phone.markNo,
                MarkName = phone.markName,
                State = phone.IsOnline ? "Online" : "Offline",
                IsAllow = !NoAllowDeviceId.ContainsKey(phone.deviceId),
                ADBServicePort = phone.adbServicePort,
            };
        }

        /// <summary>
        /// Every serial the adb server lists, with the phone's number and Android version.
        /// </summary>
        public async Task<List<DeviceInfoItem>> GetDeviceList()
        {
            deviceListCts?.Cancel();
            var cts = deviceListCts = new CancellationTokenSource();
            var devices = await Task.Run(() => ADBFactory.GetAdbClient().GetDevices(), cts.Token);
            var list = new List<DeviceInfoItem>();
            int id = 1;
            foreach (var device in devices)
            {
                cts.Token.ThrowIfCancellationRequested();
                var item = new DeviceInfoItem
                {
                    Id = id++,
                    Serial = device.Serial,
                    State = device.State.ToString(),
                    IsAllow = !NoAllowDeviceId.ContainsKey(device.Serial),
                    MarkName = "",
                    ADBServicePort = device.ADBServicePort == 0 ? AdbClient.AdbServerPort : device.ADBServicePort,
                };
                if (devicePhoneDic.TryGetValue(device.Serial, out var phone))
                {
                    item.MarkNo = phone.markNo;
                    item.MarkName = phone.markName;
                    if (device.State == DeviceState.Online)
                    {
                        item.Version = (await phone.ExecuteRemoteCommand2("getprop ro.build.version.release")).Output.FirstOrDefault();
                    }
                }
                list.Add(item);
            }
            return list;
        }

        public void StopDeviceListTask()
        {
            deviceListCts?.Cancel();
        }

        /// <summary>
        /// Connects every address of a range: "a.b.c.x-a.b.d.y" (as the Wi-Fi ADB window stores it)
        /// scans x..y of each subnet c..d, a lone "a.b.c.x" scans 1..255 of c.
        /// </summary>
        public void beginScanner(string address, bool isAuto, int port, int adbServicePort)
        {
            if (string.IsNullOrEmpty(address))
            {
                return;
            }
            var ends = address.Split('-');
            var parts = ends[0].Split('.');
            var prefix = string.Join(".", parts.Take(2));
            int.TryParse(parts.ElementAtOrDefault(2), out int subnet);
            int first = 1, last = 255, lastSubnet = subnet;
            var to = ends.Length == 2 ? ends[1].Split('.') : Array.Empty<string>();
            if (parts.Length == 4 && to.Length == 4 && int.TryParse(parts[3], out int a) && int.TryParse(to[2], out int c) && int.TryParse(to[3], out int b))
            {
                first = a;
                last = b;
                lastSubnet = c;
            }
            var hosts = Enumerable.Range(subnet, Math.Max(0, lastSubnet - subnet + 1))
                .SelectMany(x => Enumerable.Range(first, Math.Max(0, last - first + 1)).Select(i => $"{prefix}.{x}.{i}"));
            _ = Task.Run(async () =>
            {
                int successCount = 0;
                var option = new ParallelOptions { MaxDegreeOfParallelism = 32 };
                await Parallel.ForEachAsync(hosts, option, async (host, _) =>
                {
                    try
                    {
                        var result = await Task.Run(() => ADBFactory.ConnectDevice($"{host}:{port}", adbServicePort == 0 ? AdbClient.AdbServerPort : adbServicePort)).WaitAsync(TimeSpan.FromSeconds(5));
                        if (result != null && result.Contains("connected"))
                        {
                            Interlocked.Increment(ref successCount);
                        }
                    }
                    catch (Exception)
                    {
                    }
                });
                if (!isAuto)
                {
                    APIAdapter.OnScanComple(successCount, address);
                }
            });
        }

        /// <summary>
        /// Makes sure the helper app runs on the phone and has connected to the PC.
        /// </summary>
        public static async Task<bool> CheckAndStartAppService(string deviceId)
        {
            if (!devicePhoneDic.TryGetValue(deviceId, out var phone))
            {
                return false;
            }
            if (phone.isBeShare || MainWindow.AppService.TcpSocketSaeaSessions.ContainsKey(phone.GetRealSerial()))
            {
                return true;
            }
            if (!await phone.StartKeyboardServices())
            {
                return false;
            }
            for (int i = 0; i < 30; i++)
            {
                await Task.Delay(200);
                if (MainWindow.AppService.TcpSocketSaeaSessions.ContainsKey(phone.GetRealSerial()))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Restarts the small previews' servers, so new stream settings take effect (the host
        /// phones go through SetHostSetting).
        /// </summary>
        public static void SendAllPhoneRefush(bool isMust)
        {
            foreach (var phone in devicePhoneDic.Values.Where(x => !x.isBeShare && !x.isStop && !x.isHost))
            {
                phone.ffmpegDecoding?.SetQuality();
                phone.ReStartServer();
            }
        }

        /// <summary>
        /// Restarts the host phones' servers with the host settings.
        /// </summary>
        public static void SetHostSetting()
        {
            foreach (var phone in devicePhoneDic.Values.Where(x => x.isHost && !x.isBeShare && !x.isStop))
            {
                phone.ffmpegDecoding?.SetQuality();
                phone.ReStartServer();
            }
        }

        /// <summary>
        /// Sound is part of the server's start options, so the host servers start again.
        /// </summary>
        public void SetIsVoiceTips(string value)
        {
            SetHostSetting();
        }
        #endregion

        #region 显示
        public void setPar(string deviceId, double x, double y, double width, double height)
        {
            if (devicePhoneDic.TryGetValue(deviceId, out var phone) && phone.ffmpegDecoding != null)
            {
                phone.ffmpegDecoding.setPar(x, y, width, height);
            }
            else
            {
                setParCache[deviceId] = (x, y, width, height);
            }
        }

        /// <summary>
        /// The previews now on screen: only these are drawn.
        /// </summary>
        public void displayStatusChange(HashSet<string> displayIds)
        {
            EnableDeviceHashSet = new HashSet<string>(displayIds);
            foreach (var id in EnableDevice.Keys.Where(x => !displayIds.Contains(x)).ToList())
            {
                EnableDevice.TryRemove(id, out _);
            }
            foreach (var id in displayIds)
            {
                if (devicePhoneDic.TryGetValue(id, out var phone))
                {
                    EnableDevice[id] = phone;
                }
            }
        }

        public bool getDeviceIsHor(string deviceId)
        {
            return devicePhoneDic.TryGetValue(deviceId, out var phone) && phone.ffmpegDecoding != null && phone.ffmpegDecoding.CurrentIsHorizontal;
        }

        /// <summary>
        /// Preview size: the setting "size" (1 and up, default 3) scales a 9:16 thumbnail of
        /// 60 x 107.
        /// </summary>
        public int getSmallWidth()
        {
            return (int)(60 * ParseSize(PublicVar.Setting?.size, 3));
        }

        public int getSmallHeight()
        {
            return (int)(60 * 16 / 9.0 * ParseSize(PublicVar.Setting?.size, 3));
        }

        private static double ParseSize(string value, double defaultValue)
        {
            return double.TryParse(value?.Replace(",", "."), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var size) && size > 0 ? size : defaultValue;
        }

        /// <summary>
        /// Host view size: the phone's long side takes "hostsize" / 2 of the work area height
        /// (1.0 to 2.0, so half to all of it), keeping its aspect.
        /// </summary>
        public int getDeviceHostWidth(int width, int height)
        {
            if (width <= 0 || height <= 0)
            {
                return getSmallWidth();
            }
            return (int)(width * HostScale(width, height));
        }

        public int getDeviceHostHeight(int width, int height)
        {
            if (width <= 0 || height <= 0)
            {
                return getSmallHeight();
            }
            return (int)(height * HostScale(width, height));
        }

        private static double HostScale(int width, int height)
        {
            double maxHeight = System.Windows.SystemParameters.WorkArea.Height * ParseSize(PublicVar.Setting?.hostsize, 1.8) / 2;
            return maxHeight / Math.Max(width, height);
        }

        /// <summary>
        /// The small previews take the current small-view quality.
        /// </summary>
        public void setDecodeSmallScreenSize()
        {
            foreach (var phone in devicePhoneDic.Values.Where(x => !x.isHost && !x.isBeShare && !x.isStop))
            {
                phone.ffmpegDecoding?.SetQuality();
            }
        }

        public void setDecodeHostScreenSize()
        {
            foreach (var phone in devicePhoneDic.Values.Where(x => x.isHost && !x.isStop && x.ffmpegDecoding != null))
            {
                phone.ffmpegDecoding.SetHostScreen();
            }
        }

        public string getDeviceRemark(string deviceId)
        {
            var realId = devicePhoneDic.TryGetValue(deviceId, out var phone) ? phone.GetRealSerial() : deviceId;
            return PublicVar.LastConnectPhoneInfos.TryGetValue(realId, out var android) ? android.remark ?? "" : "";
        }

        public async Task setDeviceRemark(string deviceId, string remark)
        {
            var realId = devicePhoneDic.TryGetValue(deviceId, out var phone) ? phone.GetRealSerial() : deviceId;
            if (PublicVar.LastConnectPhoneInfos.TryGetValue(realId, out var android))
            {
                android.remark = remark;
                PublicVar.UpdatePhoneChangeAction.Post(android);
            }
            await Task.CompletedTask;
        }
        #endregion

        #region 输入
        /// <summary>
        /// Pointer event on the listed phones, with the routing of bathBasisOperate.
        /// </summary>
        public void bathPointerEvent2(List<string> deviceIds, PointerEventType type, float x, float y, float endx, float endy, bool issendAll = false)
        {
            if (deviceIds == null)
            {
                return;
            }
            if (isbeginRecord)
            {
                RecordOperateModelList.Add(new RecordOperateModel(RecordOperateType.bathPointerEvent, new string[] { "", ((int)type).ToString(), F(x), F(y), F(endx), F(endy) }, recordStartTime.ElapsedMilliseconds));
            }
            var isSynMouse = PublicVar.Setting.isMouseSyn == "1" || PublicVar.Setting.startSmallControl == "1" || issendAll;
            var phones = Phones(deviceIds).Where(x => x.isHost || isSynMouse).ToList();
            foreach (var phone in phones.Where(x => !x.isBeShare))
            {
                phone.PointerEvent(type, x, y, endx, endy);
            }
            foreach (var (service, ids) in ShareDevices(phones))
            {
                service.Write(CMD.bathPointerEvent2, new ProtoBuf.bathPointerEvent2 { DeviceIdStr = ids, Mask = (int)type, X = x, Y = y, Endx = endx, Endy = endy });
            }
        }

        private static IEnumerable<PhoneControl> Phones(IEnumerable<string> deviceIds)
        {
            return deviceIds.Select(x => x != null && devicePhoneDic.TryGetValue(x, out var phone) ? phone : null).Where(x => x != null);
        }

        /// <summary>
        /// The received phones among phones, by the share that carries them, named (comma-joined)
        /// as the sharing machine knows them.
        /// </summary>
        private static IEnumerable<(ShareService, string)> ShareDevices(IEnumerable<PhoneControl> phones)
        {
            foreach (var share in phones.Where(x => x.isBeShare).GroupBy(x => x.shareId))
            {
                if (ShareService.ShareServiceDic.TryGetValue(share.Key ?? "", out var service))
                {
                    yield return (service, string.Join(",", share.Select(x => x.shareOrideviceid)));
                }
            }
        }

        /// <summary>
        /// Control bytes for received phones go to the machines that share them; they perform them there.
        /// </summary>
        private static void SendShareControl(IEnumerable<PhoneControl> phones, byte[] data)
        {
            foreach (var (service, ids) in ShareDevices(phones))
            {
                service.Write(CMD.SendControlCommand, new ProtoBuf.SendControlCommand { Deviceids = ids, Data = ByteString.CopyFrom(data) });
            }
        }

        private static string F(float value)
        {
            return value.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Types text on the listed phones (set as clipboard and pasted).
        /// </summary>
        public static void SendText(string text, List<string> deviceIds, bool isEnter = false, bool isRecord = true)
        {
            if (string.IsNullOrEmpty(text) || deviceIds == null)
            {
                return;
            }
            if (isRecord && Instance.isbeginRecord)
            {
                Instance.RecordOperateModelList.Add(new RecordOperateModel(RecordOperateType.SendText, new string[] { "", text }, Instance.recordStartTime.ElapsedMilliseconds));
            }
            foreach (var deviceId in deviceIds)
            {
                if (devicePhoneDic.TryGetValue(deviceId, out var phone) && !phone.isBeShare)
                {
                    phone.SetClipboard(text, true);
                    if (isEnter)
                    {
                        _ = phone.ExecuteRemoteCommand2("input keyevent 66");
                    }
                }
            }
            var paste = PhoneControl.ClipboardBytes(text, true);
            SendShareControl(Phones(deviceIds), isEnter ? paste.Concat(PhoneControl.KeycodeBytes(66)).ToArray() : paste);
        }

        /// <summary>
        /// Copies PC text to the phones' clipboards; with isNewImeCopyV it is pasted as well.
        /// </summary>
        public static void ViceCopyText(bool isNewImeCopyV, bool isNew, string socketText, List<string> deviceIds)
        {
            if (deviceIds == null || (!isNew && string.IsNullOrEmpty(socketText)))
            {
                return;
            }
            foreach (var deviceId in deviceIds)
            {
                if (devicePhoneDic.TryGetValue(deviceId, out var phone) && !phone.isBeShare)
                {
                    phone.SetClipboard(socketText ?? "", isNewImeCopyV);
                }
            }
        }

        /// <summary>
        /// Sends a prepared control message (e.g. a HID keyboard report) to the phones.
        /// </summary>
        public static void SendScrcpyKeycodeControlHandle(byte[] msg, List<string> deviceIds)
        {
            if (msg == null || deviceIds == null)
            {
                return;
            }
            foreach (var deviceId in deviceIds)
            {
                if (devicePhoneDic.TryGetValue(deviceId, out var phone) && !phone.isBeShare)
                {
                    phone.SendControl(msg);
                }
            }
            SendShareControl(Phones(deviceIds), msg);
        }
        #endregion

        #region adb 命令
        private static async Task ForEachPhone(IEnumerable<string> deviceIds, Func<PhoneControl, Task> action, int parallel = 10)
        {
            if (deviceIds == null)
            {
                return;
            }
            var phones = deviceIds.Distinct().Select(x => devicePhoneDic.TryGetValue(x, out var p) ? p : null).Where(x => x != null && !x.isBeShare).ToList();
            await Parallel.ForEachAsync(phones, new ParallelOptions { MaxDegreeOfParallelism = parallel }, async (phone, _) =>
            {
                try
                {
                    await action(phone);
                }
                catch (Exception ex)
                {
                    FlashLogger.Error(phone.deviceId + " " + ex.Message);
                }
            });
        }

        /// <summary>
        /// Runs a command on the phones (PhoneControl.ExecuteCommand). The result holds each
        /// phone's output (only that of deviceId when it is given).
        /// </summary>
        public async Task<ConcurrentDictionary<string, List<string>>> executeCommand(List<string> deviceIds, string command, string deviceId = null)
        {
            var result = new ConcurrentDictionary<string, List<string>>();
            command = command?.Trim() ?? "";
            await ForEachPhone(deviceIds, async phone =>
            {
                var ret = await phone.ExecuteCommand(command);
                if (deviceId == null || deviceId == phone.deviceId)
                {
                    result[phone.deviceId] = ret.Output.Concat(ret.Error).ToList();
                }
            });
            return result;
        }

        /// <summary>
        /// Ends a running screen recording (SIGINT, so the file is finished).
        /// </summary>
        public async Task executeStopRecord(List<string> deviceIds)
        {
            await ForEachPhone(deviceIds, phone => phone.ExecuteRemoteCommand2("pkill -2 screenrecord"));
        }

        public async Task clearMemory(List<string> deviceIds)
        {
            await ForEachPhone(deviceIds, async phone =>
            {
                await phone.ExecuteRemoteCommand2("am kill-all");
                await phone.ExecuteRemoteCommand2("input keyevent 3");
            });
        }

        /// <summary>
        /// Opens the file manager (isFile) or the gallery on the phones.
        /// </summary>
        public async Task startFileManage(List<string> deviceIds, bool isFile)
        {
            var command = isFile
                ? "am start -a android.intent.action.VIEW -d content://com.android.externalstorage.documents/root/primary"
                : "am start -a android.intent.action.VIEW -t image/*";
            await ForEachPhone(deviceIds, phone => phone.ExecuteRemoteCommand2(command));
        }

        /// <summary>
        /// Density ("wm density") and size (ReadScreenSize) of the phone; an override wins.
        /// </summary>
        public async Task<Tuple<int, int, int>> queryDpi(string deviceId)
        {
            if (!devicePhoneDic.TryGetValue(deviceId, out var phone))
            {
                return new Tuple<int, int, int>(0, 0, 0);
            }
            int dpi = LastNumber((await phone.ExecuteRemoteCommand2("wm density")).Output);
            var (w, h) = await phone.ReadScreenSize();
            return new Tuple<int, int, int>(dpi, w, h);
        }

        private static int LastNumber(List<string> lines)
        {
            int value = 0;
            foreach (var line in lines)
            {
                if (int.TryParse(line.Split(':').Last().Trim(), out var v))
                {
                    value = v;
                }
            }
            return value;
        }

        public async Task modifyWMSize(List<string> deviceIds, int width, int height, int dpi)
        {
            await ForEachPhone(deviceIds, async phone =>
            {
                await phone.ExecuteRemoteCommand2($"wm size {width}x{height}");
                if (dpi > 0)
                {
                    await phone.ExecuteRemoteCommand2($"wm density {dpi}");
                }
                WMSize[phone.deviceId] = $"{width}x{height}";
            });
        }

        public async Task resetMSize(List<string> deviceIds, bool isDpi)
        {
            await ForEachPhone(deviceIds, async phone =>
            {
                await phone.ExecuteRemoteCommand2("wm size reset");
                if (isDpi)
                {
                    await phone.ExecuteRemoteCommand2("wm density reset");
                }
                WMSize.TryRemove(phone.deviceId, out _);
            });
        }

        /// <summary>
        /// The Wi-Fi address of each phone (wlan0); a phone without one is left out.
        /// </summary>
        public async Task<Dictionary<string, string>> getIp(List<string> deviceIds)
        {
            var result = new ConcurrentDictionary<string, string>();
            await ForEachPhone(deviceIds, async phone =>
            {
                var output = (await phone.ExecuteRemoteCommand2("ip -f inet addr show wlan0")).Output;
                var line = output.FirstOrDefault(x => x.Trim().StartsWith("inet "));
                if (line != null)
                {
                    result[phone.deviceId] = line.Trim().Split(' ')[1].Split('/')[0];
                }
            });
            return new Dictionary<string, string>(result);
        }

        /// <summary>
        /// USB phones switch to adb over Wi-Fi (tcpip 5555, then connect); returns the numbers of
        /// the phones switched.
        /// </summary>
        public async Task<List<int>> changeOtg(List<string> deviceIds)
        {
            var ips = await getIp(deviceIds);
            var numbers = new ConcurrentBag<int>();
            await ForEachPhone(deviceIds, async phone =>
            {
                if (phone.connectType != ConnectType.USB || !ips.TryGetValue(phone.deviceId, out var ip) || string.IsNullOrEmpty(ip))
                {
                    return;
                }
                await phone.ExecuteAdb("tcpip 5555");
                await Task.Delay(2000);
                var ret = ADBFactory.ConnectDevice($"{ip}:5555", phone.adbServicePort);
                if (ret != null && ret.Contains("connected"))
                {
                    numbers.Add(phone.markNo);
                }
            });
            return numbers.OrderBy(x => x).ToList();
        }

        /// <summary>
        /// Phones on Wi-Fi adb go back to USB: adb listens on USB again and the network link is
        /// dropped.
        /// </summary>
        public async Task<List<int>> changeUsb(List<string> deviceIds)
        {
            var numbers = new ConcurrentBag<int>();
            await ForEachPhone(deviceIds, async phone =>
            {
                if (phone.connectType != ConnectType.OTG)
                {
                    return;
                }
                var ret = await phone.ExecuteAdb("usb");
                if (ret.ExitCode == 0)
                {
                    numbers.Add(phone.markNo);
                }
            });
            return numbers.OrderBy(x => x).ToList();
        }

        /// <summary>
        /// Sets a wallpaper showing the phone's number, so phones can be told apart.
        /// </summary>
        public void wallpaperSend(string deviceId, string number)
        {
            if (!devicePhoneDic.TryGetValue(deviceId, out var phone))
            {
                return;
            }
            _ = Task.Run(async () =>
            {
                var local = Path.Combine(Path.GetTempPath(), $"wallpaper_{number}_{Guid.NewGuid():N}.png");
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    var visual = new System.Windows.Media.DrawingVisual();
                    using (var dc = visual.RenderOpen())
                    {
                        dc.DrawRectangle(System.Windows.Media.Brushes.Black, null, new System.Windows.Rect(0, 0, 1080, 1920));
                        var text = new System.Windows.Media.FormattedText(number, System.Globalization.CultureInfo.InvariantCulture, System.Windows.FlowDirection.LeftToRight,
                            new System.Windows.Media.Typeface("Arial"), 400, System.Windows.Media.Brushes.White, 1);
                        dc.DrawText(text, new System.Windows.Point((1080 - text.Width) / 2, (1920 - text.Height) / 2));
                    }
                    var bitmap = new System.Windows.Media.Imaging.RenderTargetBitmap(1080, 1920, 96, 96, System.Windows.Media.PixelFormats.Pbgra32);
                    bitmap.Render(visual);
                    var encoder = new System.Windows.Media.Imaging.PngBitmapEncoder();
                    encoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(bitmap));
                    using var stream = File.Create(local);
                    encoder.Save(stream);
                });
                var remote = $"/sdcard/Pictures/wallpaper_{number}.png";
                await phone.ExecuteAdb($"push \"{local}\" {remote}");
                File.Delete(local);
                await phone.ExecuteRemoteCommand2($"am broadcast -a android.intent.action.MEDIA_SCANNER_SCAN_FILE -d file://{remote}");
                await phone.ExecuteRemoteCommand2($"am start -a android.intent.action.ATTACH_DATA -d file://{remote} -t image/png");
            });
        }

        /// <summary>
        /// Installs the helper app (input method) on the phones and starts it.
        /// </summary>
        public async Task reInstallValdeTec(List<string> deviceIds)
        {
            await ForEachPhone(deviceIds, async phone =>
            {
                // Without the apk beside the program the phone keeps what it has.
                if (File.Exists(PhoneControl.appApkPath))
                {
                    phone.IsInstallValdeTec = false;
                }
                await phone.StartKeyboardServices();
            }, 5);
        }

        public async Task reInstallAutojs(List<string> deviceIds)
        {
            await ForEachPhone(deviceIds, phone => phone.ExecuteAdb($"install -r -g \"{PhoneControl.autojsPath}\""), 5);
        }

        /// <summary>
        /// Stops AutoJs scripts on the phones (the script app is stopped).
        /// </summary>
        public void stopAutoJs(List<string> deviceIds, string filePath = null)
        {
            _ = ForEachPhone(deviceIds, phone => phone.ExecuteRemoteCommand2("am force-stop " + PhoneControl.AutojsPackage));
        }

        /// <summary>
        /// Stops batch scripts: the phones' script runs are flagged and their pending lines dropped.
        /// </summary>
        public void stopBat(List<string> deviceIds, string filePath = null)
        {
            foreach (var deviceId in deviceIds ?? new List<string>())
            {
                if (devicePhoneDic.TryGetValue(deviceId, out var phone))
                {
                    phone.StopBat();
                }
            }
        }
        #endregion

        #region 应用管理
        /// <summary>
        /// The user-installed apps of a phone (package and apk path).
        /// </summary>
        public async Task<List<AppManagItem>> getAppManagInfo(string deviceId)
        {
            if (!devicePhoneDic.TryGetValue(deviceId, out var phone))
            {
                return null;
            }
            var output = (await phone.ExecuteRemoteCommand2("pm list packages -3 -f")).Output;
            var list = new List<AppManagItem>();
            foreach (var line in output.Where(x => x.StartsWith("package:")))
            {
                // package:/data/app/.../base.apk=com.example
                var body = line.Substring(8);
                int eq = body.LastIndexOf('=');
                if (eq <= 0)
                {
                    continue;
                }
                list.Add(new AppManagItem { name = body.Substring(eq + 1), pagename = body.Substring(eq + 1), path = body.Substring(0, eq), activity = "" });
            }
            return list.OrderBy(x => x.pagename).ToList();
        }

        public async Task executeAppManagInfo(List<string> deviceIds, string pagename, string activity, AppManagInfoType type)
        {
            string command = type switch
            {
                AppManagInfoType.start => string.IsNullOrEmpty(activity) ? $"monkey -p {pagename} -c android.intent.category.LAUNCHER 1" : $"am start -n {pagename}/{activity}",
                AppManagInfoType.stop => $"am force-stop {pagename}",
                AppManagInfoType.unstall => $"pm uninstall {pagename}",
                _ => $"pm clear {pagename}",
            };
            await ForEachPhone(deviceIds, phone => phone.ExecuteRemoteCommand2(command));
        }

        /// <summary>
        /// Copies an app's apk to the PC folder.
        /// </summary>
        public async Task<UIResponse> pullApkSave(string deviceId, string name, string pagename, string path)
        {
            if (!devicePhoneDic.TryGetValue(deviceId, out var phone))
            {
                return UIResponse.Fail("device no find");
            }
            Directory.CreateDirectory(path);
            var target = Path.Combine(path, (string.IsNullOrEmpty(name) ? pagename : name) + ".apk");
            var apk = (await phone.ExecuteRemoteCommand2("pm path " + pagename)).Output.FirstOrDefault(x => x.StartsWith("package:"));
            if (apk == null)
            {
                APIAdapter.pullApkSaveNotice(false, target, pagename);
                return UIResponse.Fail("apk no find");
            }
            var ret = await phone.ExecuteAdb($"pull {apk.Substring(8)} \"{target}\"");
            APIAdapter.pullApkSaveNotice(ret.ExitCode == 0, target, pagename);
            return ret.ExitCode == 0 ? UIResponse.Success("", target) : UIResponse.Fail(string.Join("\n", ret.Error));
        }
        #endregion

        #region 文件
        /// <summary>
        /// Files and folders in a phone folder.
        /// </summary>
        public async Task<List<FileData>> getFile(string deviceId, string root)
        {
            if (!devicePhoneDic.TryGetValue(deviceId, out var phone))
            {
                return new List<FileData>();
            }
            var output = (await phone.ExecuteRemoteCommand2($"ls -1 -p {ShellPath(root + "/")}")).Output;
            return output.Where(x => x.Length > 0 && !x.StartsWith("ls:")).Select(x => new FileData { isFile = !x.EndsWith("/"), Name = x.TrimEnd('/') }).ToList();
        }

        /// <summary>
        /// The folders in a phone folder.
        /// </summary>
        public async Task<List<string>> getCatalog(string deviceId, string root)
        {
            return (await getFile(deviceId, root)).Where(x => !x.isFile).Select(x => x.Name).ToList();
        }

        /// <summary>
        /// Pulls a phone file or folder to the PC; progress goes 0 to 100.
        /// </summary>
        public async Task<UIResponse> pullFileSave(string deviceId, string path, string savePath, IProgress<int> progress, CancellationTokenSource cts)
        {
            if (!devicePhoneDic.TryGetValue(deviceId, out var phone))
            {
                return UIResponse.Fail("device no find");
            }
            if (cts != null && cts.IsCancellationRequested)
            {
                return UIResponse.Fail("cancel");
            }
            progress?.Report(0);
            Directory.CreateDirectory(savePath);
            // A drive root ends in \, which would escape the closing quote.
            var ret = await phone.ExecuteAdb($"pull -a \"{path}\" \"{(savePath.EndsWith('\\') ? savePath + "\\" : savePath)}\"");
            progress?.Report(100);
            return ret.ExitCode == 0 ? UIResponse.Success("", savePath) : UIResponse.Fail(string.Join("\n", ret.Error));
        }

        public async Task<UIResponse> deleteFileSave(string deviceId, string path, bool isFolder)
        {
            if (!devicePhoneDic.TryGetValue(deviceId, out var phone))
            {
                return UIResponse.Fail("device no find");
            }
            var ret = await phone.ExecuteRemoteCommand2(isFolder ? $"rm -rf {ShellPath(path)}" : $"rm -f {ShellPath(path)}");
            return ret.ExitCode == 0 ? UIResponse.Success("") : UIResponse.Fail(string.Join("\n", ret.Error));
        }

        /// <summary>
        /// A phone path as one word of the phone's shell: adb hands the shell words on unquoted.
        /// </summary>
        private static string ShellPath(string path)
        {
            return "'" + path.Replace("'", "'\\''") + "'";
        }

        /// <summary>
        /// One file of a distribution: the files in the sub-folder named after a phone's number
        /// go to that phone.
        /// </summary>
        public class FileDistributeInfo
        {
            public string deviceId { get; set; }
            public int deviceNo { get; set; }
            public string filePath { get; set; }
        }

        /// <summary>
        /// Pushes every file of folder/&lt;number&gt;/ to the phone with that number (into
        /// /sdcard/Download), reporting progress through APIAdapter; returns the files planned.
        /// </summary>
        public List<FileDistributeInfo> beginFileDistributeSend(string folder)
        {
            if (!Directory.Exists(folder))
            {
                return null;
            }
            var list = new List<FileDistributeInfo>();
            foreach (var dir in Directory.GetDirectories(folder))
            {
                if (!int.TryParse(Path.GetFileName(dir), out var no))
                {
                    continue;
                }
                var phone = devicePhoneDic.Values.FirstOrDefault(x => x.markNo == no && !x.isBeShare && !x.isStop);
                if (phone == null)
                {
                    continue;
                }
                list.AddRange(Directory.GetFiles(dir).Select(f => new FileDistributeInfo { deviceId = phone.deviceId, deviceNo = no, filePath = f }));
            }
            foreach (var group in list.GroupBy(x => x.deviceId))
            {
                SendFiles(group.Key, group.Select(x => x.filePath).ToList(), true, false);
            }
            return list;
        }

        /// <summary>
        /// Sends the files to every listed phone; apks are installed (with isAutoInstall) and the
        /// other files go to SendFileFolder.
        /// </summary>
        public void beginSendFile(List<ValdeTec.Model.FileInfo> fileInfos, List<string> deviceIds, bool isAutoInstall)
        {
            var paths = fileInfos.Select(x => x.FileName).ToList();
            foreach (var deviceId in deviceIds.Distinct())
            {
                SendFiles(deviceId, paths, false, isAutoInstall);
            }
        }

        private void SendFiles(string deviceId, List<string> paths, bool isDistribute, bool isAutoInstall)
        {
            var cts = new CancellationTokenSource();
            sendFileCts[deviceId] = cts;
            _ = Task.Run(async () =>
            {
                if (!devicePhoneDic.TryGetValue(deviceId, out var phone))
                {
                    // The windows count one Fail per file owed to the phone.
                    for (int i = 0; i < paths.Count; i++)
                    {
                        APIAdapter.OnSendFileNotifyFail(deviceId, 0, Path.GetFileName(paths[i]), i + 1, isDistribute);
                    }
                    sendFileCts.TryRemove(new KeyValuePair<string, CancellationTokenSource>(deviceId, cts));
                    return;
                }
                APIAdapter.OnSendFileNotifyBegin(paths.Count, deviceId, isDistribute);
                int success = 0, fail = 0;
                foreach (var path in paths)
                {
                    if (cts.IsCancellationRequested)
                    {
                        break;
                    }
                    bool isApk = isAutoInstall && (path.EndsWith(".apk", StringComparison.OrdinalIgnoreCase) || path.EndsWith(".apk.1", StringComparison.OrdinalIgnoreCase));
                    bool isXapk = isAutoInstall && path.EndsWith(".xapk", StringComparison.OrdinalIgnoreCase);
                    PhoneControl.ShellResult ret;
                    try
                    {
                        ret = isApk ? await InstallApk(phone, path)
                            : isXapk ? await InstallXapk(phone, path)
                            : await phone.ExecuteAdb($"push \"{path}\" \"{SendFileFolder(path)}\"");
                    }
                    catch (Exception ex)
                    {
                        // e.g. the file was moved away: the phone is told of a failed file.
                        FlashLogger.Error("send " + path, ex);
                        ret = new PhoneControl.ShellResult { ExitCode = 1 };
                    }
                    // A stopped send reports nothing more; the windows have settled its rows.
                    if (cts.IsCancellationRequested)
                    {
                        break;
                    }
                    if (ret.ExitCode == 0)
                    {
                        // A file before the phone's last moves its bar by one file's share (count
                        // 1 of 1); -1 then ends the file.
                        if (success + fail < paths.Count - 1)
                        {
                            APIAdapter.OnSendFileNotifySuccess(deviceId, 1, Path.GetFileName(path), fail, 1, isDistribute);
                        }
                        success++;
                        APIAdapter.OnSendFileNotifySuccess(deviceId, -1, Path.GetFileName(path), fail, paths.Count, isDistribute);
                    }
                    else
                    {
                        fail++;
                        APIAdapter.OnSendFileNotifyFail(deviceId, success, Path.GetFileName(path), fail, isDistribute);
                    }
                }
                sendFileCts.TryRemove(new KeyValuePair<string, CancellationTokenSource>(deviceId, cts));
            });
        }

        /// <summary>
        /// adb installs only files named .apk, so an .apk.1 goes through a copy.
        /// </summary>
        private static async Task<PhoneControl.ShellResult> InstallApk(PhoneControl phone, string path)
        {
            if (path.EndsWith(".apk", StringComparison.OrdinalIgnoreCase))
            {
                return await phone.ExecuteAdb($"install -r -g \"{path}\"");
            }
            var copy = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".apk");
            File.Copy(path, copy);
            try
            {
                return await phone.ExecuteAdb($"install -r -g \"{copy}\"");
            }
            finally
            {
                File.Delete(copy);
            }
        }

        /// <summary>
        /// An .xapk is a zip of split apks (installed together) and obb data (pushed to
        /// /sdcard/Android/obb).
        /// </summary>
        private static async Task<PhoneControl.ShellResult> InstallXapk(PhoneControl phone, string path)
        {
            var dir = Directory.CreateTempSubdirectory("xapk-").FullName;
            try
            {
                System.IO.Compression.ZipFile.ExtractToDirectory(path, dir);
                var apks = Directory.GetFiles(dir, "*.apk");
                var ret = await phone.ExecuteAdb("install-multiple -r -g " + string.Join(" ", apks.Select(x => $"\"{x}\"")));
                var obb = Path.Combine(dir, "Android", "obb");
                if (ret.ExitCode == 0 && Directory.Exists(obb))
                {
                    ret = await phone.ExecuteAdb($"push \"{obb}\" /sdcard/Android/");
                }
                return ret;
            }
            catch (Exception ex)
            {
                FlashLogger.Error("xapk " + path, ex);
                return new PhoneControl.ShellResult { ExitCode = 1 };
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        /// <summary>
        /// A sent file's folder on the phone: pictures go to the camera folder when isImgDCIMPath
        /// is on, everything else to fileSavePath (/sdcard/Download when unset).
        /// </summary>
        private static string SendFileFolder(string path)
        {
            var isImage = new[] { ".jpg", ".jpeg", ".png", ".gif", ".bmp", ".webp" }.Contains(Path.GetExtension(path).ToLowerInvariant());
            if (isImage && PublicVar.Setting.isImgDCIMPath == "1")
            {
                return "/sdcard/DCIM/Camera/";
            }
            return (string.IsNullOrEmpty(PublicVar.Setting.fileSavePath) ? "/sdcard/Download" : PublicVar.Setting.fileSavePath).TrimEnd('/') + "/";
        }

        public void stopSendFile(List<string> deviceIds, string fileName)
        {
            foreach (var deviceId in deviceIds ?? new List<string>())
            {
                if (sendFileCts.TryRemove(deviceId, out var cts))
                {
                    cts.Cancel();
                }
            }
        }
        #endregion

        #region 通讯录
        /// <summary>
        /// Imports contacts: a vCard of the given version is pushed and opened by the contacts
        /// app.
        /// </summary>
        public async Task<UIResponse> importBooks(List<string> deviceIds, List<BooksModel> books, string ver)
        {
            if (books == null || books.Count == 0)
            {
                return UIResponse.Fail("no books");
            }
            var vcf = new StringBuilder();
            foreach (var book in books)
            {
                vcf.Append("BEGIN:VCARD\r\nVERSION:").Append(ver).Append("\r\n");
                vcf.Append(ver == "2.1" ? "N;CHARSET=UTF-8:" : "N:").Append(book.name).Append(";;;;\r\n");
                vcf.Append(ver == "2.1" ? "FN;CHARSET=UTF-8:" : "FN:").Append(book.name).Append("\r\n");
                vcf.Append(ver == "2.1" ? "TEL;CELL:" : "TEL;TYPE=CELL:").Append(book.phone).Append("\r\nEND:VCARD\r\n");
            }
            var local = Path.Combine(Path.GetTempPath(), $"contacts_{Guid.NewGuid():N}.vcf");
            await File.WriteAllTextAsync(local, vcf.ToString(), new UTF8Encoding(false));
            int okCount = 0;
            await ForEachPhone(deviceIds, async phone =>
            {
                var remote = "/sdcard/Download/contacts.vcf";
                var push = await phone.ExecuteAdb($"push \"{local}\" {remote}");
                var open = await phone.ExecuteRemoteCommand2($"am start -a android.intent.action.VIEW -d file://{remote} -t text/x-vcard");
                if (push.ExitCode == 0 && open.ExitCode == 0)
                {
                    Interlocked.Increment(ref okCount);
                }
            });
            File.Delete(local);
            return okCount > 0 ? UIResponse.Success("") : UIResponse.Fail("import fail");
        }

        /// <summary>
        /// Deletes all contacts of the phones.
        /// </summary>
        public async Task<UIResponse> clearImportBooks(List<string> deviceIds)
        {
            await ForEachPhone(deviceIds, phone => phone.ExecuteRemoteCommand2("content delete --uri content://com.android.contacts/raw_contacts"));
            return UIResponse.Success("");
        }
        #endregion

        #region 录制
        public UIResponse beginRecordOperate()
        {
            if (isbeginRecord)
            {
                return UIResponse.Fail("recording");
            }
            RecordOperateModelList = new List<RecordOperateModel>();
            recordStartTime.Restart();
            isbeginRecord = true;
            return UIResponse.Success("");
        }

        /// <summary>
        /// Ends recording; with a name the steps are saved as Scripts/&lt;name&gt;.App (JSON).
        /// </summary>
        public UIResponse endRecordOperate(string fileName)
        {
            bool wasRecording = isbeginRecord;
            isbeginRecord = false;
            recordStartTime.Stop();
            if (string.IsNullOrEmpty(fileName))
            {
                return UIResponse.Success("");
            }
            // Steps of an earlier recording are not saved again.
            if (!wasRecording || RecordOperateModelList.Count == 0)
            {
                return UIResponse.Fail("no operate");
            }
            var folder = Path.Combine(PublicVar.AppPath, MainWindow.RecordOperate);
            Directory.CreateDirectory(folder);
            var path = Path.Combine(folder, fileName.EndsWith(MainWindow.RecordSuffix) ? fileName : fileName + MainWindow.RecordSuffix);
            if (File.Exists(path))
            {
                return UIResponse.Fail("file exist");
            }
            File.WriteAllText(path, JsonConvert.SerializeObject(RecordOperateModelList));
            return UIResponse.Success("", path);
        }

        public void removeCurrentOperateFile(string fileName)
        {
            var path = Path.Combine(PublicVar.AppPath, MainWindow.RecordOperate, fileName);
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }

        /// <summary>
        /// Replays a recording on the phones exectCount times, with "min" or "min-max" seconds
        /// between runs (RepeatRuns). Returns the tracking item for stopRecordOperate.
        /// </summary>
        public UIResponse executeRecordOperateAll(string fileName, List<string> deviceIds, string runtime, int exectCount)
        {
            var path = Path.Combine(PublicVar.AppPath, MainWindow.RecordOperate, fileName);
            if (!File.Exists(path))
            {
                return new UIResponse() { Code = UIResponseCode.Failed, Message = "file no exist" };
            }
            var steps = JsonConvert.DeserializeObject<List<RecordOperateModel>>(File.ReadAllText(path)) ?? new List<RecordOperateModel>();
            var item = new RecordIngItem
            {
                id = Guid.NewGuid().ToString(),
                deviceIdSt = deviceIds,
                selectCount = deviceIds.Count,
                exectCount = exectCount,
                fileName = fileName,
                ranDomTtime = runtime,
                isStopRecordOperate = false,
                _cancellationTokenSources = new CancellationTokenSource()
            };
            var token = item._cancellationTokenSources.Token;
            _ = Task.Run(async () =>
            {
                await RepeatRuns(item, async () =>
                {
                    double last = 0;
                    foreach (var step in steps)
                    {
                        await Task.Delay(TimeSpan.FromMilliseconds(Math.Max(0, step.Interval - last)), token);
                        last = step.Interval;
                        ReplayStep(step, deviceIds);
                    }
                });
                // A stopped run's card is already gone.
                if (!item.isStopRecordOperate)
                {
                    APIAdapter.ExecuteRecordOperateComple(item);
                }
            });
            return new UIResponse() { Code = UIResponseCode.Success, Data = item };
        }

        private void ReplayStep(RecordOperateModel step, List<string> deviceIds)
        {
            var p = step.Parameter ?? Array.Empty<string>();
            var inv = System.Globalization.CultureInfo.InvariantCulture;
            switch (step.RecordOperateType)
            {
                case RecordOperateType.bathBasisOperate:
                    bathBasisOperate(deviceIds, (BasisOperateType)int.Parse(p[1]), true);
                    break;
                case RecordOperateType.gameBasisOperate:
                    gameBasisOperate(deviceIds, JsonHelper.ToObject<KeyMapNode>(p[1]), bool.Parse(p[2]));
                    break;
                case RecordOperateType.bathScreenshot:
                    bathScreenshot(deviceIds, bool.Parse(p[1]), bool.Parse(p[2]));
                    break;
                case RecordOperateType.executeAutoJs:
                    executeAutoJs(deviceIds, p[1], p[2]);
                    break;
                case RecordOperateType.bathPointerEvent:
                    bathPointerEvent2(deviceIds, (PointerEventType)int.Parse(p[1]), float.Parse(p[2], inv), float.Parse(p[3], inv), float.Parse(p[4], inv), float.Parse(p[5], inv), true);
                    break;
                case RecordOperateType.SendText:
                    SendText(p[1], deviceIds, false, false);
                    break;
            }
        }

        public void stopRecordOperate(RecordIngItem item)
        {
            if (!item.isStopRecordOperate)
            {
                item.isStopRecordOperate = true;
                item._cancellationTokenSources?.Cancel();
            }
        }
        #endregion

        #region 脚本
        /// <summary>
        /// Runs a script on the phones item.exectCount times (RepeatRuns). .js and batch scripts
        /// run alike (executeAutoJs tells them apart).
        /// </summary>
        private Task javascriptControl(string filePath, List<string> deviceIds, RecordIngItem item, int exectCount, int minTimeSecond, bool isRandomTime) => batControl(filePath, deviceIds, item, exectCount, minTimeSecond, isRandomTime);

        private async Task batControl(string filePath, List<string> deviceIds, RecordIngItem item, int exectCount, int minTimeSecond, bool isRandomTime)
        {
            await RepeatRuns(item, async () =>
            {
                // Only phones still tracked for this run get the script.
                var tracked = excuteDevicesTask.TryGetValue(item.id, out var items) ? items : new List<AutojsOperateItem>();
                // Each phone's end (APIAdapter.BatEnd/AutoJsEnd, from the sharing machine for a received phone) clears its isIng; a phone not here counts as ended.
                foreach (var x in tracked)
                {
                    x.isIng = devicePhoneDic.ContainsKey(x.deviceId);
                }
                executeAutoJs(tracked.Select(x => x.deviceId).ToList(), filePath, item.id);
                while (tracked.Any(x => x.isIng && devicePhoneDic.ContainsKey(x.deviceId)))
                {
                    await Task.Delay(500, item._cancellationTokenSources.Token);
                }
            });
            excuteDevicesTask.TryRemove(item.id, out _);
            if (!item.isStopRecordOperate)
            {
                APIAdapter.ExecuteAutojsOperateComple(item);
            }
        }

        /// <summary>
        /// Runs run item.exectCount times (at least once) until the item is cancelled, waiting
        /// between runs a random whole number of seconds within item.ranDomTtime ("min" or
        /// "min-max").
        /// </summary>
        private static async Task RepeatRuns(RecordIngItem item, Func<Task> run)
        {
            var times = (item.ranDomTtime ?? "").Split('-');
            int.TryParse(times[0], out var min);
            int max = times.Length > 1 && int.TryParse(times[1], out var m) ? m : min;
            var token = item._cancellationTokenSources.Token;
            try
            {
                for (int i = 0; i < Math.Max(1, item.exectCount) && !token.IsCancellationRequested; i++)
                {
                    if (i > 0)
                    {
                        await Task.Delay(TimeSpan.FromSeconds(Random.Shared.Next(Math.Min(min, max), Math.Max(min, max) + 1)), token);
                    }
                    await run();
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                // A step that fails (e.g. a script file gone) ends the run; it is still reported.
                FlashLogger.Error("run " + item.fileName, ex);
            }
        }
        #endregion
    }
}
