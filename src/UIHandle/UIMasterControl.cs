/*
 * Dispatches operations from the master console to the phones in devicePhoneDic: basic and
 * game-key operations, screenshots, clipboard reads, control switching, foreground-app queries and
 * script runs. Most methods sort the target ids into local phones and shared phones. Local phones
 * are called directly on the phone object. For shared phones (isBeShare), the original device ids
 * are grouped by shareId, and one UDP message per share session goes out through
 * ShareService.ShareServiceDic. While isbeginRecord is set, several methods first append a
 * RecordOperateModel stamped with recordStartTime's elapsed milliseconds. Script runs are tracked
 * in excuteDevicesTask under a RecordIngItem id, which stopAutojsOperate and removeAutojsDevice
 * later prune.
 */
using ValdeTec.Api.Model;
using ValdeTec.Controls;
using ValdeTec.Model;
using ValdeTec.Models;
using ValdeTec.Network;
using UDPSDK = ValdeTec.Network.UDPSDK;
using static ValdeTec.ScrcpyNet.GameKeyboard;
using ValdeTec.Sqllite.Entities;
using ValdeTec.Tools;
using ValdeTec.Views.Windows;
using log4net;
using ScrcpyNet;
using System.Collections.Concurrent;
using System.IO;

namespace ValdeTec.UIHandle
{
    public partial class UIMasterControl
    {
        /// <summary>
        /// Sends one basic operation type to every listed device that is found in devicePhoneDic. A
        /// host phone always gets it. A non-host phone gets it only when mouse sync or small
        /// control is switched on in settings, or when issendAll is true.
        /// </summary>
        public void bathBasisOperate(List<string> deviceIds, BasisOperateType type, bool issendAll = false)
        {
            // A null list returns at once, so nothing is recorded, no screen state changes and
            // nothing is sent.
            if (deviceIds == null)
            {
                return;
            }
            // The recorded arguments leave the first slot empty and store the operation as its
            // integer text, so a replay has to parse that number back into a BasisOperateType.
            if (isbeginRecord)
            {
                RecordOperateModelList.Add(new RecordOperateModel(RecordOperateType.bathBasisOperate, new string[] { "", Convert.ToInt32(type).ToString() }, recordStartTime.ElapsedMilliseconds));// 记录当前时间
            }
            // StopScreen marks each id in StopScreenDic and OpenScreen removes it, before any
            // dispatch and even for ids missing from devicePhoneDic. TryAdd leaves an existing
            // entry untouched on a duplicate id.
            if (type == BasisOperateType.StopScreen)
            {
                foreach (var deviceId in deviceIds)
                {
                    StopScreenDic.TryAdd(deviceId, false);
                }
            }
            else if (type == BasisOperateType.OpenScreen)
            {
                foreach (var deviceId in deviceIds)
                {
                    StopScreenDic.Remove(deviceId, out _);
                }
            }
            // Maps a share session id to the original device ids on the sharing side, so each
            // session receives a single batched message.
            var shareDeviceDic = new Dictionary<string, List<string>>();
            // The setting flags are strings compared with "1". Passing issendAll as true turns
            // sync on whatever the settings say.
            var isSynMouse = (PublicVar.Setting.isMouseSyn == "1" || PublicVar.Setting.startSmallControl == "1") || issendAll;// 是否鼠标同步
            // This keyboard branch and the branch below route devices by the same rules: host
            // first, then non-host only under sync, and shared phones batched by shareId.
            if (type == BasisOperateType.Keyboard)// 键盘单独处理
            {
                foreach (var deviceId in deviceIds)
                {
                    // Null ids and ids without a phone entry are skipped without error.
                    if (deviceId != null && devicePhoneDic.TryGetValue(deviceId, out var phone))
                    {
                        if (phone.isHost)
                        {
                            // A shared host phone is not operated locally; its original id is
                            // queued for its share session instead.
                            if (phone.isBeShare)
                            {
                                // The first phone seen for a shareId creates the list and later
                                // phones append to it. For example, two phones on session "s1" end
                                // up as one entry holding both original ids.
                                if (!shareDeviceDic.ContainsKey(phone.shareId))
                                {
                                    shareDeviceDic.Add(phone.shareId, new List<string> { phone.shareOrideviceid });
                                }
                                else
                                {
                                    shareDeviceDic[phone.shareId].Add(phone.shareOrideviceid);
                                }
                            }
                            else
                            {
                                // A local host phone performs the operation itself, immediately
                                // and in list order.
                                phone.BasisOperate(type);
                            }
                        }
                        else
                        {
                            // When sync is off, non-host phones are dropped entirely, whether they
                            // are local or shared.
                            if (isSynMouse)
                            {
                                if (phone.isBeShare)
                                {
                                    if (!shareDeviceDic.ContainsKey(phone.shareId))
                                    {
                                        shareDeviceDic.Add(phone.shareId, new List<string> { phone.shareOrideviceid });
                                    }
                                    else
                                    {
                                        shareDeviceDic[phone.shareId].Add(phone.shareOrideviceid);
                                    }
                                }
                                else
                                {
                                    phone.BasisOperate(type);
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                foreach (var deviceId in deviceIds)
                {
                    if (deviceId != null && devicePhoneDic.TryGetValue(deviceId, out var phone))
                    {
                        if (phone.isHost)
                        {
                            if (phone.isBeShare)
                            {
                                if (!shareDeviceDic.ContainsKey(phone.shareId))
                                {
                                    shareDeviceDic.Add(phone.shareId, new List<string> { phone.shareOrideviceid });
                                }
                                else
                                {
                                    shareDeviceDic[phone.shareId].Add(phone.shareOrideviceid);
                                }
                            }
                            else
                            {
                                phone.BasisOperate(type);
                            }
                        }
                        else
                        {
                            // Same rule as the keyboard branch: non-host phones only take part
                            // while mouse sync is active.
                            if (isSynMouse)
                            {
                                if (phone.isBeShare)
                                {
                                    if (!shareDeviceDic.ContainsKey(phone.shareId))
                                    {
                                        shareDeviceDic.Add(phone.shareId, new List<string> { phone.shareOrideviceid });
                                    }
                                    else
                                    {
                                        shareDeviceDic[phone.shareId].Add(phone.shareOrideviceid);
                                    }
                                }
                                else
                                {
                                    phone.BasisOperate(type);
                                }
                            }
                        }
                    }
                }
            }

            // Sends one BasisOperate message per session, with the device ids joined by commas. A
            // shareId that is no longer in ShareServiceDic is dropped silently.
            if (shareDeviceDic.Count > 0)
            {
                foreach (var shareDevice in shareDeviceDic)
                {
                    if (ShareService.ShareServiceDic.TryGetValue(shareDevice.Key, out var shareInfo))
                    {
                        shareInfo.Write(UDPSDK.CMD.BasisOperate, new ProtoBuf.BasisOperate() { DeviceIdStr = string.Join(',', shareDevice.Value), Type = (int)type });
                    }
                }
            }
        }

        /// <summary>
        /// 游戏按键操作
        /// </summary>
        public void gameBasisOperate(List<string> deviceIds, KeyMapNode keyMapNode, bool isUp)
        {
            // Routes like bathBasisOperate, but with no override flag, so non-host phones follow
            // only the two settings.
            if (deviceIds == null)
            {
                return;
            }
            if (isbeginRecord)
            {
                // The key map node is recorded as JSON and the press state as "True" or "False"
                // text, which lets a replay rebuild both values.
                RecordOperateModelList.Add(new RecordOperateModel(RecordOperateType.gameBasisOperate, new string[] { "", JsonHelper.ToJson(keyMapNode), isUp.ToString() }, recordStartTime.ElapsedMilliseconds));// 记录当前时间
            }
            var shareDeviceDic = new Dictionary<string, List<string>>();
            // Unlike bathBasisOperate, nothing here can force sync when both settings are off.
            var isSynMouse = PublicVar.Setting.isMouseSyn == "1" || PublicVar.Setting.startSmallControl == "1";// 是否鼠标同步
            foreach (var deviceId in deviceIds)
            {
                if (deviceId != null && devicePhoneDic.TryGetValue(deviceId, out var phone))
                {
                    if (phone.isHost)
                    {
                        if (phone.isBeShare)
                        {
                            if (!shareDeviceDic.ContainsKey(phone.shareId))
                            {
                                shareDeviceDic.Add(phone.shareId, new List<string> { phone.shareOrideviceid });
                            }
                            else
                            {
                                shareDeviceDic[phone.shareId].Add(phone.shareOrideviceid);
                            }
                        }
                        else
                        {
                            // A local host phone receives the key press or release directly.
                            phone.gameBasisOperate(keyMapNode, isUp);
                        }
                    }
                    else
                    {
                        if (isSynMouse)
                        {
                            if (phone.isBeShare)
                            {
                                if (!shareDeviceDic.ContainsKey(phone.shareId))
                                {
                                    shareDeviceDic.Add(phone.shareId, new List<string> { phone.shareOrideviceid });
                                }
                                else
                                {
                                    shareDeviceDic[phone.shareId].Add(phone.shareOrideviceid);
                                }
                            }
                            else
                            {
                                // A local non-host phone receives the key event only because sync
                                // was checked above.
                                phone.gameBasisOperate(keyMapNode, isUp);
                            }
                        }
                    }
                }
            }
            // Each share session gets the key map node as JSON together with the up or down flag,
            // so the remote side applies the same event to its listed devices.
            if (shareDeviceDic.Count > 0)
            {
                foreach (var shareDevice in shareDeviceDic)
                {
                    if (ShareService.ShareServiceDic.TryGetValue(shareDevice.Key, out var shareInfo))
                    {
                        shareInfo.Write(UDPSDK.CMD.gameBasisOperate, new ProtoBuf.gameBasisOperate()
                        {
                            DeviceIdStr = string.Join(',', shareDevice.Value),
                            KeyMapNode = JsonHelper.ToJson(keyMapNode),
                            IsUp = isUp
                        });
                    }
                }
            }
        }

        /// <summary>
        /// 批量截图
        /// </summary>
        public void bathScreenshot(List<string> deviceIds, bool isSavePhone, bool isSaveComputer)
        {
            // The recording is taken on the caller's thread before the screenshots are queued, so
            // its timestamp is the moment of the request.
            if (isbeginRecord)
            {
                RecordOperateModelList.Add(new RecordOperateModel(RecordOperateType.bathScreenshot, new string[] { "", isSavePhone.ToString(), isSaveComputer.ToString() }, recordStartTime.ElapsedMilliseconds));// 记录当前时间
            }
            // The screenshots run on a background task, one device at a time, and each is awaited
            // before the next starts. The method returns without waiting for any of them.
            _ = Task.Run(async () =>
            {
                foreach (var deviceId in deviceIds)
                {
                    // Ids with no phone entry are skipped. Shared phones are not treated
                    // differently here and go through the phone object like local ones.
                    if (devicePhoneDic.TryGetValue(deviceId, out var phone))
                    {
                        await phone.Screenshot(isSavePhone, isSaveComputer);
                    }
                }
            });
        }

        /// <summary>
        /// 获取剪切板
        /// </summary>
        public async Task<bool> getClipboard(string deviceId)
        {
            // Returns true only when the id is known and the phone returned non-empty text.
            // Unknown ids and empty clipboards both give false.
            if (devicePhoneDic.TryGetValue(deviceId, out var phone))
            {
                var ret = await phone.GetClipboard();
                if (!string.IsNullOrEmpty(ret))
                {
                    // The Windows clipboard has to be set on the UI thread. Any exception from
                    // SetDataObject is caught and ignored, so the result stays true even if the PC
                    // clipboard was not updated.
                    PublicVar.ThisWin.InvokeOnUiThreadIfRequired(() =>
                    {
                        try
                        {
                            System.Windows.Clipboard.SetDataObject(ret);
                        }
                        catch (Exception ex)
                        {
                        }
                    });
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 获取多台剪切板
        /// </summary>
        public async Task<UIResponse> getClipboard(List<string> deviceIds)
        {
            // copyValues maps the label "markNo-markName" to the clipboard text, and
            // copyValuesSort maps markNo to that same label so the file can be written in markNo
            // order.
            var copyValues = new ConcurrentDictionary<string, string>();
            var copyValuesSort = new ConcurrentDictionary<int, string>();
            // Runs at most five reads at once. Math.Max keeps the value at 1 for an empty list,
            // because zero is not a valid degree of parallelism. For example, 3 ids run 3 at a
            // time and 8 ids run 5 at a time.
            var option = new ParallelOptions { MaxDegreeOfParallelism = deviceIds.Count < 5 ? Math.Max(deviceIds.Count, 1) : 5 };
            await Parallel.ForEachAsync(deviceIds, option, async (deviceId, _) =>
            {
                if (devicePhoneDic.TryGetValue(deviceId, out var phone))
                {
                    var ret = await phone.GetClipboard();
                    if (!string.IsNullOrEmpty(ret))
                    {
                        // TryAdd keeps the first value for a key. If two phones share a markNo
                        // with different names, only the label that won the sort entry is written
                        // to the file.
                        copyValues.TryAdd($"{phone.markNo}-{phone.markName}", ret);
                        copyValuesSort.TryAdd(phone.markNo, $"{phone.markNo}-{phone.markName}");
                        // Only host phones copy their text onto the PC clipboard. If several hosts
                        // respond, the last UI-thread update to run decides the result.
                        if (phone.isHost)
                        {
                            PublicVar.ThisWin.InvokeOnUiThreadIfRequired(() =>
                            {
                                try
                                {
                                    System.Windows.Clipboard.SetDataObject(ret);
                                }
                                catch (Exception ex)
                                {
                                }
                            });
                        }
                    }
                }
            });
            string filename = "";
            if (copyValues.Count > 0)
            {
                var dic1Sort = from objDic in copyValuesSort orderby objDic.Key ascending select objDic;
                // The file name is built from the current time and a random number from 1000 to
                // 9999, since the upper bound of Next is exclusive. Two calls in the same second
                // then rarely collide.
                var file = $"paste_{DateTime.Now.ToString("yyyyMMdd_HHmm_ss")}{new Random().Next(1000, 10000)}.txt";
                filename = Path.Combine(PublicVar.AppPath, "logs", file);
                // The file is opened for asynchronous writes with no sharing, and FileMode.Create
                // overwrites any file with the same name. Each device writes its label, its text
                // and a separator line.
                using (FileStream fs1 = new FileStream(filename, FileMode.Create, FileAccess.Write, FileShare.None, 4096, true))
                {
                    using (StreamWriter sw = new StreamWriter(fs1))
                    {
                        foreach (var kvp in dic1Sort)
                        {
                            if (copyValues.TryGetValue(kvp.Value, out var content))
                            {
                                await sw.WriteLineAsync(kvp.Value);
                                await sw.WriteLineAsync(content);
                                await sw.WriteLineAsync("--------------------------------------------");
                            }
                        }
                    }
                }
            }
            else
            {
                // If no device returned text, no file is created and the caller gets Failed with
                // no data.
                return new UIResponse() { Code = UIResponseCode.Failed };
            }

            // On success, Data carries the full path of the text file under the logs folder.
            return new UIResponse() { Code = UIResponseCode.Success, Data = filename };

        }

        /// <summary>
        /// 切换默认手机
        /// </summary>
        public string controlChange(string deviceId, bool isHost)
        {
            // Ids missing from devicePhoneDic do nothing but still return the success string.
            if (devicePhoneDic.TryGetValue(deviceId, out var phone))
            {
                // The window and flag are checked again inside the UI callback, because
                // ModifySizeWindow can be cleared between scheduling the callback and running it.
                if (PublicVar.ModifySizeWindow != null && isHost)
                {
                    PublicVar.ThisWin.InvokeOnUiThreadIfRequired(async () =>
                    {
                        if (PublicVar.ModifySizeWindow != null && isHost)
                        {
                            await PublicVar.ModifySizeWindow.ChangeDevcie(deviceId);
                        }
                    });
                }
                // locChange serializes switches so that the tool windows and the phone's control
                // state are updated together when several calls overlap.
                lock (locChange)
                {
                    // Only a switch to host points the open ADB, app-management and input-switch
                    // windows at this device. A switch away from host leaves them as they are.
                    if (isHost)
                    {
                        if (PublicVar.ADBWindow != null)
                        {
                            PublicVar.ADBWindow.ChangeDevcie(deviceId, phone.markNo);
                        }
                        if (PublicVar.AppManageWindow != null)
                        {
                            PublicVar.AppManageWindow.ChangeDevcie(deviceId);
                        }
                        if (PublicVar.SwitchInputWindow != null)
                        {
                            PublicVar.SwitchInputWindow.ChangeDevcie(deviceId);
                        }
                    }
                    // Applied for both host and non-host switches, after the tool windows have
                    // been updated.
                    phone.ControlChange(isHost, true);
                }
            }
            return UIResponse.SuccessStr;
        }

        /// <summary>
        /// Returns each device's foreground package and activity keyed by device id. Local phones
        /// are queried with a shell command in parallel, up to ten at a time. Shared phones are
        /// asked once per share session and the answers are merged in.
        /// </summary>
        public static async Task<ConcurrentDictionary<string, AppInfo>> CurrentAppInfo(string[] deviceIds)
        {
            string command = "dumpsys window | grep mCurrentFocus";
            var retList = new ConcurrentDictionary<string, AppInfo>();
            if (deviceIds != null)
            {
                var option = new ParallelOptions { MaxDegreeOfParallelism = deviceIds.Length < 10 ? Math.Max(deviceIds.Length, 1) : 10 };
                // 分享的设备
                var shareDevices = new ConcurrentDictionary<string, List<string>>();
                // The lists inside shareDevices are plain List<string>, so adding to them is
                // guarded by this semaphore while the parallel loop runs.
                SemaphoreSlim lockerShareDic = new SemaphoreSlim(1, 1);
                await Parallel.ForEachAsync(deviceIds, option, async (deviceId, _) =>
                {
                    if (devicePhoneDic.TryGetValue(deviceId, out var phone))
                    {
                        try
                        {
                            if (phone.isBeShare)
                            {
                                await lockerShareDic.WaitAsync();
                                try
                                {
                                    if (!shareDevices.ContainsKey(phone.shareId))
                                    {
                                        shareDevices.TryAdd(phone.shareId, new List<string> { phone.shareOrideviceid });
                                    }
                                    else
                                    {
                                        shareDevices[phone.shareId].Add(phone.shareOrideviceid);
                                    }
                                }
                                finally
                                {
                                    lockerShareDic.Release();
                                }
                            }
                            else
                            {
                                var appInfo = new AppInfo();
                                // Waits at most ten seconds for the shell result. A timeout
                                // throws, the catch below swallows it, and that device gets no
                                // entry.
                                var shellRsult = await phone.ExecuteRemoteCommand2(command).WaitAsync(TimeSpan.FromSeconds(10));//输出结构体 类型
                                if (shellRsult.Output != null && shellRsult.Output.Count >= 1)
                                {
                                    // Only the first output line is parsed, even if the command
                                    // printed several focus lines.
                                    string detail = shellRsult.Output[0];
                                    appInfo.detail = detail;
                                    // Removing the "mCurrentFocus=Window{" prefix and every "}"
                                    // leaves space-separated tokens, and the last token holds
                                    // "package/activity". For a line ending "u0 a.b/a.b.Main}",
                                    // the last token is "a.b/a.b.Main".
                                    string[] datas = detail.Replace("mCurrentFocus=Window{", "").Replace("}", "").Split(" ");
                                    if (datas != null && datas.Length > 0)
                                    {
                                        var finalDataStr = datas[datas.Length - 1]; // com.play.star/com.star.airfight.StarGameActivity
                                        var splitArr = finalDataStr.Split("/");
                                        if (splitArr != null)
                                        {
                                            var index = 0;
                                            // The first part becomes packName and every later part
                                            // overwrites activity, so only the last part is kept
                                            // when there are several. With no "/" at all, only
                                            // packName is set.
                                            foreach (var sp in splitArr)
                                            {
                                                if (index == 0)
                                                {
                                                    appInfo.packName = sp;
                                                }
                                                else
                                                {
                                                    appInfo.activity = sp;
                                                }
                                                index += 1;
                                            }
                                        }
                                    }
                                }
                                // A device whose output is empty still gets an entry, with an
                                // empty AppInfo.
                                retList.TryAdd(deviceId, appInfo);
                            }
                        }
                        catch (Exception e)
                        {
                        }
                    }
                });
                // Sessions are queried one after another. Each request carries a new guid, and the
                // reply matched to that guid is JSON of the same id-to-AppInfo shape.
                if (shareDevices.Count > 0)
                {
                    foreach (var shareDevice in shareDevices)
                    {
                        if (ShareService.ShareServiceDic.TryGetValue(shareDevice.Key, out var shareInfo))
                        {
                            var guid = Guid.NewGuid().ToString();
                            shareInfo.Write(UDPSDK.CMD.CurrentAppInfoRequest, new ProtoBuf.CurrentAppInfoRequest()
                            {
                                Guid = guid
                            });
                            var str = await ShareService.GetShareServiceRespon(guid);
                            if (!string.IsNullOrEmpty(str))
                            {
                                var retResult = JsonHelper.ToObject<ConcurrentDictionary<string, AppInfo>>(str);
                                foreach (var kv in retResult)
                                {
                                    // TryAdd keeps any local entry when a remote key clashes with
                                    // it.
                                    retList.TryAdd(kv.Key, kv.Value);
                                }
                            }
                        }
                    }
                }
            }
            return retList;
        }

        /// <summary>
        ///  执行脚本
        /// </summary>
        public UIResponse executeAutoJs(List<string> deviceIds, string filePath, string taskId)
        {
            // The recorded arguments hold the script path and task id, so a replay re-reads the
            // file from that path.
            if (isbeginRecord)
            {
                RecordOperateModelList.Add(new RecordOperateModel(RecordOperateType.executeAutoJs, new string[] { "", filePath, taskId }, recordStartTime.ElapsedMilliseconds));
            }
            var shareDeviceDic = new Dictionary<string, List<string>>();
            // The whole script is read into memory once, and the same bytes go to every local
            // phone and every share session.
            using (var fileReader = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                byte[] datas = new byte[fileReader.Length];
                fileReader.Read(datas, 0, datas.Length);
                fileReader.Seek(0, SeekOrigin.Begin);
                // A null list sends nothing, but a JsTask with deviceCount 0 is still posted
                // below.
                if (deviceIds != null)
                {
                    foreach (var deviceId in deviceIds)
                    {
                        if (devicePhoneDic.TryGetValue(deviceId, out var phone))
                        {
                            if (phone.isBeShare)
                            {
                                if (!shareDeviceDic.ContainsKey(phone.shareId))
                                {
                                    shareDeviceDic.Add(phone.shareId, new List<string> { phone.shareOrideviceid });
                                }
                                else
                                {
                                    shareDeviceDic[phone.shareId].Add(phone.shareOrideviceid);
                                }
                            }
                            else
                            {
                                // Each local phone receives the path, the file bytes and the task
                                // id, with the third argument always false here.
                                phone.ExecuteAutoJs(filePath, datas, false, taskId);
                            }
                        }
                    }
                }
                if (shareDeviceDic.Count > 0)
                {
                    foreach (var shareDevice in shareDeviceDic)
                    {
                        if (ShareService.ShareServiceDic.TryGetValue(shareDevice.Key, out var shareInfo))
                        {
                            // The null checks turn a missing task id or path into an empty string,
                            // because Google.Protobuf message setters reject null strings.
                            shareInfo.Write(UDPSDK.CMD.executeAutoJs, new ProtoBuf.executeAutoJs()
                            {
                                Deviceids = string.Join(',', shareDevice.Value),
                                TaskId = taskId ?? "",
                                FilePath = filePath ?? "",
                                Datas = Google.Protobuf.ByteString.CopyFrom(datas),
                                IsEncrypt = false
                            });
                        }
                    }
                }
                // "AutoJs" stays as the task name if GetFileName throws on the given path.
                var fileName = "AutoJs";
                try
                {
                    fileName = Path.GetFileName(filePath);
                }
                catch (Exception e)
                {
                }
                // The task record is handed to InsertJsTaskAction.Post rather than stored here, so
                // this method does not wait for it to be saved.
                PublicVar.InsertJsTaskAction.Post(new JsTask
                {
                    name = fileName,
                    fileName = filePath ?? "",
                    createTime = DateTime.Now,
                    deviceCount = deviceIds?.Count ?? 0,
                    isIng = true
                });
                return UIResponse.SuccessModel;
            }
        }


        /// <summary>
        /// Validates the file and the delay setting, registers the devices under a new
        /// RecordIngItem and starts the run in the background. The returned item is the handle that
        /// stopAutojsOperate needs.
        /// </summary>
        public UIResponse executeAutojsOperateAll(string filePath, List<string> deviceIdStr, string ranDomTtime, int exectCount)
        {
            if (!File.Exists(filePath))
            {
                return new UIResponse() { Code = UIResponseCode.Failed, Message = "file no exist" };
            }
            var isRandomTime = false;
            int maxTimeSecond = 0;
            // ranDomTtime is either "min" or "min-max" in seconds. "5-20" gives min 5, max 20 and
            // a random delay, while "5" gives a fixed 5. A zero or non-numeric part returns
            // Failed.
            var timeArr = ranDomTtime.Split("-");
            if (timeArr == null || timeArr.Length == 0)
            {
                return new UIResponse() { Code = UIResponseCode.Failed, Message = "minTimeSecond no exist" };
            }
            // 最小时间
            if (!Int32.TryParse(timeArr[0], out var minTimeSecond))
            {
                return new UIResponse() { Code = UIResponseCode.Failed, Message = "minTimeSecond no exist2" };
            }
            if (minTimeSecond == 0)
            {
                return new UIResponse() { Code = UIResponseCode.Failed, Message = "minTimeSecond no exist3" };
            }
            if (timeArr.Length > 1)
            {
                isRandomTime = true;
                if (!Int32.TryParse(timeArr[1], out maxTimeSecond))
                {
                    return new UIResponse() { Code = UIResponseCode.Failed, Message = "maxTimeSecond no exist2" };
                }
                if (maxTimeSecond == 0)
                {
                    return new UIResponse() { Code = UIResponseCode.Failed, Message = "maxTimeSecond no exist3" };
                }
            }
            // Each call gets a new guid id and its own CancellationTokenSource, so stopping one
            // run does not touch another.
            var recordIngItem = new RecordIngItem()
            {
                id = Guid.NewGuid().ToString(),
                deviceIdSt = deviceIdStr,
                selectCount = deviceIdStr.Count,
                exectCount = exectCount,
                fileName = Path.GetFileName(filePath),
                ranDomTtime = ranDomTtime,
                isStopRecordOperate = false,
                _cancellationTokenSources = new CancellationTokenSource()
            };
            var extension = Path.GetExtension(filePath);
            bool isJS = false;
            // The check looks for the letters "js" anywhere in the extension, ignoring case. So
            // ".js" and ".JS" both choose the script path, and every other extension uses the
            // batch path.
            if (extension.Contains("js", StringComparison.OrdinalIgnoreCase))
            {
                isJS = true;
            }
            List<AutojsOperateItem> autojsOperateItem;
            excuteDevicesTask.TryRemove(recordIngItem.id, out autojsOperateItem);
            List<AutojsOperateItem> reqItems = new List<AutojsOperateItem>();
            // For scripts, a device is tracked only if it is known, has IsInstallValdeTec set, and
            // is either shared or has an open TCP session in AppService keyed by its real serial.
            if (isJS)
            {
                foreach (var deviceId in deviceIdStr)
                {
                    if (devicePhoneDic.TryGetValue(deviceId, out var phone))
                    {
                        // isNewConnect is cleared on each known phone taking part in the run.
                        phone.isNewConnect = false;
                        if (phone.IsInstallValdeTec)
                        {
                            if (phone.isBeShare || MainWindow.AppService.TcpSocketSaeaSessions.ContainsKey(phone.GetRealSerial()))
                            {
                                reqItems.Add(new AutojsOperateItem()
                                {
                                    deviceId = deviceId,
                                    isIng = true
                                });
                            }
                        }
                    }
                }
                excuteDevicesTask.TryAdd(recordIngItem.id, reqItems);
            }
            else
            {
                // For batch files, every listed id is tracked, including ids that are not in
                // devicePhoneDic.
                foreach (var deviceId in deviceIdStr)
                {
                    if (devicePhoneDic.TryGetValue(deviceId, out var phone))
                    {
                        phone.isNewConnect = false;
                    }
                    reqItems.Add(new AutojsOperateItem()
                    {
                        deviceId = deviceId,
                        isIng = true
                    });
                }
                excuteDevicesTask.TryAdd(recordIngItem.id, reqItems);
            }

            // The full deviceIdStr list goes to the runner, not the filtered reqItems, and the
            // method returns before the run starts.
            _ = Task.Run(async () =>
            {
                if (isJS)
                {
                    await javascriptControl(filePath, deviceIdStr, recordIngItem, exectCount, minTimeSecond, isRandomTime);
                }
                else
                {
                    await batControl(filePath, deviceIdStr, recordIngItem, exectCount, minTimeSecond, isRandomTime);
                }
            });
            return new UIResponse() { Code = UIResponseCode.Success, Data = recordIngItem };
        }

        /// <summary>
        /// The isStopRecordOperate flag makes a second call do nothing. The first call cancels the
        /// token, drops the tracking entry and sends a stop to every device in the item.
        /// </summary>
        public void stopAutojsOperate(RecordIngItem recordIngItem)
        {
            if (!recordIngItem.isStopRecordOperate)
            {
                recordIngItem.isStopRecordOperate = true;
                // Cancel can throw, for example on a disposed source. The error is ignored so that
                // the stop messages are still sent.
                try
                {
                    recordIngItem._cancellationTokenSources.Cancel();
                }
                catch (Exception e)
                {
                }
                List<AutojsOperateItem> autojsOperateItem;
                excuteDevicesTask.TryRemove(recordIngItem.id, out autojsOperateItem);
                if (recordIngItem.deviceIdSt != null)
                {
                    var extension = Path.GetExtension(recordIngItem.fileName);
                    bool isJS = false;
                    if (extension.Contains("js", StringComparison.OrdinalIgnoreCase))
                    {
                        isJS = true;
                    }
                    if (isJS)
                    {
                        // The script path is rebuilt from AppPath, AutoJsPath and the stored file
                        // name, so the stop points at the copy in that folder rather than at the
                        // path the run was started with.
                        stopAutoJs(recordIngItem.deviceIdSt, Path.Combine(PublicVar.AppPath, MainWindow.AutoJsPath, recordIngItem.fileName));
                    }
                    else
                    {
                        stopBat(recordIngItem.deviceIdSt, Path.Combine(PublicVar.AppPath, MainWindow.AutoJsPath, recordIngItem.fileName));
                    }
                }
            }
        }

        /// <summary>
        /// Removes the given ids from every tracked run, and drops any run whose device list
        /// becomes empty.
        /// </summary>
        public void removeAutojsDevice(List<string> deviceIds)
        {
            HashSet<string> devicesToRemove = new HashSet<string>(deviceIds);
            // Takes a snapshot of the keys so that entries can be removed from excuteDevicesTask
            // while the loop runs.
            var devValues = excuteDevicesTask.Keys.ToList();
            foreach (var devValue in devValues)
            {
                if (excuteDevicesTask.TryGetValue(devValue, out var value))
                {
                    // The matching items are collected before the lock, and the list is changed
                    // only while holding its own lock.
                    List<AutojsOperateItem> itemsToRemove = value.Where(item => devicesToRemove.Contains(item.deviceId)).ToList();
                    if (itemsToRemove.Any())
                    {
                        lock (value)
                        {
                            foreach (AutojsOperateItem item in itemsToRemove)
                            {
                                value.Remove(item);
                            }
                        }

                        // A run left with no devices is removed, so it disappears from
                        // excuteDevicesTask just as it does after stopAutojsOperate.
                        if (!value.Any())
                        {
                            excuteDevicesTask.TryRemove(devValue, out _);
                        }
                    }
                }
            }
        }

    }
}
