using AdvancedSharpAdbClient;
using Google.Protobuf;
using System.Collections.Concurrent;
using ValdeTec.Api.Common;
using ValdeTec.Api.Decode;
using ValdeTec.Api.Network;
using ValdeTec.Disruptor.Connect;
using ValdeTec.Model;
using ValdeTec.Network.UDPSDK;
using ValdeTec.ProtoBuf;
using ValdeTec.Tools;
using ValdeTec.UIHandle;
using static ValdeTec.ScrcpyNet.GameKeyboard;

namespace ValdeTec.Network
{
    /// <summary>
    /// One share with another machine over a connected peer link (IUDPClient). The sharing side
    /// records the session with the backend and tells the receiver which devices it shares; both
    /// sides carry the control messages for those devices and the share bookkeeping.
    /// </summary>
    public class ShareService
    {
        /// <summary>Live services by share id.</summary>
        public static ConcurrentDictionary<string, ShareService> ShareServiceDic = new ConcurrentDictionary<string, ShareService>();
        /// <summary>Real device id of a shared device → share id of the service carrying it.</summary>
        public static ConcurrentDictionary<string, string> DeviceIdShareIdDic = new ConcurrentDictionary<string, string>();
        /// <summary>Local id of a received device → its id on the sharing machine.</summary>
        public static ConcurrentDictionary<string, string> BeShareDeviceIdRealDeviceId = new ConcurrentDictionary<string, string>();
        /// <summary>Share id of a receiving service → the backend session ids it received.</summary>
        public static ConcurrentDictionary<string, List<long>> BeShareIdBackSessionIdDic = new ConcurrentDictionary<string, List<long>>();
        /// <summary>Answers from the peer by request guid, taken by GetShareServiceRespon.</summary>
        private static ConcurrentDictionary<string, string> ResponDic = new ConcurrentDictionary<string, string>();

        private const int ResponTimeoutMs = 30000;

        /// <summary>Devices this service carries: local device id → real device id.</summary>
        public ConcurrentDictionary<string, string> ShareDeviceIdDic = new ConcurrentDictionary<string, string>();
        /// <summary>Received devices: local id → what the sharer announced, and the stream's last config packet.</summary>
        public ConcurrentDictionary<string, NewDeviceConnect> BeShareDeviceDic = new ConcurrentDictionary<string, NewDeviceConnect>();
        public ConcurrentDictionary<string, VideoStreamData> BeShareConfigDic = new ConcurrentDictionary<string, VideoStreamData>();
        /// <summary>The backend sessions this (sharing) side recorded.</summary>
        public List<BackSessionInfo> backSessionInfos = new List<BackSessionInfo>();

        public string ShareId { get; }
        public string tarEmail { get; }
        public string tarHostName { get; }
        public string tarPhone { get; private set; }
        public bool tarIsHome { get; }
        public string tarUserName { get; }

        private readonly IUDPClient udpClient;
        private volatile bool isStop;

        public ShareService(int type, IUDPClient udp, string shareId, string email, string hostName, string tarPhone, bool tarIsHome, bool isAndroid, string tarUserName)
        {
            udpClient = udp;
            ShareId = shareId;
            tarEmail = email;
            tarHostName = hostName;
            this.tarPhone = tarPhone;
            this.tarIsHome = tarIsHome;
            this.tarUserName = tarUserName;
            udp.OnBroken = Broken;
            udp.OnRecieveHandle = Recieve;
            ShareServiceDic.AddOrUpdate(shareId, this, (k, old) =>
            {
                if (old != this)
                    old.Stop();
                return this;
            });
        }

        /// <summary>
        /// The live service with a working link to this machine, or null.
        /// </summary>
        public static ShareService GetShareServiceActive(string email, string hostName)
        {
            return ShareServiceDic.Values.FirstOrDefault(x => !x.isStop && x.tarEmail == email && x.tarHostName == hostName && x.udpClient.GetIsRun());
        }

