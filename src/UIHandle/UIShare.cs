/*
 * Provides the device-sharing operations the UI calls through one lazily created singleton. These
 * cover starting a share, cancelling shares and back sessions, removing devices from shares,
 * checking or accepting the sharing agreement, listing sessions with device details, and asking
 * whether target machines are online. Starting a share hands a fresh GUID to a new BackWebSocket
 * and connects it on a background task. Cancelling looks that id up in
 * BackWebSocket.BackWebSocketDic and ShareService.ShareServiceDic. Removing devices groups them by
 * the shareId on their PhoneControl in UIMasterControl.devicePhoneDic, notifies each affected
 * ShareService peer, and then rewrites or invalidates the server's session records through the
 * "share.record_session" and "share.invalid_session" requests. Static fields hold process-wide
 * flags, and the agreement answer is cached in isAgreement once it is true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading.Tasks;
using ValdeTec.Api.Common;
using ValdeTec.Models;
using ValdeTec.ProtoBuf;
using ValdeTec.Network.UDPSDK;
using static log4net.Appender.RollingFileAppender;

namespace ValdeTec.UIHandle
{
    /// <summary>
    /// Stateless apart from its static fields, so every method works on the shared dictionaries
    /// owned by the network and master-control classes rather than on instance data.
    /// </summary>
    public class UIShare
    {
        /// <summary>
        /// Returns the single shared instance; the Lazy below builds it on first access, and with
        /// Lazy's default thread-safety mode it is built only once even if several threads ask at
        /// the same time.
        /// </summary>
        public static UIShare Instance { get { return lazy.Value; } }
        private static readonly Lazy<UIShare> lazy = new Lazy<UIShare>(() => new UIShare());

        /// <summary>
        /// Private so that Instance is the only way to obtain the object.
        /// </summary>
        private UIShare() { }
        /// <summary>
        /// Static, so every caller sees the last value given to setholeTime; it starts at 60 and is
        /// not read anywhere in this class.
        /// </summary>
        public static int holeTime = 60;
        /// <summary>
        /// Set only through checkIsHome; no method in this class reads it.
        /// </summary>
        public static bool isCheckIsHome = false;
        /// <summary>
        /// Cached result of the "share.agreement" request; while it is false checkAgreement asks
        /// the server again, and once it is true it stops asking.
        /// </summary>
        public static bool isAgreement = false;
        /// <summary>
        /// Stores the value with no range check, so zero or negative numbers are kept as given.
        /// </summary>
        public void setholeTime(int _holeTime)
        {
            holeTime = _holeTime;
        }
        /// <summary>
        /// Validates the request and starts a share without waiting for it. Returns Failed with a
        /// localized text when the UDP link is down, "hostname no find" or "myself" when the target
        /// is this same account with a missing or identical hostname, and "device no find" when
        /// none of the ids is known. Otherwise it returns Success with a new GUID share id. The
        /// connection is made on a thread-pool task, so Success only means the attempt was started.
        /// </summary>
        public UIResponse beginShare(List<string> deviceIdArr, string tarEmail, string tarhoseName, long keepTimeSecond, string shareType)
        {
            // Nothing is created without the UDP link, so no share id is handed out in that case.
            if (!Network.BackUDP.IsStartUdp)
            {
                string msg1 = "";
                // The language is picked by substring of the culture name, so "zh-CN" and "zh-TW"
                // both get the Chinese text, and a culture matching none of zh, ko or ru falls
                // back to English.
                if (PublicVar.CurrentCulture.Contains("zh"))
                {
                    msg1 = "未能连上分享服务器!";
                }
                else if (PublicVar.CurrentCulture.Contains("ko"))
                {
                    msg1 = "공유 서버에 접속하지 못했습니다.!";
                }
                else if (PublicVar.CurrentCulture.Contains("ru"))
                {
                    msg1 = "Не удалось подключить общий сервер!";
                }
                else
                {
                    msg1 = "Failed to connect to the sharing server!";
                }
                // The failure text goes in Data here, whereas findTarIsOnline puts the same text
                // in Message.
                return new UIResponse
                {
                    Code = UIResponseCode.Failed,
                    Data = msg1,
                };
            }

            // Sharing to the same account is allowed only toward a different machine, so in that
            // case the target hostname must be given and must differ from this computer's
            // hostname.
            string myEmail = UILogin.Instance.getMyEmail();
            string getHostname = Tools.Computer.Instance.HostName;
            // When the emails differ the hostname is not checked at all, and an empty hostname is
            // passed on unchanged.
            if (myEmail == tarEmail)
            {
                if (string.IsNullOrEmpty(tarhoseName))
                {
                    return new UIResponse
                    {
                        Code = UIResponseCode.Failed,
                        Data = "hostname no find",
                    };
                }

                if (getHostname == tarhoseName)
                {
                    return new UIResponse
                    {
                        Code = UIResponseCode.Failed,
                        Data = "myself",
                    };
                }
            }

            // A new GUID per call; it is handed to the web socket and is the key that stopShare
            // and noticeConfim later look up in BackWebSocketDic.
            string shareid = Guid.NewGuid().ToString();

            // UI ids are turned into real serials through each PhoneControl, and ids missing from
            // devicePhoneDic are dropped without notice; for example ["a","x"] with only "a" known
            // sends one serial.
            List<string> realDeviceIds = new List<string>();
            foreach (var devieid in deviceIdArr)
            {
                if (UIMasterControl.devicePhoneDic.TryGetValue(devieid, out PhoneControl phoneControl))
                {
                    realDeviceIds.Add(phoneControl.GetRealSerial());
                }
            }
            // The socket is created only if at least one device resolved, so a list of unknown ids
            // never opens a connection.
            if (realDeviceIds.Count > 0)
            {
                Network.BackWebSocket wb1 = new Network.BackWebSocket(shareid);
                // The task is neither awaited nor kept, so this method returns before the
                // connection exists, and an exception from StartConnect does not reach this
                // caller.
                Task.Run(async () =>
                {
                    // The resolved serials travel as one comma-joined string, for example "S1,S2";
                    // keepTimeSecond and shareType are passed through unchanged.
                    await wb1.StartConnect(true, false, tarEmail, tarhoseName, keepTimeSecond, shareType, string.Join(",", realDeviceIds));
                });
            }
            else
            {
                return new UIResponse
                {
                    Code = UIResponseCode.Failed,
                    Data = "device no find",
                };
            }
            // Data carries the share id the caller needs for stopShare or noticeConfim.
            return new UIResponse
            {
                Code = UIResponseCode.Success,
                Data = shareid,
            };
        }

        #region 取消连接
        /// <summary>
        /// With a null or empty id, tears down every share: each web socket is removed, sent a stop
        /// and stopped, and each ShareService stops its back sessions, is sent stopUDP, marks its
        /// be-shared phones broken and is stopped. With an id, it does the same for that id alone
        /// and does nothing when the id is in neither dictionary. It always returns the success
        /// string; exceptions from the awaited calls propagate to the caller.
        /// </summary>
        public async Task<string> stopShare(string shareid)
        {
            if (string.IsNullOrEmpty(shareid))
            {
                // TryRemove before stopping means that a concurrent caller racing on the same key
                // gets false, so each socket is stopped only once.
                foreach (var item in Network.BackWebSocket.BackWebSocketDic.Keys)
                {
                    if (Network.BackWebSocket.BackWebSocketDic.TryRemove(item, out Network.BackWebSocket wb))
                    {
                        // The stop message is sent and awaited before Stop, so it goes out while
                        // the socket is still open.
                        await wb.SendStop(true);
                        wb.Stop();
                    }
                }
                // Unlike the sockets above, the services are not removed from ShareServiceDic in
                // this loop.
                foreach (KeyValuePair<string, Network.ShareService> item in Network.ShareService.ShareServiceDic)
                {
                    // Order per service is back sessions, then an immediate stopUDP to the peer,
                    // then the flags, then Stop, so the peer is told before the service shuts
                    // down.
                    await item.Value.StopBackSessionInfos();
                    item.Value.WriteNow(CMD.stopUDP, new ProtoBuf.stopUDP());
                    // Only phones flagged isBeShare get isBreak set; devices this side shares out
                    // keep their flags here.
                    foreach (var deviceid in item.Value.ShareDeviceIdDic.Keys)
                    {
                        if (UIMasterControl.devicePhoneDic.TryGetValue(deviceid, out PhoneControl phoneControl))
                        {
                            if (phoneControl.isBeShare)
                            {
                                phoneControl.isBreak = true;
                            }
                        }
                    }
                    item.Value.Stop();
                }
                return UIResponse.SuccessStr;
            }
            else
            {
                // The socket and the service are looked up independently, because either may exist
                // without the other.
                if (Network.BackWebSocket.BackWebSocketDic.TryRemove(shareid, out Network.BackWebSocket wb))
                {
                    await wb.SendStop(true);
                    wb.Stop();
                }
                // Here the service is removed from ShareServiceDic before it is stopped, unlike
                // the loop over all services.
                if (Network.ShareService.ShareServiceDic.TryRemove(shareid, out Network.ShareService shareService))
                {
                    await shareService.StopBackSessionInfos();
                    shareService.WriteNow(CMD.stopUDP, new ProtoBuf.stopUDP());
                    foreach (var deviceid in shareService.ShareDeviceIdDic.Keys)
                    {
                        if (UIMasterControl.devicePhoneDic.TryGetValue(deviceid, out PhoneControl phoneControl))
                        {
                            if (phoneControl.isBeShare)
                            {
                                phoneControl.isBreak = true;
                            }
                        }
                    }
                    shareService.Stop();
                }
                return UIResponse.SuccessStr;
            }

        }

        /// <summary>
        /// Ends one back session by its id. It stops that session's web socket, fetches the latest
        /// session lists from the server, and for each matching sent or received entry tells the
        /// affected ShareService peers with RemoveUiShare and removes the devices locally through
        /// removeShareDevices. It then invalidates the session on the server and in APIAdapter,
        /// even when nothing local matched. Returns the UI device ids handed to removeShareDevices.
        /// </summary>
        public async Task<List<string>> stopBackSessisonid(long backSessisonid)
        {
            List<string> retdeviceId = new List<string>();

            // The direct lookup by session id comes first; if it misses, every socket is scanned
            // for a matching BackSessionId.
            if (Network.BackWebSocket.BackSessionIdWebSocketDic.TryRemove(backSessisonid, out Network.BackWebSocket wb))
            {
                await wb.SendStop(true);
                wb.Stop();
            }
            else
            {
                // An id of 0 skips the scan, so sockets whose BackSessionId is still 0 are not
                // stopped by a call with 0.
                if (backSessisonid != 0)
                {
                    foreach (var item in Network.BackWebSocket.BackWebSocketDic.Values)
                    {
                        // Sockets found by the scan are stopped but stay in BackWebSocketDic.
                        if (item.BackSessionId == backSessisonid)
                        {
                            await item.SendStop(true);
                            item.Stop();
                        }
                    }
                }
            }
            // This list is shared by the send and recv passes and is never cleared, so each write
            // loop sends RemoveUiShare to every service gathered so far, including ones found in
            // an earlier pass or an earlier matching entry.
            List<Network.ShareService> shareServices = new List<Network.ShareService>();
            // Unlike in getShareInfo, the result and its send and recv lists are used without a
            // null check.
            Model.BackLastSessionInfos lassSessions = await Network.ShareService.RefeashLassSession();
            foreach (var backSessionInfo in lassSessions.send)
            {
                if (backSessionInfo.sessionId == backSessisonid)
                {
                    // The record's deviceIds holds real serials; RealDeviceId maps a serial (key)
                    // to its UI id (value), so a match adds the UI id to deviceIds1 and the serial
                    // to uiRealDeviceId.
                    string[] deviceIds = backSessionInfo.deviceIds.Split(",");
                    List<string> deviceIds1 = new List<string>();
                    List<string> uiRealDeviceId = new List<string>();
                    foreach (KeyValuePair<string, string> item in UIMasterControl.RealDeviceId)
                    {
                        if (deviceIds.Contains(item.Key))
                        {
                            deviceIds1.Add(item.Value);
                            uiRealDeviceId.Add(item.Key);
                        }
                    }
                    // Serials in the record with no local UI device are left over in shareids;
                    // each is removed from DeviceIdShareIdDic and mapped to its service. For
                    // example, record "S1,S2" with only S1 local leaves ["S2"].
                    List<string> shareids = deviceIds.Except(uiRealDeviceId).ToList();
                    if (shareids != null)
                    {
                        foreach (var shareid in shareids)
                        {
                            if (Network.ShareService.DeviceIdShareIdDic.TryRemove(shareid, out string shareid1))
                            {
                                if (Network.ShareService.ShareServiceDic.TryGetValue(shareid1, out Network.ShareService shareService1))
                                {
                                    if (!shareServices.Contains(shareService1))
                                    {
                                        shareServices.Add(shareService1);
                                    }
                                }
                            }
                        }
                        foreach (var item in shareServices)
                        {
                            // Each collected peer is told which session to drop from its UI.
                            item.Write(CMD.RemoveUiShare, new ProtoBuf.RemoveUiShare()
                            {
                                SessionId = backSessisonid
                            });
                        }
                    }
                    retdeviceId.AddRange(deviceIds1);
                    // The flag true selects the path for devices this side shared out.
                    await removeShareDevices(deviceIds1, true);
                }
            }

            // For received sessions, BeShareDeviceIdRealDeviceId maps a local be-shared id (key)
            // to the peer's real serial (value), and keys whose value is in the record become the
            // devices to remove.
            foreach (var backSessionInfo in lassSessions.recv)
            {
                if (backSessionInfo.sessionId == backSessisonid)
                {
                    string[] deviceIds = backSessionInfo.deviceIds.Split(",");
                    List<string> deviceIds1 = new List<string>();
                    List<string> uiRealDeviceId = new List<string>();

                    foreach (KeyValuePair<string, string> item in Network.ShareService.BeShareDeviceIdRealDeviceId)
                    {
                        if (deviceIds.Contains(item.Value))
                        {
                            deviceIds1.Add(item.Key);
                            // Serials that are not also local UI devices are counted, and only if
                            // there is at least one are the services tied to this session through
                            // BeShareIdBackSessionIdDic collected.
                            if (!UIMasterControl.RealDeviceId.ContainsKey(item.Value))
                            {
                                uiRealDeviceId.Add(item.Value);
                            }
                        }
                    }

                    if (uiRealDeviceId.Count > 0)
                    {
                        foreach (KeyValuePair<string, List<long>> item in Network.ShareService.BeShareIdBackSessionIdDic)
                        {
                            if (item.Value.Contains(backSessisonid))
                            {
                                if (Network.ShareService.ShareServiceDic.TryGetValue(item.Key, out Network.ShareService shareService1))
                                {
                                    if (!shareServices.Contains(shareService1))
                                    {
                                        shareServices.Add(shareService1);
                                    }
                                }
                            }
                        }
                    }
                    foreach (var item in shareServices)
                    {
                        item.Write(CMD.RemoveUiShare, new ProtoBuf.RemoveUiShare()
                        {
                            SessionId = backSessisonid
                        });
                    }
                    retdeviceId.AddRange(deviceIds1);
                    // The flag false selects the path for devices this side connected to from
                    // another machine.
                    await removeShareDevices(deviceIds1, false);
                }
            }

            // The server and APIAdapter are told the session is invalid in every case, whether or
            // not any local record matched.
            var item3 = Network.MApiHttpClient.CreateDeviceMapField();

            item3.Add("sessionId", backSessisonid.ToString());
            await Network.MApiHttpClient.Instance.CommonRequest("share.invalid_session", item3);
            APIAdapter.RemoveUiShare(backSessisonid);
            return retdeviceId;
        }

        #endregion

        #region web 广播分享确认

        /// <summary>
        /// Answers a pending share notice on the socket for shareid. A refusal is sent, the socket
        /// is stopped and the plain success string is returned, but the socket stays in
        /// BackWebSocketDic. An acceptance awaits SendNoticeConfimAndP2P and casts its result to
        /// UIResponseCode 1 for true or 0 for false. An unknown shareid returns Failed.
        /// </summary>
        public async Task<string> noticeConfim(bool isConfim, string shareid)
        {
            if (Network.BackWebSocket.BackWebSocketDic.TryGetValue(shareid, out Network.BackWebSocket wb))
            {
                if (!isConfim)
                {
                    await wb.SendNoticeRefuse();
                    wb.Stop();
                    return UIResponse.SuccessStr;
                }
                else
                {
                    bool isTrue = await wb.SendNoticeConfimAndP2P();
                    return UICommonResponse.ToJsonResponse(new UIResponse
                    {
                        Code = (UIResponseCode)(isTrue ? 1 : 0),
                    });
                }
            }
            return UICommonResponse.ToJsonResponse(new UIResponse
            {
                Code = UIResponseCode.Failed,
            });
        }
        #endregion

        #region 去除分享的设备

        /// <summary>
        /// Removes the given UI device ids from sharing and keeps the server's session records in
        /// step. Devices are first grouped by their PhoneControl: those shared out by shareId,
        /// those shared to this side by shareId with their original ids. Shared-out devices are
        /// removed from their ShareService peer and its local backSessionInfos; then, depending on
        /// isShare, the server's send or recv list is updated for the ids still unhandled; finally
        /// each be-shared group goes to its peer. An exception is logged and returned as a Failed
        /// JSON response with its message, and steps already done stay done.
        /// </summary>
        public async Task<string> removeShareDevices(List<string> deviceIds, bool isShare)
        {
            try
            {
                // Maps shareId to the UI deviceIds of devices this side shares out.
                Dictionary<string, List<string>> shareDevices = new Dictionary<string, List<string>>();
                // Maps shareId to the shareOrideviceid values of devices shared to this side.
                Dictionary<string, List<string>> beshareDevices = new Dictionary<string, List<string>>();
                // Holds UI ids already dealt with; the server-side passes skip them so that no
                // device is handled twice.
                List<string> shareDeleteIds = new List<string>();
                // A null list skips the grouping, but the Except calls below then throw on it,
                // which ends in the catch block.
                if (deviceIds != null)
                {
                    foreach (string serial1 in deviceIds)
                    {
                        if (UIMasterControl.devicePhoneDic.TryGetValue(serial1, out PhoneControl phoneControl))
                        {
                            // A phone can be both isShare and isBeShare, and it then lands in both
                            // groups.
                            if (phoneControl.isShare)
                            {
                                if (!shareDevices.ContainsKey(phoneControl.shareId))
                                {
                                    shareDevices.Add(phoneControl.shareId, new List<string>() { phoneControl.deviceId });
                                }
                                else
                                {
                                    shareDevices[phoneControl.shareId].Add(phoneControl.deviceId);
                                }
                            }
                            if (phoneControl.isBeShare)
                            {
                                // Be-shared devices count as handled at once, so for them only the
                                // peer notice at the end applies.
                                shareDeleteIds.Add(phoneControl.deviceId);
                                if (!beshareDevices.ContainsKey(phoneControl.shareId))
                                {
                                    beshareDevices.Add(phoneControl.shareId, new List<string>() { phoneControl.shareOrideviceid });
                                }
                                else
                                {
                                    beshareDevices[phoneControl.shareId].Add(phoneControl.shareOrideviceid);
                                }
                            }
                        }
                    }
                }
                //删除我分享的设备
                foreach (KeyValuePair<string, List<string>> item in shareDevices)
                {
                    List<string> shareRealDeviceIds = new List<string>();
                    // A shareId with no live service skips the whole block, and its devices are
                    // not added to shareDeleteIds, so they reach the server-side pass instead.
                    Network.ShareService.ShareServiceDic.TryGetValue(item.Key, out Network.ShareService shareService);
                    if (shareService != null)
                    {
                        Dictionary<string, PhoneControl> send = new Dictionary<string, PhoneControl>();
                        foreach (string serial in item.Value)
                        {
                            // Only phones still found and still isShare are removed; the peer gets
                            // the share-side id shareNewDeviceId, while the server-side list works
                            // with the real serial.
                            if (UIMasterControl.devicePhoneDic.TryGetValue(serial, out PhoneControl phoneControl) && phoneControl.isShare)
                            {
                                shareService.Write(CMD.RemoveDevicePhone, new ProtoBuf.RemoveDevicePhone()
                                {
                                    Deviceid = phoneControl.shareNewDeviceId,
                                    IsSetBreakTrue = true,
                                    Errmsg = "",
                                });
                                shareRealDeviceIds.Add(phoneControl.GetRealSerial());
                                // send is keyed by shareNewDeviceId, so two phones with the same
                                // value make Add throw, which ends in the catch block.
                                send.Add(phoneControl.shareNewDeviceId, phoneControl);
                                shareDeleteIds.Add(phoneControl.deviceId);
                            }
                        }
                        //通知对方刷新设备
                        if (send.Count > 0)
                        {
                            // After the per-device messages, one title message lists all removed
                            // ids, for example "n1,n2", and then each phone's share is ended
                            // locally.
                            shareService.Write(CMD.RemoveDevicePhoneTitle, new RemoveDevicePhoneTitle()
                            {
                                DeviceidStr = string.Join(",", send.Keys),
                            });
                            foreach (PhoneControl phoneControl in send.Values)
                            {
                                phoneControl.EndShare();
                            }
                        }
                        //通知云端刷新数据  
                        for (int i = 0; i < shareService.backSessionInfos.Count; i++)
                        {
                            var backSessionInfo = shareService.backSessionInfos[i];
                            List<string> deviceIds1 = backSessionInfo.deviceIds.Split(",").ToList();
                            int count1 = deviceIds1.Count;
                            foreach (var deviceid in shareRealDeviceIds)
                            {
                                // List.Remove drops only the first match and ignores serials that
                                // are not present.
                                deviceIds1.Remove(deviceid);
                            }
                            int count2 = deviceIds1.Count;
                            //这个分享记录有变化

                            if (count1 != count2)
                            {
                                if (deviceIds1.Count == 0)
                                {
                                    //通知云端删除记录。
                                    var item3 = Network.MApiHttpClient.CreateDeviceMapField();
                                    item3.Add("sessionId", backSessionInfo.sessionId.ToString());
                                    await Network.MApiHttpClient.Instance.CommonRequest("share.invalid_session", item3);

                                    shareService.Write(CMD.RemoveUiShare, new ProtoBuf.RemoveUiShare()
                                    {
                                        SessionId = backSessionInfo.sessionId
                                    });
                                    APIAdapter.RemoveUiShare(backSessionInfo.sessionId);
                                    // The service itself is stopped only when its ShareDeviceIdDic
                                    // is empty.
                                    if (shareService.ShareDeviceIdDic.Count == 0)
                                    {
                                        //都没有设备分享了，那就删除这个类实例
                                        shareService.WriteNow(CMD.stopUDP, new ProtoBuf.stopUDP());
                                        shareService.Stop();
                                    }
                                    // Removal shifts later items down by one, so i-- makes the
                                    // next pass read the item that now sits at this index.
                                    shareService.backSessionInfos.Remove(backSessionInfo);
                                    i--;
                                }
                                else
                                {
                                    // A changed but non-empty record is sent again with the
                                    // remaining ids, and the server's reply supplies the session
                                    // id for the local record that replaces the old one.
                                    var data = Network.MApiHttpClient.CreateDeviceMapField();
                                    data.Add("startTime", backSessionInfo.startTime);
                                    data.Add("keepTime", backSessionInfo.keepTime);
                                    data.Add("shareType", backSessionInfo.shareType);
                                    data.Add("to", backSessionInfo.to);
                                    data.Add("toHostname", backSessionInfo.toHostname);
                                    data.Add("sessionId", backSessionInfo.sessionId.ToString());
                                    data.Add("deviceIds", string.Join(",", deviceIds1));

                                    var httpret = await Network.MApiHttpClient.Instance.CommonRequest("share.record_session", data);
                                    dynamic convertDo = httpret.Data;

                                    // The new session id is read from the reply's "sessionId"
                                    // field and converted to int; the other fields are copied from
                                    // the request just sent.
                                    Model.BackSessionInfo newInfo = new Model.BackSessionInfo()
                                    {
                                        sessionId = Convert.ToInt32(convertDo["sessionId"]),
                                        deviceIds = data["deviceIds"],
                                        keepTime = data["keepTime"],
                                        shareType = data["shareType"],
                                        startTime = data["startTime"],
                                        to = data["to"],
                                        toHostname = data["toHostname"],
                                    };
                                    shareService.backSessionInfos.Remove(backSessionInfo);
                                    // The new record goes to the end of the list; after i-- the
                                    // loop reaches it later, finds none of the removed serials in
                                    // it, and skips it.
                                    shareService.backSessionInfos.Add(newInfo);
                                    i--;
                                }

                            }
                        }
                    }
                    shareService = null;
                }

                //删除我被分享的设备
                if (isShare)
                {
                    // Ids not handled above are resolved to real serials when known in
                    // devicePhoneDic; any other id is taken to be a serial itself.
                    List<string> str2 = deviceIds.Except(shareDeleteIds).ToList();
                    if (str2 != null)
                    {
                        List<string> shareRealDeviceIds = new List<string>();
                        foreach (string s in str2)
                        {
                            if (UIMasterControl.devicePhoneDic.TryGetValue(s, out PhoneControl phoneControl))
                            {
                                shareRealDeviceIds.Add(phoneControl.GetRealSerial());
                            }
                            else
                            {
                                shareRealDeviceIds.Add(s);
                            }
                        }
                        if (shareRealDeviceIds.Count > 0)
                        {
                            //通知云端刷新数据  
                            Model.BackLastSessionInfos listrets = await Network.ShareService.RefeashLassSession();
                            for (int i = 0; i < listrets.send.Count; i++)
                            {
                                var backSessionInfo = listrets.send[i];
                                List<string> deviceIds1 = backSessionInfo.deviceIds.Split(",").ToList();
                                int count1 = deviceIds1.Count;
                                foreach (var deviceid in shareRealDeviceIds)
                                {
                                    deviceIds1.Remove(deviceid);
                                }
                                int count2 = deviceIds1.Count;
                                //这个分享记录有变化

                                if (count1 != count2)
                                {
                                    if (deviceIds1.Count == 0)
                                    {
                                        //通知云端删除记录。
                                        var item3 = Network.MApiHttpClient.CreateDeviceMapField();
                                        item3.Add("sessionId", backSessionInfo.sessionId.ToString());
                                        await Network.MApiHttpClient.Instance.CommonRequest("share.invalid_session", item3);
                                        // Every live service from the shared-out groups that holds
                                        // this session is told to drop it from its UI.
                                        foreach (var item2 in shareDevices)
                                        {
                                            if (Network.ShareService.ShareServiceDic.TryGetValue(item2.Key, out Network.ShareService shareService) && shareService.backSessionInfos != null)
                                            {
                                                if (shareService.backSessionInfos.Any(x => x.sessionId == backSessionInfo.sessionId))
                                                {
                                                    shareService.Write(CMD.RemoveUiShare, new ProtoBuf.RemoveUiShare()
                                                    {
                                                        SessionId = backSessionInfo.sessionId
                                                    });
                                                }
                                            }
                                        }
                                        APIAdapter.RemoveUiShare(backSessionInfo.sessionId);
                                        // Removal with i-- keeps the index in step, exactly as in
                                        // the local loop above.
                                        listrets.send.Remove(backSessionInfo);
                                        i--;
                                    }
                                    else
                                    {
                                        // keepTime is rebuilt from the server's times; for example
                                        // startTime 1000 and expTime 4600 give 3600.
                                        long keepTime = backSessionInfo.expTime - backSessionInfo.startTime;
                                        var item = Network.MApiHttpClient.CreateDeviceMapField();
                                        item.Add("startTime", backSessionInfo.startTime.ToString());
                                        item.Add("keepTime", keepTime.ToString());
                                        item.Add("shareType", backSessionInfo.shareType.ToString());
                                        item.Add("to", backSessionInfo.recver);
                                        item.Add("toHostname", backSessionInfo.recverHost);
                                        item.Add("sessionId", backSessionInfo.sessionId.ToString());
                                        item.Add("deviceIds", string.Join(",", deviceIds1));

                                        var httpret = await Network.MApiHttpClient.Instance.CommonRequest("share.record_session", item);
                                        // Only deviceIds is updated locally, and the reply itself
                                        // is not read.
                                        backSessionInfo.deviceIds = item["deviceIds"];
                                    }
                                }
                            }
                        }
                    }
                }

                //删除我连接对方的设备
                if (!isShare)
                {
                    // For connected-to devices, ids not in devicePhoneDic that contain
                    // "feifeishare" are mapped through BeShareDeviceIdRealDeviceId and dropped if
                    // absent there; other unknown ids are used as serials.
                    List<string> str2 = deviceIds.Except(shareDeleteIds).ToList();
                    if (str2 != null)
                    {
                        List<string> shareRealDeviceIds = new List<string>();
                        foreach (string s in str2)
                        {
                            if (UIMasterControl.devicePhoneDic.TryGetValue(s, out PhoneControl phoneControl))
                            {
                                shareRealDeviceIds.Add(phoneControl.GetRealSerial());
                            }
                            else if (s.Contains("feifeishare"))
                            {
                                if (Network.ShareService.BeShareDeviceIdRealDeviceId.TryGetValue(s, out string s1))
                                {
                                    shareRealDeviceIds.Add(s1);
                                }
                            }
                            else
                            {
                                shareRealDeviceIds.Add(s);
                            }
                        }
                        if (shareRealDeviceIds.Count > 0)
                        {
                            //通知云端刷新数据  
                            Model.BackLastSessionInfos listrets = await Network.ShareService.RefeashLassSession();
                            // The server's recv list holds sessions shared to this side; sender
                            // and senderHost are sent as the target, and no peer notice is written
                            // in this pass.
                            for (int i = 0; i < listrets.recv.Count; i++)
                            {
                                var backSessionInfo = listrets.recv[i];
                                List<string> deviceIds1 = backSessionInfo.deviceIds.Split(",").ToList();
                                int count1 = deviceIds1.Count;
                                foreach (var deviceid in shareRealDeviceIds)
                                {
                                    deviceIds1.Remove(deviceid);
                                }
                                int count2 = deviceIds1.Count;
                                //这个分享记录有变化

                                if (count1 != count2)
                                {
                                    if (deviceIds1.Count == 0)
                                    {
                                        //通知云端删除记录。
                                        var item3 = Network.MApiHttpClient.CreateDeviceMapField();
                                        item3.Add("sessionId", backSessionInfo.sessionId.ToString());
                                        await Network.MApiHttpClient.Instance.CommonRequest("share.invalid_session", item3);
                                        APIAdapter.RemoveUiShare(backSessionInfo.sessionId);
                                        listrets.recv.Remove(backSessionInfo);
                                        i--;
                                    }
                                    else
                                    {
                                        long keepTime = backSessionInfo.expTime - backSessionInfo.startTime;
                                        var item = Network.MApiHttpClient.CreateDeviceMapField();
                                        item.Add("startTime", backSessionInfo.startTime.ToString());
                                        item.Add("keepTime", keepTime.ToString());
                                        item.Add("shareType", backSessionInfo.shareType.ToString());
                                        item.Add("to", backSessionInfo.sender);
                                        item.Add("toHostname", backSessionInfo.senderHost);
                                        item.Add("sessionId", backSessionInfo.sessionId.ToString());
                                        item.Add("deviceIds", string.Join(",", deviceIds1));

                                        var httpret = await Network.MApiHttpClient.Instance.CommonRequest("share.record_session", item);
                                        backSessionInfo.deviceIds = item["deviceIds"];
                                    }
                                }
                            }
                        }
                    }
                }
                // As the last step, each be-shared group goes to its service as one comma-joined
                // list of original ids, for example "o1,o2"; groups without a live service are
                // skipped.
                foreach (var item in beshareDevices)
                {
                    if (Network.ShareService.ShareServiceDic.TryGetValue(item.Key, out Network.ShareService shareService))
                    {
                        shareService.Write(CMD.RemoveDevicePhoneBeShare, new ProtoBuf.RemoveDevicePhoneBeShare()
                        {
                            DeviceIdStr = string.Join<string>(',', item.Value),
                        });
                    }
                }

                return UIResponse.SuccessStr;
            }
            catch (Exception e)
            {
                // Only the message is returned to the UI; the full exception goes to the log.
                Tools.FlashLogger.Error(e.Message, e);
                return UICommonResponse.ToJsonResponse(new UIResponse
                {
                    Code = UIResponseCode.Failed,
                    Data = e.Message,
                });
            }
        }

        /// <summary>
        /// Takes a comma-separated string and runs the shared-out and send-list steps of
        /// removeShareDevices, also calling APIAdapter.endShare for each ended phone, with no
        /// recv-list pass. Only shared-out ids go into shareIds, so be-shared devices are not
        /// excluded from the send-list pass, and ids unknown to devicePhoneDic are dropped there
        /// rather than used as serials.
        /// </summary>
        public async Task<string> removeShareDevicesBack(string deviceIdStr)
        {
            try
            {

                Dictionary<string, List<string>> shareDevices = new Dictionary<string, List<string>>();
                Dictionary<string, List<string>> beshareDevices = new Dictionary<string, List<string>>();

                // A null deviceIdStr throws on Split and is caught below; an empty string gives
                // one empty id that matches no phone.
                string[] deviceIds = deviceIdStr.Split(',');
                if (deviceIds != null)
                {
                    foreach (string serial1 in deviceIds)
                    {
                        if (UIMasterControl.devicePhoneDic.TryGetValue(serial1, out PhoneControl phoneControl))
                        {
                            if (phoneControl.isShare)
                            {
                                if (!shareDevices.ContainsKey(phoneControl.shareId))
                                {
                                    shareDevices.Add(phoneControl.shareId, new List<string>() { phoneControl.deviceId });
                                }
                                else
                                {
                                    shareDevices[phoneControl.shareId].Add(phoneControl.deviceId);
                                }
                            }
                            if (phoneControl.isBeShare)
                            {
                                if (!beshareDevices.ContainsKey(phoneControl.shareId))
                                {
                                    beshareDevices.Add(phoneControl.shareId, new List<string>() { phoneControl.shareOrideviceid });
                                }
                                else
                                {
                                    beshareDevices[phoneControl.shareId].Add(phoneControl.shareOrideviceid);
                                }
                            }
                        }
                    }
                }

                // Holds UI ids handled in the shared-out pass, which are excluded from the
                // send-list pass.
                List<string> shareIds = new List<string>();
                foreach (KeyValuePair<string, List<string>> item in shareDevices)
                {
                    List<string> shareRealDeviceIds = new List<string>();
                    Network.ShareService.ShareServiceDic.TryGetValue(item.Key, out Network.ShareService shareService);
                    if (shareService != null)
                    {
                        Dictionary<string, PhoneControl> send = new Dictionary<string, PhoneControl>();
                        foreach (string serial in item.Value)
                        {
                            if (UIMasterControl.devicePhoneDic.TryGetValue(serial, out PhoneControl phoneControl) && phoneControl.isShare)
                            {
                                shareService.Write(CMD.RemoveDevicePhone, new ProtoBuf.RemoveDevicePhone()
                                {
                                    Deviceid = phoneControl.shareNewDeviceId,
                                    IsSetBreakTrue = true,
                                    Errmsg = "",
                                });
                                shareRealDeviceIds.Add(phoneControl.GetRealSerial());
                                send.Add(phoneControl.shareNewDeviceId, phoneControl);
                                shareIds.Add(phoneControl.deviceId);
                            }
                        }
                        //通知对方刷新设备
                        if (send.Count > 0)
                        {
                            shareService.Write(CMD.RemoveDevicePhoneTitle, new RemoveDevicePhoneTitle()
                            {
                                DeviceidStr = string.Join(",", send.Keys),
                            });
                            foreach (PhoneControl phoneControl in send.Values)
                            {
                                phoneControl.EndShare();
                                // Besides ending the share on the phone, APIAdapter is told for
                                // each device id.
                                APIAdapter.endShare(phoneControl.deviceId);
                            }
                        }
                        //通知云端刷新数据  
                        for (int i = 0; i < shareService.backSessionInfos.Count; i++)
                        {
                            var backSessionInfo = shareService.backSessionInfos[i];
                            List<string> deviceIds1 = backSessionInfo.deviceIds.Split(",").ToList();
                            int count1 = deviceIds1.Count;
                            foreach (var deviceid in shareRealDeviceIds)
                            {
                                deviceIds1.Remove(deviceid);
                            }
                            int count2 = deviceIds1.Count;
                            //这个分享记录有变化

                            if (count1 != count2)
                            {
                                if (deviceIds1.Count == 0)
                                {
                                    //通知云端删除记录。
                                    var item3 = Network.MApiHttpClient.CreateDeviceMapField();
                                    item3.Add("sessionId", backSessionInfo.sessionId.ToString());
                                    await Network.MApiHttpClient.Instance.CommonRequest("share.invalid_session", item3);

                                    shareService.Write(CMD.RemoveUiShare, new ProtoBuf.RemoveUiShare()
                                    {
                                        SessionId = backSessionInfo.sessionId
                                    });
                                    APIAdapter.RemoveUiShare(backSessionInfo.sessionId);
                                    if (shareService.ShareDeviceIdDic.Count == 0)
                                    {
                                        //都没有设备分享了，那就删除这个类实例
                                        shareService.WriteNow(CMD.stopUDP, new ProtoBuf.stopUDP());
                                        shareService.Stop();
                                    }

                                    shareService.backSessionInfos.Remove(backSessionInfo);
                                    i--;
                                }
                                else
                                {
                                    var data = Network.MApiHttpClient.CreateDeviceMapField();
                                    data.Add("startTime", backSessionInfo.startTime);
                                    data.Add("keepTime", backSessionInfo.keepTime);
                                    data.Add("shareType", backSessionInfo.shareType);
                                    data.Add("to", backSessionInfo.to);
                                    data.Add("toHostname", backSessionInfo.toHostname);
                                    data.Add("sessionId", backSessionInfo.sessionId.ToString());
                                    data.Add("deviceIds", string.Join(",", deviceIds1));

                                    var httpret = await Network.MApiHttpClient.Instance.CommonRequest("share.record_session", data);
                                    dynamic convertDo = httpret.Data;
                                    Model.BackSessionInfo newInfo = new Model.BackSessionInfo()
                                    {
                                        sessionId = Convert.ToInt32(convertDo["sessionId"]),
                                        deviceIds = data["deviceIds"],
                                        keepTime = data["keepTime"],
                                        shareType = data["shareType"],
                                        startTime = data["startTime"],
                                        to = data["to"],
                                        toHostname = data["toHostname"],
                                    };
                                    shareService.backSessionInfos.Remove(backSessionInfo);
                                    shareService.backSessionInfos.Add(newInfo);
                                    i--;
                                }

                            }
                        }
                    }
                    shareService = null;
                }

                // Only ids known in devicePhoneDic become serials here, so unknown ids are left
                // out of the server update.
                List<string> str2 = deviceIds.Except(shareIds).ToList();
                if (str2 != null)
                {
                    List<string> shareRealDeviceIds = new List<string>();
                    foreach (string str in str2)
                    {
                        if (UIMasterControl.devicePhoneDic.TryGetValue(str, out PhoneControl phoneControl))
                        {
                            shareRealDeviceIds.Add(phoneControl.GetRealSerial());
                        }
                    }

                    if (shareRealDeviceIds.Count > 0)
                    {
                        //通知云端刷新数据  
                        Model.BackLastSessionInfos listrets = await Network.ShareService.RefeashLassSession();
                        for (int i = 0; i < listrets.send.Count; i++)
                        {
                            var backSessionInfo = listrets.send[i];
                            List<string> deviceIds1 = backSessionInfo.deviceIds.Split(",").ToList();
                            int count1 = deviceIds1.Count;
                            foreach (var deviceid in shareRealDeviceIds)
                            {
                                deviceIds1.Remove(deviceid);
                            }
                            int count2 = deviceIds1.Count;
                            //这个分享记录有变化

                            if (count1 != count2)
                            {
                                if (deviceIds1.Count == 0)
                                {
                                    //通知云端删除记录。
                                    var item3 = Network.MApiHttpClient.CreateDeviceMapField();
                                    item3.Add("sessionId", backSessionInfo.sessionId.ToString());
                                    await Network.MApiHttpClient.Instance.CommonRequest("share.invalid_session", item3);
                                    // Only services from the shared-out groups are told; a session
                                    // with no such service is still invalidated on the server and
                                    // in APIAdapter.
                                    foreach (var item in shareDevices)
                                    {
                                        if (Network.ShareService.ShareServiceDic.TryGetValue(item.Key, out Network.ShareService shareService) && shareService.backSessionInfos != null)
                                        {
                                            if (shareService.backSessionInfos.Any(x => x.sessionId == backSessionInfo.sessionId))
                                            {
                                                shareService.Write(CMD.RemoveUiShare, new ProtoBuf.RemoveUiShare()
                                                {
                                                    SessionId = backSessionInfo.sessionId
                                                });
                                            }
                                        }
                                    }
                                    APIAdapter.RemoveUiShare(backSessionInfo.sessionId);
                                    listrets.send.Remove(backSessionInfo);
                                    i--;
                                }
                                else
                                {
                                    long keepTime = backSessionInfo.expTime - backSessionInfo.startTime;
                                    var item = Network.MApiHttpClient.CreateDeviceMapField();
                                    item.Add("startTime", backSessionInfo.startTime.ToString());
                                    item.Add("keepTime", keepTime.ToString());
                                    item.Add("shareType", backSessionInfo.shareType.ToString());
                                    item.Add("to", backSessionInfo.recver);
                                    item.Add("toHostname", backSessionInfo.recverHost);
                                    item.Add("sessionId", backSessionInfo.sessionId.ToString());
                                    item.Add("deviceIds", string.Join(",", deviceIds1));

                                    var httpret = await Network.MApiHttpClient.Instance.CommonRequest("share.record_session", item);
                                    backSessionInfo.deviceIds = item["deviceIds"];
                                }
                            }
                        }
                    }
                }

                //通知对方删除
                foreach (var item in beshareDevices)
                {
                    // This is the same peer notice as the last step of removeShareDevices.
                    if (Network.ShareService.ShareServiceDic.TryGetValue(item.Key, out Network.ShareService shareService))
                    {
                        shareService.Write(CMD.RemoveDevicePhoneBeShare, new ProtoBuf.RemoveDevicePhoneBeShare()
                        {
                            DeviceIdStr = string.Join<string>(',', item.Value),
                        });
                    }
                }

                return UIResponse.SuccessStr;
            }
            catch (Exception e)
            {
                // Errors are reported the same way as in removeShareDevices.
                Tools.FlashLogger.Error(e.Message, e);
                return UICommonResponse.ToJsonResponse(new UIResponse
                {
                    Code = UIResponseCode.Failed,
                    Data = e.Message,
                });
            }
        }
        #endregion
        #region 检查官网是否开启分享 


        /// <summary>
        /// Only stores the flag; nothing in this class reads it.
        /// </summary>
        public void checkIsHome(bool _isCheckIsHome)
        {
            isCheckIsHome = _isCheckIsHome;
        }
        /// <summary>
        /// Asks the server only while isAgreement is false, so a true answer is kept for the life
        /// of the process. The response is always Success carrying the current flag. If "result"
        /// does not parse as a bool, the flag keeps its previous value.
        /// </summary>
        public async Task<string> checkAgreement()
        {
            if (!isAgreement)
            {

                var data = Network.MApiHttpClient.CreateDeviceMapField();
                data.Add("action", "check");

                var ret = await Network.MApiHttpClient.Instance.CommonRequest("share.agreement", data);
                // bool.TryParse accepts "true" or "false" in any letter case, with surrounding
                // white space.
                if (bool.TryParse(ret.Data["result"], out bool isagree))
                {
                    isAgreement = isagree;
                }
            }
            return UICommonResponse.ToJsonResponse(new UIResponse
            {
                Code = UIResponseCode.Success,
                Data = isAgreement,
            });
        }
        /// <summary>
        /// Always sends action "agree" and stores whatever the server returns, so a "false" reply
        /// can reset a cached true.
        /// </summary>
        public async Task<string> agreeAgreement()
        {
            var data = Network.MApiHttpClient.CreateDeviceMapField();
            data.Add("action", "agree");

            var ret = await Network.MApiHttpClient.Instance.CommonRequest("share.agreement", data);
            if (bool.TryParse(ret.Data["result"], out bool isagree))
            {
                isAgreement = isagree;
            }

            return UICommonResponse.ToJsonResponse(new UIResponse
            {
                Code = UIResponseCode.Success,
                Data = isAgreement,
            });
        }

        /// <summary>
        /// Fetches the latest session lists and, for each device id in each received or sent
        /// record, attaches a DeviceItem with mark name and number from LastConnectPhoneInfos and
        /// group ids from PhoneGroupInfos when they are present. A null fetch result is returned as
        /// null.
        /// </summary>
        public async Task<Model.BackLastSessionInfos> getShareInfo()
        {
            Model.BackLastSessionInfos listrets = await Network.ShareService.RefeashLassSession();
            if (listrets != null)
            {
                foreach (var model in listrets.recv)
                {    //处理分享设备所需分组信息和别称额外信息
                    model.DeviceConnectModels = new List<DeviceItem>();
                    // Splitting an empty deviceIds yields one empty id, so such a record gets one
                    // DeviceItem with an empty Orideviceid.
                    var devices = model.deviceIds.Split(',');
                    foreach (var device in devices)
                    {
                        DeviceItem deviceItem = new DeviceItem();
                        if (PublicVar.LastConnectPhoneInfos.TryGetValue(device, out var info))
                        {
                            deviceItem.MarkName = info.markName;
                            deviceItem.MarkNo = info.markNo;
                        }
                        if (PublicVar.PhoneGroupInfos.TryGetValue(device, out var infos))
                        {
                            deviceItem.Groupids = infos;
                        }
                        deviceItem.Orideviceid = device;
                        model.DeviceConnectModels.Add(deviceItem);
                    }
                }

                // Sent sessions get the same enrichment as received ones.
                foreach (var model in listrets.send)
                {
                    model.DeviceConnectModels = new List<DeviceItem>();
                    var devices = model.deviceIds.Split(',');
                    foreach (var device in devices)
                    {
                        DeviceItem deviceItem = new DeviceItem();
                        if (PublicVar.LastConnectPhoneInfos.TryGetValue(device, out var info))
                        {
                            deviceItem.MarkName = info.markName;
                            deviceItem.MarkNo = info.markNo;
                        }
                        if (PublicVar.PhoneGroupInfos.TryGetValue(device, out var infos))
                        {
                            deviceItem.Groupids = infos;
                        }
                        deviceItem.Orideviceid = device;
                        model.DeviceConnectModels.Add(deviceItem);
                    }
                }
            }

            return listrets;
        }

        //查询目标电脑机器是否在线
        public async Task<UIResponse> findTarIsOnline(string tarEmail,string tarHostName)
        {
            
            // Makes the same UDP and same-account checks as beginShare, but the failure text goes
            // in Message rather than Data.
            if (!Network.BackUDP.IsStartUdp)
            {
                string msg1 = "";
                if (PublicVar.CurrentCulture.Contains("zh"))
                {
                    msg1 = "未能连上分享服务器!";
                }
                else if (PublicVar.CurrentCulture.Contains("ko"))
                {
                    msg1 = "공유 서버에 접속하지 못했습니다.!";
                }
                else if (PublicVar.CurrentCulture.Contains("ru"))
                {
                    msg1 = "Не удалось подключить общий сервер!";
                }
                else
                {
                    msg1 = "Failed to connect to the sharing server!";
                }
                return new UIResponse
                {
                    Code = UIResponseCode.Failed,
                    Message = msg1,
                };
            }

            // An exception from the lookup is logged and reported with the same localized
            // connection text as the UDP check, so the caller gets that text for both failures.
            try {
                string myEmail = UILogin.Instance.getMyEmail();
                string getHostname = Tools.Computer.Instance.HostName;
                if (myEmail == tarEmail)
                {
                    if (string.IsNullOrEmpty(tarHostName))
                    {
                        return new UIResponse
                        {
                            Code = UIResponseCode.Failed,
                            Message = "hostname no find",
                        };
                    }

                    if (getHostname == tarHostName)
                    {
                        return new UIResponse
                        {
                            Code = UIResponseCode.Failed,
                            Message = "myself",
                        };
                    }
                }

                // On success the lookup's model is passed through in Data unchanged.
                Network.BackUDP.FindTarIsOnlineModel retModel = await Network.BackUDP.FindTarIsOnline(tarEmail, tarHostName);
                return new UIResponse
                {
                    Code = UIResponseCode.Success,
                    Data = retModel,
                };
            }
            catch (Exception e)
            {
                Tools.FlashLogger.Error(e.Message, e);
                string msg1 = "";
                if (PublicVar.CurrentCulture.Contains("zh"))
                {
                    msg1 = "未能连上分享服务器!";
                }
                else if (PublicVar.CurrentCulture.Contains("ko"))
                {
                    msg1 = "공유 서버에 접속하지 못했습니다.!";
                }
                else if (PublicVar.CurrentCulture.Contains("ru"))
                {
                    msg1 = "Не удалось подключить общий сервер!";
                }
                else
                {
                    msg1 = "Failed to connect to the sharing server!";
                }
                return new UIResponse
                {
                    Code = UIResponseCode.Failed,
                    Message = msg1,
                };
            }

        }
        //查询目标电脑机器是否在线
        public async Task<UIResponse> findTarIsOnlineList()
        {
            // A logged-in email is required before anything else; a null or empty one returns "no
            // email" before the UDP state is checked.
            if (string.IsNullOrEmpty(UILogin.Instance.getMyEmail()))
            {
                return new UIResponse
                {
                    Code = UIResponseCode.Failed,
                    Message = "no email",
                };
            }
            if (!Network.BackUDP.IsStartUdp)
            {
                string msg1 = "";
                if (PublicVar.CurrentCulture.Contains("zh"))
                {
                    msg1 = "未能连上分享服务器!";
                }
                else if (PublicVar.CurrentCulture.Contains("ko"))
                {
                    msg1 = "공유 서버에 접속하지 못했습니다.!";
                }
                else if (PublicVar.CurrentCulture.Contains("ru"))
                {
                    msg1 = "Не удалось подключить общий сервер!";
                }
                else
                {
                    msg1 = "Failed to connect to the sharing server!";
                }
                return new UIResponse
                {
                    Code = UIResponseCode.Failed,
                    Message = msg1,
                };
            }

            try
            {
                // The online list comes back as a string and is passed through in Data unchanged.
                string retList = await Network.BackUDP.FindTarIsOnlineList();
                return new UIResponse
                {
                    Code = UIResponseCode.Success,
                    Data = retList,
                };
            }
            catch (Exception e)
            {
                // The exception is logged, and the caller sees only the localized connection text.
                Tools.FlashLogger.Error(e.Message, e);
                string msg1 = "";
                if (PublicVar.CurrentCulture.Contains("zh"))
                {
                    msg1 = "未能连上分享服务器!";
                }
                else if (PublicVar.CurrentCulture.Contains("ko"))
                {
                    msg1 = "공유 서버에 접속하지 못했습니다.!";
                }
                else if (PublicVar.CurrentCulture.Contains("ru"))
                {
                    msg1 = "Не удалось подключить общий сервер!";
                }
                else
                {
                    msg1 = "Failed to connect to the sharing server!";
                }
                return new UIResponse
                {
                    Code = UIResponseCode.Failed,
                    Message = msg1,
                };
            }

        }
        #endregion

    }
}