        /// <summary>
        /// The peer's answer to the request with this guid, or "" after 30 s.
        /// </summary>
        public static async Task<string> GetShareServiceRespon(string guid)
        {
            for (int waited = 0; waited < ResponTimeoutMs; waited += 50)
            {
                if (ResponDic.TryRemove(guid, out var respon))
                    return respon;
                await Task.Delay(50);
            }
            return "";
        }

        /// <summary>
        /// The last sessions this machine sent and received, from the backend; null when the
        /// backend does not answer.
        /// </summary>
        public static async Task<BackLastSessionInfos> RefeashLassSession()
        {
            try
            {
                var response = await MApiHttpClient.Instance.CommonRequest("share.last_session", MApiHttpClient.CreateDeviceMapField());
                if (response == null || response.Code != UIResponseCode.Success)
                    return null;
                string result = response.Data["result"];
                var infos = JsonHelper.ToObject<BackLastSessionInfos>(result) ?? new BackLastSessionInfos();
                infos.send ??= new List<SendData>();
                infos.recv ??= new List<RecvData>();
                return infos;
            }
            catch (Exception ex)
            {
                FlashLogger.Error(ex.Message, ex);
                return null;
            }
        }

        /// <summary>
        /// Shares again, to one machine, the devices of the last sessions sent to it that are
        /// still unexpired and connected here. True when a share to it is running afterwards.
        /// </summary>
        public static async Task<bool> AutoShareDevice(BackLastSessionInfos lastSession, string email, string hostName)
        {
            if (lastSession?.send == null)
                return false;
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            bool ok = false;
            foreach (var session in lastSession.send.Where(x => x.recver == email && x.recverHost == hostName && x.expTime > now))
            {
                var deviceIds = (session.deviceIds ?? "").Split(",", StringSplitOptions.RemoveEmptyEntries)
                    .Where(x => UIMasterControl.RealDeviceId.ContainsKey(x)).ToList();
                if (deviceIds.Count == 0)
                    continue;
                var webSocket = new BackWebSocket(Guid.NewGuid().ToString(), session.sessionId);
                if (await webSocket.StartConnect(true, true, email, hostName, session.expTime - now, session.shareType.ToString(), string.Join(",", deviceIds)))
                    ok = true;
            }
            return ok;
        }

        /// <summary>
        /// Form with the share id as fifth argument (BackWebSocket, auto share on a running service).
        /// </summary>
        public Task BeginShareDevices(bool isAutoShare, long keepTimeSecond, string shareType, string deviceRealIdStr, string noticeShareId)
        {
            return BeginShareDevices(isAutoShare, keepTimeSecond, shareType, deviceRealIdStr, "", noticeShareId);
        }

        /// <summary>
        /// Shares the devices (comma-joined real ids) that are connected here: records the session
        /// with the backend, tells the receiver, and reports success to the UI. noticeShareId is
        /// the share id of the session that asked for it, when not this service's own.
        /// </summary>
        public async Task BeginShareDevices(bool isAutoShare, long keepTimeSecond, string shareType, string deviceRealIdStr, string bShareUniCode, string noticeShareId, BackWebSocket.HoleType holeType = BackWebSocket.HoleType.no)
        {
            var realIds = new List<string>();
            var localIds = new List<string>();
            foreach (var realId in (deviceRealIdStr ?? "").Split(",", StringSplitOptions.RemoveEmptyEntries))
            {
                if (!UIMasterControl.RealDeviceId.TryGetValue(realId, out var deviceId) || !UIMasterControl.devicePhoneDic.TryGetValue(deviceId, out var phone))
                    continue;
                realIds.Add(realId);
                localIds.Add(deviceId);
                ShareDeviceIdDic[deviceId] = realId;
                DeviceIdShareIdDic[realId] = ShareId;
                phone.isShare = true;
                phone.shareId = ShareId;
                // The id its received phone has on the other machine (UIShare resolves it by this mark).
                phone.shareNewDeviceId = realId + "feifeishare";
            }
            if (realIds.Count == 0)
            {
                FlashLogger.Error($"BeginShareDevices no device {ShareId} {deviceRealIdStr}");
                return;
            }
            // A session restored by an auto share keeps its backend id.
            long sessionId = 0;
            string askingShareId = string.IsNullOrEmpty(noticeShareId) ? ShareId : noticeShareId;
            if (BackWebSocket.BackWebSocketDic.TryGetValue(askingShareId, out var webSocket))
                sessionId = webSocket.BackSessionId;
            var data = MApiHttpClient.CreateDeviceMapField();
            data.Add("startTime", DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString());
            data.Add("keepTime", keepTimeSecond.ToString());
            data.Add("shareType", shareType ?? "");
            data.Add("to", tarEmail ?? "");
            data.Add("toHostname", tarHostName ?? "");
            data.Add("sessionId", sessionId.ToString());
            data.Add("deviceIds", string.Join(",", realIds));
            try
            {
                var response = await MApiHttpClient.Instance.CommonRequest("share.record_session", data);
                if (response != null && response.Code == UIResponseCode.Success)
                    sessionId = Convert.ToInt64(response.Data["sessionId"]);
            }
            catch (Exception ex)
            {
                FlashLogger.Error(ex.Message, ex);
            }
            lock (backSessionInfos)
            {
                backSessionInfos.RemoveAll(x => x.sessionId == sessionId);
                backSessionInfos.Add(new BackSessionInfo
                {
                    sessionId = sessionId,
                    deviceIds = data["deviceIds"],
                    keepTime = data["keepTime"],
                    shareType = data["shareType"],
                    startTime = data["startTime"],
                    to = data["to"],
                    toHostname = data["toHostname"],
                });
            }
            foreach (var deviceId in localIds)
            {
                if (UIMasterControl.devicePhoneDic.TryGetValue(deviceId, out var phone))
                    phone.AnnounceShare(this, shareType, sessionId);
            }
            string myEmail = UILogin.Instance.getMyEmail();
            string myHostName = Computer.Instance.HostName;
            Write(CMD.BeShareSuccessNotice, new BeShareSuccessNotice
            {
                BackSessionId = sessionId,
                ShareType = shareType ?? "",
                ShareId = ShareId,
                TarEmail = myEmail ?? "",
                TarhoseName = myHostName ?? "",
                SuccessDeviceIds = string.Join(",", realIds.Select(x => x + "feifeishare")),
                IsAutoShare = isAutoShare,
                TarPhone = UILogin.Instance.currenPhone ?? "",
                TarIsHome = UIPay.GetIsHomeBack(true),
                TarUserName = UILogin.Instance.currenUserName ?? "",
                KeepTimeSecond = keepTimeSecond,
            });
            FlashLogger.Info($"BeginShareDevices {ShareId} {holeType} {bShareUniCode} {realIds.Count}");
            await APIAdapter.ShareSuccess(udpClient.isTurn, isAutoShare, sessionId, shareType, ShareId, myEmail, myHostName, tarEmail, tarHostName, tarPhone, tarIsHome, tarUserName, localIds, keepTimeSecond, noticeShareId ?? "");
        }

        /// <summary>
        /// Closes every backend session this service recorded or received and takes its share card
        /// away.
        /// </summary>
        public async Task StopBackSessionInfos()
        {
            foreach (var sessionId in TakeSessionIds())
            {
                try
                {
                    var data = MApiHttpClient.CreateDeviceMapField();
                    data.Add("sessionId", sessionId.ToString());
                    await MApiHttpClient.Instance.CommonRequest("share.invalid_session", data);
                    APIAdapter.RemoveUiShare(sessionId);
                }
                catch (Exception ex)
                {
                    FlashLogger.Error(ex.Message, ex);
                }
            }
        }

        /// <summary>
        /// The sessions this service recorded (sharing) and received (receiving); both lists are
        /// emptied.
        /// </summary>
        private List<long> TakeSessionIds()
        {
            var ids = new List<long>();
            lock (backSessionInfos)
            {
                ids.AddRange(backSessionInfos.Select(x => x.sessionId));
                backSessionInfos.Clear();
            }
            if (BeShareIdBackSessionIdDic.TryRemove(ShareId, out var received))
            {
                lock (received)
                    ids.AddRange(received);
            }
            return ids;
        }

        /// <summary>Queued send (in order).</summary>
        public void Write(CMD cmd, IMessage message)
        {
            if (!isStop)
                udpClient.Write(cmd, message);
        }

        /// <summary>Immediate send, ahead of the queue.</summary>
        public void WriteNow(CMD cmd, IMessage message)
        {
            if (!isStop)
                udpClient.WriteNow(cmd, message);
        }

        /// <summary>
        /// Ends the service and its link and forgets it.
        /// </summary>
        public void Stop()
        {
            if (isStop)
                return;
            isStop = true;
            ShareServiceDic.TryRemove(new KeyValuePair<string, ShareService>(ShareId, this));
            EndSharedPhones();
            MarkReceivedBroken(ShareDeviceIdDic.Keys);
            foreach (var item in DeviceIdShareIdDic.Where(x => x.Value == ShareId).ToList())
                DeviceIdShareIdDic.TryRemove(item);
            udpClient.Stop();
        }

        /// <summary>
        /// Phones shared out through this service are shared no more.
        /// </summary>
        private void EndSharedPhones()
        {
            foreach (var deviceId in ShareDeviceIdDic.Keys.ToList())
            {
                if (UIMasterControl.devicePhoneDic.TryGetValue(deviceId, out var phone) && phone.isShare && phone.shareId == ShareId)
                {
                    phone.EndShare();
                    APIAdapter.endShare(deviceId);
                }
            }
        }

        /// <summary>
        /// The link broke: the UI marks this share's sessions as failed, received devices are
        /// marked broken, and the service ends.
        /// </summary>
        private void Broken()
        {
            if (isStop)
                return;
            // Runs on the link's receive thread, which must not see an exception.
            try
            {
                var sessionIds = new List<long>();
                lock (backSessionInfos)
                    sessionIds.AddRange(backSessionInfos.Select(x => x.sessionId));
                if (BeShareIdBackSessionIdDic.TryGetValue(ShareId, out var received))
                    lock (received)
                        sessionIds.AddRange(received);
                APIAdapter.ShareBroken(ShareId, tarEmail, tarHostName, sessionIds);
                MarkReceivedBroken(ShareDeviceIdDic.Keys);
                Stop();
            }
            catch (Exception ex)
            {
                FlashLogger.Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Received devices end as a broken local phone does: stopped, and their tiles taken away.
        /// </summary>
        private static void MarkReceivedBroken(IEnumerable<string> deviceIds)
        {
            foreach (var deviceId in deviceIds.ToList())
            {
                if (UIMasterControl.devicePhoneDic.TryGetValue(deviceId, out var phone) && phone.isBeShare && UIMasterControl.devicePhoneDic.TryRemove(new KeyValuePair<string, PhoneControl>(deviceId, phone)))
                {
                    phone.isBreak = true;
                    phone.Stop();
                    APIAdapter.onUdpBreak(0, deviceId);
                }
            }
        }

        /// <summary>
        /// A device named by the peer: its local id, or its real id on this machine.
        /// </summary>
        private static PhoneControl FindPhone(string id)
        {
            if (UIMasterControl.devicePhoneDic.TryGetValue(id, out var phone))
                return phone;
            if (UIMasterControl.RealDeviceId.TryGetValue(id, out var deviceId) && UIMasterControl.devicePhoneDic.TryGetValue(deviceId, out phone))
                return phone;
            return null;
        }

        /// <summary>
        /// The named devices this service carries; a peer reaches no other phone.
        /// </summary>
        private IEnumerable<PhoneControl> FindPhones(string ids)
        {
            return (ids ?? "").Split(",", StringSplitOptions.RemoveEmptyEntries).Select(FindPhone).Where(x => x != null && ShareDeviceIdDic.ContainsKey(x.deviceId));
        }

        private void Recieve(MessageBuffer msg)
        {
            if (isStop)
                return;
            try
            {
                switch (msg.CMD)
                {
                    case CMD.NewDeviceConnect:
                        {
                            // A phone shared to this machine: it starts as a local phone does (ConnectClient → PhoneControl.Start).
                            var m = NewDeviceConnect.Parser.ParseFrom(msg.Buffer);
                            BeShareDeviceDic[m.Deviceid] = m;
                            ShareDeviceIdDic[m.Deviceid] = m.Orideviceid;
                            BeShareDeviceIdRealDeviceId[m.Deviceid] = m.RealAndroidId;
                            UIMasterControl.WMSize[m.Deviceid] = m.WMSize;
                            // One announced again while its received phone runs changes nothing, as a local phone found again.
                            if (UIMasterControl.devicePhoneDic.TryGetValue(m.Deviceid, out var running) && !running.isStop)
                                break;
                            var phone = new PhoneControl(new DeviceData { Serial = m.Deviceid, Model = m.DeviceName }, (ConnectType)m.ConnectType, true);
                            using (var context = ConnectClient.Instance.disruptor.PublishEvent())
                            {
                                context.Event().devideId = phone.deviceId;
                            }
                            break;
                        }
                    case CMD.ScreencapMes:
                        {
                            var m = ScreencapMes.Parser.ParseFrom(msg.Buffer);
                            var data = new VideoStreamData { Sort = m.Sort, PresentationTimeUs = m.PresentationTimeUs, Data = m.PData.ToByteArray() };
                            // A received phone that starts later, or again, begins its decoder with it.
                            if (data.PresentationTimeUs < 0)
                                BeShareConfigDic[m.Deviceid] = data;
                            if (UIMasterControl.devicePhoneDic.TryGetValue(m.Deviceid, out var phone) && phone.isBeShare && phone.shareId == ShareId && !phone.isStop)
                                phone.AddVideo(data);
                            break;
                        }
                    case CMD.bathPointerEvent2:
                        {
                            var m = ProtoBuf.bathPointerEvent2.Parser.ParseFrom(msg.Buffer);
                            foreach (var phone in FindPhones(m.DeviceIdStr))
                                phone.PointerEvent((PointerEventType)m.Mask, m.X, m.Y, m.Endx, m.Endy);
                            break;
                        }
                    case CMD.SendControlCommand:
                        {
                            var m = ProtoBuf.SendControlCommand.Parser.ParseFrom(msg.Buffer);
                            foreach (var phone in FindPhones(m.Deviceids))
                                phone.SendControl(m.Data.Span);
                            break;
                        }
                    case CMD.BatEnd:
                        {
                            var m = BatEnd.Parser.ParseFrom(msg.Buffer);
                            APIAdapter.BatEnd(m.Deviceid, m.FilePath, m.TaskId);
                            break;
                        }
                    case CMD.AutoJsEnd:
                        {
                            var m = AutoJsEnd.Parser.ParseFrom(msg.Buffer);
                            APIAdapter.AutoJsEnd(m.Deviceid, m.FilePath, m.IsSuccess, m.Errmsg, m.TaskId);
                            break;
                        }
                    case CMD.BasisOperate:
                        {
                            var m = ProtoBuf.BasisOperate.Parser.ParseFrom(msg.Buffer);
                            foreach (var phone in FindPhones(m.DeviceIdStr))
                                phone.BasisOperate((BasisOperateType)m.Type);
                            break;
                        }
                    case CMD.gameBasisOperate:
                        {
                            var m = ProtoBuf.gameBasisOperate.Parser.ParseFrom(msg.Buffer);
                            var keyMapNode = JsonHelper.ToObject<KeyMapNode>(m.KeyMapNode);
                            foreach (var phone in FindPhones(m.DeviceIdStr))
                                phone.gameBasisOperate(keyMapNode, m.IsUp);
                            break;
                        }
                    case CMD.executeAutoJs:
                        {
                            var m = ProtoBuf.executeAutoJs.Parser.ParseFrom(msg.Buffer);
                            var datas = m.Datas.ToByteArray();
                            foreach (var phone in FindPhones(m.Deviceids))
                                phone.ExecuteAutoJs(m.FilePath, datas, m.IsEncrypt, m.TaskId);
                            break;
                        }
                    case CMD.CurrentAppInfoRequest:
                        {
                            var m = CurrentAppInfoRequest.Parser.ParseFrom(msg.Buffer);
                            var guid = m.Guid;
                            _ = Task.Run(async () =>
                            {
                                var infos = await UIMasterControl.CurrentAppInfo(ShareDeviceIdDic.Keys.ToArray());
                                Write(CMD.CurrentAppInfoRespon, new CurrentAppInfoRespon { Guid = guid, Context = JsonHelper.ToJson(infos) });
                            });
                            break;
                        }
                    case CMD.CurrentAppInfoRespon:
                        {
                            var m = CurrentAppInfoRespon.Parser.ParseFrom(msg.Buffer);
                            ResponDic[m.Guid] = m.Context;
                            break;
                        }
                    case CMD.BeShareSuccessNotice:
                        {
                            var m = BeShareSuccessNotice.Parser.ParseFrom(msg.Buffer);
                            if (!string.IsNullOrEmpty(m.TarPhone))
                                tarPhone = m.TarPhone;
                            APIAdapter.BeShareSuccess(m.IsAutoShare, m.BackSessionId, m.ShareType, ShareId, UILogin.Instance.getMyEmail(), Computer.Instance.HostName,
                                m.TarEmail, m.TarhoseName, m.TarPhone, m.TarIsHome, m.TarUserName, m.SuccessDeviceIds, m.KeepTimeSecond);
                            break;
                        }
                    case CMD.bindPhoneNotice:
                        {
                            var m = ProtoBuf.bindPhoneNotice.Parser.ParseFrom(msg.Buffer);
                            tarPhone = m.TarPhone;
                            APIAdapter.BindPhoneNotice(m.TarEmail, m.TarhoseName, m.TarPhone);
                            break;
                        }
                    case CMD.RemoveUiShare:
                        {
                            var m = ProtoBuf.RemoveUiShare.Parser.ParseFrom(msg.Buffer);
                            lock (backSessionInfos)
                                backSessionInfos.RemoveAll(x => x.sessionId == m.SessionId);
                            if (BeShareIdBackSessionIdDic.TryGetValue(ShareId, out var ids))
                                lock (ids)
                                    ids.Remove(m.SessionId);
                            APIAdapter.RemoveUiShare(m.SessionId);
                            break;
                        }
                    case CMD.RemoveDevicePhone:
                        {
                            // The sharer took one device back; it names it by its id here.
                            var m = ProtoBuf.RemoveDevicePhone.Parser.ParseFrom(msg.Buffer);
                            if (BeShareDeviceIdRealDeviceId.TryRemove(m.Deviceid, out _))
                            {
                                ShareDeviceIdDic.TryRemove(m.Deviceid, out _);
                                if (m.IsSetBreakTrue)
                                    MarkReceivedBroken(new[] { m.Deviceid });
                            }
                            break;
                        }
                    case CMD.RemoveDevicePhoneTitle:
                        {
                            var m = ProtoBuf.RemoveDevicePhoneTitle.Parser.ParseFrom(msg.Buffer);
                            APIAdapter.RemoveDevicePhoneTitle(m.DeviceidStr);
                            break;
                        }
                    case CMD.RemoveDevicePhoneBeShare:
                        {
                            // The receiver gave devices back: they are no longer shared from here.
                            var m = ProtoBuf.RemoveDevicePhoneBeShare.Parser.ParseFrom(msg.Buffer);
                            foreach (var phone in FindPhones(m.DeviceIdStr).ToList())
                            {
                                if (ShareDeviceIdDic.TryRemove(phone.deviceId, out var realId))
                                    DeviceIdShareIdDic.TryRemove(realId, out _);
                                phone.EndShare();
                                APIAdapter.endShare(phone.deviceId);
                            }
                            break;
                        }
                    case CMD.stopUDP:
                        {
                            // The peer ended the share on purpose: its cards go here too.
                            APIAdapter.sendStop(ShareId, tarEmail, tarHostName);
                            foreach (var sessionId in TakeSessionIds())
                                APIAdapter.RemoveUiShare(sessionId);
                            MarkReceivedBroken(ShareDeviceIdDic.Keys);
                            Stop();
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                FlashLogger.Error($"ShareService {msg.CMD} {ex.Message}", ex);
            }
        }
    }
}
