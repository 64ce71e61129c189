/*
 * Sets up a direct UDP link between this machine and a peer account, and uses the SwitchWebSocket
 * relay only to pass messages between the two. StartConnect registers the instance, claims a
 * per-peer slot in ShareingDic and opens the WebSocket. If isShare is true it announces the share;
 * otherwise it sends a confirmation request. It then waits until Stop is called. The first confirm
 * callback to win noticeConfirmLock runs StarHoletShare, which tries many hole-punching methods at
 * once and keeps one UDP client. Along the way the two sides swap STUN, UPnP and port-barrier data
 * through guid-tagged request/response pairs. The chosen client goes to a ShareService, Stop
 * unregisters the instance, and StartConnect returns whether a ShareService is active for the
 * peer.
 */
using ValdeTec.Api.Common;
using ValdeTec.Api.Network;
using ValdeTec.Controls;
using ValdeTec.Tools;
using ValdeTec.UIHandle;
using Google.Protobuf;
using log4net.Util;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using System.Windows;


namespace ValdeTec.Network
{
    /// <summary>
    /// Both ends of a share run this same class, one instance per attempt, keyed by ShareId.
    /// isShare decides which pair of fields names this machine: shareEmail/shareHostName when true,
    /// beshareEmail/beshareHostName when false. It also decides which messages this side sends.
    /// isStop, set by Stop, ends the waits, polling loops and timers started here. StarHoletShare
    /// also uses its own local isComple flag.
    /// </summary>
    public class BackWebSocket
    {
        /// <summary>
        /// Account and host of each side. StartConnect fills the pair that names this machine from
        /// UILogin and Computer, and the other pair from its arguments. The confirm and refuse
        /// callbacks may later overwrite the peer's host name or account with values from the
        /// message.
        /// </summary>
        private string shareEmail;
        private string beshareEmail;
        private string shareHostName;
        private string beshareHostName;
        private bool isShare = false;
        
        /// <summary>
        /// Flipped to true, under noticeConfirmLock, by whichever confirm callback runs first. Any
        /// later confirm message is answered with isNoticeConfirmed or a notice instead. The
        /// checkNoticeOut timers read it to decide whether the peer answered in time.
        /// </summary>
        bool isnoticeConfirm = false;       

        /// <summary>
        /// Labels each hole-punching method in StarHoletShare. It is the key of successudpDic, the
        /// value sent to the peer by NoticeSucceesHoleType and the sucessholetypt stamped on the
        /// returned client. no is 0. So default(HoleType), and an empty FirstOrDefault over the
        /// dictionary, both read as no, meaning nothing was chosen.
        /// </summary>
        public enum HoleType
        {
            no = 0,
            ipv4,
            ipv6,
            /// <summary>
            /// The ...To variants are the second IPv6 attempts, made on the separate connect ports
            /// with the opposite second Connect argument.
            /// </summary>
            ipv6To,
            ipv6Temp,
            ipv6TempTo,
            p2p,
            p2pTo,
            upnp,
            /// <summary>
            /// stun..stun3 come from Sort 1 to 3 of the first IPv4 STUN set, and stun4..stun6 from
            /// Sort 1 to 3 of the 5780 set. Any higher Sort in either IPv4 set falls back to stun.
            /// </summary>
            stun,
            stun2,
            stun3,
            stun4,
            stun5,
            stun6,
            /// <summary>
            /// Sort 1 to 3 of the IPv6 STUN set. Higher Sort values there also fall back to the
            /// plain stun key.
            /// </summary>
            stunIPV6,
            stun2IPV6,
            stun3IPV6,
            webRTC,
            webRTCTo,
            /// <summary>
            /// turn and turnTo are never added by their own tasks. They are put into successudpDic
            /// after the main wait, and only if no other method succeeded.
            /// </summary>
            turn,
            turnTo
        }
        /// <summary>
        /// Key of this instance in BackWebSocketDic and the value stored in ShareingDic. Every
        /// outgoing message carries it as shareId.
        /// </summary>
        private string ShareId;
        /// <summary>
        /// True when StartConnect received an androidNoticeModel. In that case the sharing side
        /// skips BackUDP.NoticeShareed and feeds the model straight into
        /// NoticeConfirmRequestCallBack. The flag is also passed on to the ShareService.
        /// </summary>
        private bool isAndroid = false;
        /// <summary>
        /// Registry of live instances by ShareId: the constructor adds and Stop removes.
        /// StartConnect uses it to tell whether the holder of a ShareingDic slot still exists.
        /// TryAdd leaves the existing entry in place if a second instance reuses a ShareId.
        /// </summary>
        public static ConcurrentDictionary<string, BackWebSocket> BackWebSocketDic = new ConcurrentDictionary<string, BackWebSocket>();
        
        /// <summary>
        /// Second registry keyed by BackSessionId. The constructor only adds to it for a nonzero
        /// id.
        /// </summary>
        public static ConcurrentDictionary<long, BackWebSocket> BackSessionIdWebSocketDic = new ConcurrentDictionary<long, BackWebSocket>();

        /// <summary>
        /// Zero means no session id. StartConnect compares this value with a competing instance's
        /// to decide whether it may stop that instance.
        /// </summary>
        public long BackSessionId = 0;
        /// <summary>
        /// Maps peer email concatenated with peer host name to the ShareId currently negotiating
        /// with that peer. StartConnect waits on this slot or takes it over, and its finally block
        /// frees it.
        /// </summary>
        public static ConcurrentDictionary<string, string> ShareingDic = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// Written only on the beshare side, from the peer's response. The sharing side reads
        /// mydata.isLan into a local of the same name instead.
        /// </summary>
        private bool islan;

        /// <summary>
        /// Static endpoint shared by all instances. The turn and turnTo tasks pass turnServer and
        /// turnServerPort to Connect.
        /// </summary>
        public static int turnServerPort = 0;
        public static string turnServer = "";
        /// <summary>
        /// Static endpoint passed to StarHoletShare as serviceip and port when the peers are not on
        /// one LAN. The p2p, p2pTo and turn tasks connect with it.
        /// </summary>
        public static string p2pServer = "203.0.113.10";
        public static int p2pServerPort = 53;
        
        /// <summary>
        /// Session IDs that both sides pass to every Connect. The sharing side draws them in
        /// StartConnect and sends them in noticeConfirmResponse. The beshare side copies them in
        /// NoticeConfirmResponseCallBack and then passes them in swapped order.
        /// </summary>
        string selfId;
        string tarId;


        /// <summary>
        /// Local IPv4 address and port. Both are sent to the peer, and StarHoletShare binds the
        /// port for direct IPv4 attempts.
        /// </summary>
        int selfiPV4Port;
        string selfIPV4;

        /// <summary>
        /// Main IPv6 address and port, used by the ipv6 attempt.
        /// </summary>
        int selfiPV6Port;
        string selfIPV6;

        /// <summary>
        /// Temporary IPv6 address and its port, used by the ipv6Temp attempt.
        /// </summary>
        int selfiPV6PortTemp;
        string selfIPV6Temp;

        /// <summary>
        /// Extra IPv6 ports used only by the ipv6TempTo and ipv6To attempts. They keep those second
        /// attempts off the ports the first attempts bind.
        /// </summary>
        int selfiPV6PortConnectTemp;
        int selfiPV6PortConnect;

        /// <summary>
        /// Share settings taken in StartConnect and passed unchanged to
        /// ShareService.BeginShareDevices. deviceRealIdStr is a comma list, and its item count is
        /// sent in the share notice.
        /// </summary>
        long keepTimeSecond = 0;
        string shareType;
        string deviceRealIdStr;
        bool isAutoShare = false;

        /// <summary>
        /// One-shot timeouts, both disposed by Stop. checkNoticeOut ends the attempt if no confirm
        /// arrives. checkNoticeTitleOut ends it if the beshare user never answers the prompt.
        /// </summary>
        System.Threading.Timer checkNoticeOut;
        System.Threading.Timer checkNoticeTitleOut;

        /// <summary>
        /// Hole type the sharing side reported through noticeSuccessHoleType. The beshare side
        /// waits on it in StarHoletShare so both sides keep the same client.
        /// </summary>
        private HoleType beShareSuccessType;
        /// <summary>
        /// Set when this side's UPnP mapping or STUN queries produced results. They are only
        /// reported in holefail diagnostics.
        /// </summary>
        private bool isMyUPNPSuccess;
        private bool isMyStunIPV4Success;
        private bool isMyStunIPV6Success;

        /// <summary>
        /// This side's own lists, published here so the matching request callbacks can answer the
        /// peer. Each stays null until StarHoletShare reaches the point where it swaps that list.
        /// </summary>
        private List<StunClient.UploadStunInfo> myuploadStunInfos;
        private List<StunClient.UploadStunInfo> myuploadStunInfos5780;
        private List<StunClient.UploadStunInfo> myuploadStunInfosIPV6;
        /// <summary>
        /// This side's UPnP data and peer ids, published for the request callbacks in the same way
        /// as the STUN lists. The peer ids are only set by the SwitchWebrtcInfo methods.
        /// </summary>
        private UPnPClient.UPNPModel myUpnpInfo;
        private string myPeerJsId;
        private string myPeerJsIdTo;
        private string myPeerJsId2;
        private string myPeerJsIdTo2;

        /// <summary>
        /// Guards the check-and-set of isnoticeConfirm so only one confirm message starts hole
        /// punching.
        /// </summary>
        SemaphoreSlim noticeConfirmLock = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Registers the instance in both registries before StartConnect runs. Stop undoes the
        /// registration.
        /// </summary>
        public BackWebSocket(string shareId, long backSessionId = 0)
        {
            ShareId = shareId;
            BackWebSocket.BackWebSocketDic.TryAdd(ShareId, this);
            BackSessionId = backSessionId;
            if (backSessionId != 0)
            {
                BackWebSocket.BackSessionIdWebSocketDic.TryAdd(backSessionId, this);
            }
        }
        
        /// <summary>
        /// Static, so at most one WebSocket watchdog loop runs at a time across all instances.
        /// </summary>
        private static bool isCheckWSIng = false;

        /// <summary>
        /// Runs one full share attempt and returns only after Stop, an early exit, or a failure. It
        /// returns true when a ShareService for the peer is active at the end. An early reuse of an
        /// existing service also returns true. The ShareingDic slot is always freed in finally.
        /// </summary>
        public async Task<bool> StartConnect(bool _isShare, bool _isAutoShare, string _tarEmail, string tarhoseName, long _keepTimeSecond, string _shareType, string _deviceIdRealStr, BackUDP.AndroidNoticeModel androidNoticeModel = null)
        {
            // A non-null model switches the sharing side to the Android path below.
            isAndroid = androidNoticeModel != null;
            // Slot key for this peer. With no separator, the email and host name are simply
            // joined.
            string key = _tarEmail + tarhoseName;
            // Waits until no other attempt holds the slot for this peer, checking about once a
            // second. It leaves early by taking over a slot it already owns or by stopping a
            // competing attempt from the same session.
            while (ShareingDic.ContainsKey(key))
            {
                if (isStop)
                {
                    return false;
                }
                // A slot whose owner is no longer registered is stale and is dropped. The next
                // loop check then finds the key free.
                if (ShareingDic.TryGetValue(key, out string shareId) && !BackWebSocketDic.ContainsKey(shareId))
                {
                    ShareingDic.TryRemove(key, out string _);
                    FlashLogger.Error($"{key}----------------------noexist------------------  lock   {isStop}  {shareId} {ShareId}");
                }
                // With a session id, only an older attempt from the same session may be displaced.
                // An attempt from another session is waited out.
                if (BackSessionId != 0)
                {
                    if (ShareingDic.TryGetValue(key, out string shareid))
                    {
                        // The slot already names this instance, so it is released here and taken
                        // again by AddOrUpdate below.
                        if (shareid == ShareId)
                        {
                            ShareingDic.TryRemove(key, out string _);
                            break;
                        }
                        else if (BackWebSocketDic.TryGetValue(shareid, out var webSocket1))
                        {
                            if (webSocket1.BackSessionId == BackSessionId)
                            {
                                // The older instance is stopped on a pool thread and the loop
                                // breaks at once. AddOrUpdate below takes the slot without waiting
                                // for that stop to finish.
                                _ = Task.Run(async () =>
                                  {
                                      FlashLogger.Error($"{key}----------------------------------------  lock   {isStop}  {shareid} {ShareId}");
                                      await webSocket1.SendStop(false);
                                      webSocket1.Stop();
                                  });
                                break;
                            }
                        }
                    }
                }
                else
                {
                    // Without a session id, only an older attempt that also has BackSessionId 0
                    // may be displaced.
                    if (ShareingDic.TryGetValue(key, out string shareid))
                    {
                        if (shareid == ShareId)
                        {
                            ShareingDic.TryRemove(key, out string _);
                            break;
                        }
                        else if (BackWebSocketDic.TryGetValue(shareid, out var webSocket1))
                        {
                            if (webSocket1.BackSessionId == 0)
                            {
                                _ = Task.Run(async () =>
                                {
                                    FlashLogger.Error($"{key}--------------------------------{BackSessionId}--------  lock");

                                    await webSocket1.SendStop(false);
                                    webSocket1.Stop();
                                });
                                break;
                            }
                        }
                    }
                }  
                
                // No takeover was possible, so the loop checks again after a second.
                await Task.Delay(1000);
            }
            try
            {
                // Takes the slot unconditionally, overwriting any other ShareId still stored
                // there.
                ShareingDic.AddOrUpdate(key, ShareId, (a, oldValue) =>
                {
                    return ShareId;
                });

                // Stop may have run while this method waited for the slot.
                if (isStop)
                {
                    return false;
                }
                isAutoShare = _isAutoShare;
                keepTimeSecond = _keepTimeSecond;
                shareType = _shareType;
                deviceRealIdStr = _deviceIdRealStr;

                // Decides which field pair describes this machine. The peer's pair comes from
                // _tarEmail and tarhoseName.
                isShare = _isShare;
                if (isShare)
                {
                    shareEmail = ValdeTec.UIHandle.UILogin.Instance.getMyEmail();
                    shareHostName = ValdeTec.Tools.Computer.Instance.HostName;

                    beshareEmail = _tarEmail;
                    beshareHostName = tarhoseName;



                    // Only the sharing side draws the IDs. GetInt32's upper bound is exclusive, so
                    // each numeric part is an eight-digit number from 10000000 to 99999998 after
                    // its fixed prefix.
                    selfId = "valdetec0" + System.Security.Cryptography.RandomNumberGenerator.GetInt32(10000000, 99999999).ToString();
                    tarId = "valdetec1" + System.Security.Cryptography.RandomNumberGenerator.GetInt32(10000000, 99999999).ToString();
                }
                else
                {
                    // The beshare side leaves selfId and tarId unset until
                    // NoticeConfirmResponseCallBack copies them from the sharer.
                    beshareEmail = ValdeTec.UIHandle.UILogin.Instance.getMyEmail();
                    beshareHostName = ValdeTec.Tools.Computer.Instance.HostName;

                    shareEmail = _tarEmail;
                    shareHostName = tarhoseName;
                }
                // Five ports are taken one after another. All are sent to the peer, and
                // StarHoletShare binds them later.
                selfiPV4Port = PortHelper.GetUnUsePort();
                selfIPV4 = Computer.Instance.LanIPV4;

                selfiPV6Port = PortHelper.GetUnUsePort();
                selfIPV6 = Computer.Instance.LanIPV6;

                selfiPV6PortTemp = PortHelper.GetUnUsePort();
                selfIPV6Temp = Computer.Instance.LanIPV6Temp;

                selfiPV6PortConnect = PortHelper.GetUnUsePort();
                selfiPV6PortConnectTemp = PortHelper.GetUnUsePort();

                // The relay connection is tried twice before the attempt is given up.
                if (!await SwitchWebSocket.Start())
                {
                    if (!await SwitchWebSocket.Start())
                    {
                        // The error text is picked by substring match on PublicVar.CurrentCulture,
                        // and its hyphens are removed before display. StartConnect then returns
                        // false.
                        if (PublicVar.CurrentCulture.Contains("zh"))
                        {
                            PublicVar.ShowMeg("ws 检-查-到--网络--异-常，-请-重-新-连-接-网-络".Replace("-", ""));
                        }
                        else if (PublicVar.CurrentCulture.Contains("ko"))
                        {
                            PublicVar.ShowMeg("ws 네-트-워-크- -예-외-가- 발-견되-었습-니다-. -네트-워크-를 -다시- 연-결하--십시-오.".Replace("-", ""));
                        }
                        else if (PublicVar.CurrentCulture.Contains("ru"))
                        {
                            PublicVar.ShowMeg("ws П-р-о-в-е-р-ь-т-е- -с-е-т-е-в-ы-е- -а-н-о-м-а-л-и-и-, пож-а-л-у-й-с-т-а-,- -п-о-в-т-о-р-н-о- -п-о-д-к-л-ю-ч-и--т-е- сеть\u00A0".Replace("-", ""));
                        }
                        else
                        {
                            PublicVar.ShowMeg("ws Net--w--or--k e-xc--ep-ti-on- d-et--ec--te-d,- p--le--as-e r--ec--on--n-e-c--t- to- t-he -ne--tw--ork".Replace("-", ""));
                        }
                        FlashLogger.Error("startSuccess fail");
                        return false;
                    }
                }

                // Keeps the relay connection alive for as long as this instance runs.
                if (!isStop)
                {
                    StartCheckWSOpen();
                }






                // Sharing side: announce the share, then wait for the confirm.
                if (isShare)
                {
                    // For auto shares, an active ShareService to the same peer is reused. It is
                    // given the new devices, and this negotiation ends at once with true.
                    if (isAutoShare)
                    {
                        var shareService = ShareService.GetShareServiceActive(beshareEmail, beshareHostName);
                        if (shareService != null)
                        {
                            await shareService.BeginShareDevices(isAutoShare, keepTimeSecond, shareType, deviceRealIdStr, ShareId);
                            FlashLogger.Error("ExistService " + ShareId);
                            Stop();
                            return true;
                        }
                    }
                    // The desktop path sends the share notice through BackUDP and waits for the
                    // peer's noticeConfirmRequest.
                    if (!isAndroid)
                    {
                        await BackUDP.NoticeShareed(new BackUDP.NoticeModel
                        {
                            beshareEmail = beshareEmail,
                            beshaprHostName = beshareHostName,
                            deviceRealIdCount = deviceRealIdStr.Split(",").Count(),
                            isAutoShare = isAutoShare,
                            keepTimeSecond = keepTimeSecond,
                            shareEmail = shareEmail,
                            shareHostName = shareHostName,
                            shareId = ShareId,
                            shareType = shareType,
                            backSessionId = BackSessionId,
                        });
                    }
                    else
                    {
                        // The Android path already holds the peer's addresses. It calls the
                        // confirm handler directly, as if a request had arrived, so hole punching
                        // starts now.
                        beshareEmail = androidNoticeModel!.beshareEmail;
                        beshareHostName = androidNoticeModel!.beshareHostName;

                        await NoticeConfirmRequestCallBack(new SwitchWebSocket.MyFromDataContent
                        {
                            myFromDataContentType = SwitchWebSocket.MyFromDataContentType.noticeConfirmResponse,
                            isLan = false,
                            beshareHostName = androidNoticeModel!.beshareHostName,
                            beshareIPV4 = androidNoticeModel!.beshareIPV4,
                            beshareIPV4Port = androidNoticeModel!.beshareIPV4Port,
                            beshareIPV6 = androidNoticeModel!.beshareIPV6,
                            beshareIPV6Port = androidNoticeModel!.beshareIPV6Port,
                            beshareiPV6PortConnect = androidNoticeModel!.beshareiPV6PortConnect,
                            tarPhone = UILogin.Instance.currenPhone,
                            tarIsHome = UIPay.GetIsHomeBack(true),
                            isCheckIsHome = true,
                            tarUserName = UILogin.Instance.currenUserName,
                        });
                    }
                    // Fires once after 40 * 2000 = 80,000 ms, whichever value isAutoShare has.
                    // With no confirm by then, it reports failure (only logs for auto shares) and
                    // stops. Otherwise it just disposes itself.
                    checkNoticeOut = new System.Threading.Timer((obj) =>
                    {
                        if (isStop)
                        {
                            return;
                        }
                        if (!isnoticeConfirm)
                        {
                            if (isAutoShare)
                            {
                                FlashLogger.Error("autoshare fail user " + beshareEmail + ", " + beshareHostName);
                            }
                            else
                            {

                                APIAdapter.BeginShareFild(ShareId, beshareEmail, beshareHostName);
                            }
                            Stop();
                        }
                        checkNoticeOut?.Dispose();
                        checkNoticeOut = null;
                    }, null, (isAutoShare ? 40 : 40) * 2000, -1);
                }
                else
                {
                    // Beshare side: either confirm at once (auto share) or prompt the user.
                    if (isAutoShare)
                    {

                        // An active ShareService to the sharer already exists. This attempt is
                        // stopped on a pool thread and returns true without waiting.
                        var shareService = ShareService.GetShareServiceActive(beshareEmail, beshareHostName);
                        if (shareService != null)
                        {
                            _ = Task.Run(() =>
                             {

                                 Stop();
                             });
                            FlashLogger.Error("ExistService " + ShareId);
                            return true;
                        }
                        // An auto share is confirmed immediately. SendNoticeConfimAndP2P sets its
                        // own 40 s confirm timeout.
                        await SendNoticeConfimAndP2P();
                        FlashLogger.Error("isAutoShare SendNoticeConfimAndP2P");
                    }
                    else
                    {
                        // Blocks the thread, in 100 ms steps, until the login UI has finished or
                        // the attempt is stopped.
                        while (!isStop && !UILogin.isCompleUI)
                        {
                            Thread.Sleep(100);
                        }
                        FlashLogger.Error("noticeTitle " + ShareId);
                        // Shows the share prompt. Accepting it is expected to lead to
                        // SendNoticeConfimAndP2P, and refusing it to SendNoticeRefuse.
                        APIAdapter.noticeTitle(ShareId, shareEmail, shareHostName, deviceRealIdStr);
                        // Brings the main window forward on the UI thread so the prompt is seen.
                        ControlExtensions.InvokeOnUiThreadIfRequired(PublicVar.ThisWin, () =>
                        {

                            (PublicVar.ThisWin as Window).Activate();
                            (PublicVar.ThisWin as Window).ShowInTaskbar = true;
                            (PublicVar.ThisWin as Window).Show();
                        });
                        // Fires once after 80,000 ms. If SendNoticeConfimAndP2P has been called by
                        // then, it returns at once, without disposing itself. Otherwise it stops
                        // the attempt and disposes itself.
                        checkNoticeTitleOut = new System.Threading.Timer((obj) =>
                        {
                            if (isStop)
                            {
                                return;
                            }
                            if (isSendNoticeConfimAndP2P)
                            {
                                return;
                            }
                            Stop();
                            FlashLogger.Error("user no checkNoticeTitleOut " + ShareId);
                            checkNoticeTitleOut?.Dispose();
                            checkNoticeTitleOut = null;
                        }, null, (isAutoShare ? 40 : 40) * 2000, -1);
                    }
                }


                // The attempt now runs in callbacks and background tasks. This loop keeps the
                // caller waiting, checking every 200 ms, until Stop.
                while (!isStop)
                {
                    await Task.Delay(200);
                }
                // Success is judged only by whether a ShareService for the peer exists now, looked
                // up with the peer's account and host.
                ShareService shareService1;
                if (isShare)
                {
                    shareService1 = ShareService.GetShareServiceActive(beshareEmail, beshareHostName);
                }
                else
                {
                    shareService1 = ShareService.GetShareServiceActive(shareEmail, shareHostName);
                }
                var status = shareService1 != null;
                FlashLogger.Info($"StartConnect {ShareId} {status}");
                return status;
            }
            catch (Exception ex)
            {
                // Any exception ends the attempt with false. Stop is not called here.
                FlashLogger.Error(ex.Message, ex);
                return false;
            }
            finally
            {
                // Frees the slot on every exit path, including the early returns above.
                ShareingDic.TryRemove(key, out var _);
            }
        }

        /// <summary>
        /// Starts a background loop that checks the relay client every second and restarts it when
        /// closed. The loop lives only as long as this instance is not stopped.
        /// </summary>
        public void StartCheckWSOpen()
        {
            // Another instance's loop is already running. The check and the set that follows are
            // two separate steps.
            if (isCheckWSIng)
            {
                return;
            }
            isCheckWSIng = true;
            Task.Run(async () =>
            {
                try
                {
                    // Thread.Sleep blocks a pool thread, one second per pass.
                    while (!isStop)
                    {
                        if (!SwitchWebSocket.CheckClientOpen() && !isStop)
                        {
                            FlashLogger.Error("CheckClientOpen false");
                            await SwitchWebSocket.Start();
                        }
                        Thread.Sleep(1000);
                    }
                }
                finally
                {
                    // Cleared when this instance stops, so the next StartConnect can start a new
                    // loop.
                    isCheckWSIng = false;
                }
            });
        }

        /// <summary>
        /// Beshare side: sends noticeConfirmRequest to the sharer with this machine's addresses and
        /// ports, then arms the 40 s confirm timeout. It always returns true once the send has been
        /// awaited.
        /// </summary>
        public async Task<bool> SendNoticeConfimAndP2P()
        {
            FlashLogger.Info($"SendNoticeConfim {shareEmail} {shareHostName} {isnoticeConfirm}");
            // Setting this makes the pending checkNoticeTitleOut timer return without stopping the
            // attempt.
            isSendNoticeConfimAndP2P = true;
            // The guid travels with the request, but this method does not wait on it through
            // GetShareServiceRespon.
            var guid = Guid.NewGuid().ToString();
            await SwitchWebSocket.SendData(JsonHelper.ToJson(new SwitchWebSocket.ToData
            {
                command = SwitchWebSocket.MyFromDataContentType.noticeConfirmRequest.ToString(),
                to = shareEmail,
                content = JsonHelper.ToJson(new SwitchWebSocket.MyFromDataContent
                {
                    myFromDataContentType = SwitchWebSocket.MyFromDataContentType.noticeConfirmRequest,
                    shareId = ShareId,
                    beshareHostName = beshareHostName,
                    guid = guid,
                    bShareUniCode = Computer.Instance.uniCode,
                    beshareIPV4 = selfIPV4,
                    beshareIPV4Port = selfiPV4Port,
                    beshareIPV6 = selfIPV6,
                    beshareIPV6Port = selfiPV6Port,
                    beshareIPV6Temp = selfIPV6Temp,
                    beshareIPV6PortTemp = selfiPV6PortTemp,
                    beshareiPV6PortConnect = selfiPV6PortConnect,
                    beshareiPV6PortConnectTemp = selfiPV6PortConnectTemp,

                    tarPhone = UILogin.Instance.currenPhone,
                    isCheckIsHome = true,
                    tarIsHome = UIPay.GetIsHomeBack(true),
                    tarUserName = UILogin.Instance.currenUserName,
                }),
                hostname = shareHostName
            }));
            // Fires once after 40 * 1000 = 40,000 ms. With no noticeConfirmResponse by then, it
            // reports failure (only logs for auto shares) and stops. It replaces any timer
            // reference already held in checkNoticeOut.
            checkNoticeOut = new System.Threading.Timer((obj) =>
            {
                if (isStop)
                {
                    return;
                }
                if (!isnoticeConfirm)
                {
                    if (isAutoShare)
                    {
                        FlashLogger.Error("SendNoticeConfimAndP2P user " + beshareEmail + ", " + beshareHostName);
                    }
                    else
                    {

                        APIAdapter.BeginShareFild(ShareId, beshareEmail, beshareHostName);
                    }
                    Stop();
                }
                checkNoticeOut?.Dispose();
                checkNoticeOut = null;
            }, null, 40 * 1000, -1);
            return true;

        }

        /// <summary>
        /// Beshare side: tells the sharer the share was declined. The sharer's NoticeRefuseCallBack
        /// then stops its attempt.
        /// </summary>
        public async Task<bool> SendNoticeRefuse()
        {
            await SwitchWebSocket.SendData(JsonHelper.ToJson(new SwitchWebSocket.ToData
            {
                command = SwitchWebSocket.MyFromDataContentType.noticeRefuse.ToString(),
                to = shareEmail,
                content = JsonHelper.ToJson(new SwitchWebSocket.MyFromDataContent
                {
                    myFromDataContentType = SwitchWebSocket.MyFromDataContentType.noticeRefuse,
                    beshareHostName = beshareHostName,
                    shareId = ShareId,

                }),
                hostname = shareHostName
            }));
            return true;
        }

        /// <summary>
        /// Sends sendStop to the beshare side. isShow tells the receiver whether to surface the
        /// stop through APIAdapter. Nothing is sent while beshareHostName is null or empty.
        /// </summary>
        public async Task<bool> SendStop(bool isShow)
        {
            if (!string.IsNullOrEmpty(beshareHostName))
            {
                await SwitchWebSocket.SendData(JsonHelper.ToJson(new SwitchWebSocket.ToData
                {
                    command = SwitchWebSocket.MyFromDataContentType.sendStop.ToString(),
                    to = beshareEmail,
                    content = JsonHelper.ToJson(new SwitchWebSocket.MyFromDataContent
                    {
                        myFromDataContentType = SwitchWebSocket.MyFromDataContentType.sendStop,
                        shareId = ShareId,
                        isShow = isShow,
                    }),
                    hostname = beshareHostName
                }));
            }
            return true;
        }
        /// <summary>
        /// See checkNoticeTitleOut: a set flag keeps that timer from stopping the attempt.
        /// </summary>
        bool isSendNoticeConfimAndP2P = false;
        /// <summary>
        /// Handles noticeConfirmRequest on the sharing side. Only the first call does work; it is
        /// double-checked outside and inside noticeConfirmLock. The sharer adopts the peer's host
        /// name and replies with its own addresses and the session IDs. After the home check and a
        /// reuse check, hole punching runs on a pool thread and the lock is released. On the
        /// beshare side the first call only sets isnoticeConfirm.
        /// </summary>
        public async Task NoticeConfirmRequestCallBack(SwitchWebSocket.MyFromDataContent mydata)
        {

            // Fast path: once confirmed, the lock is skipped and the peer is told at the bottom of
            // this method.
            if (!isnoticeConfirm)
            {
                await noticeConfirmLock.WaitAsync();
                try
                {
                    // Re-checked under the lock because another call may have confirmed while this
                    // one waited.
                    if (!isnoticeConfirm)
                    {
                        isnoticeConfirm = true;


                        if (isShare)
                        {
                            {
                                beshareHostName = mydata.beshareHostName;
                                // A local copy, so the sharing side never writes the islan field.
                                var islan = mydata.isLan;
                                // Only manual shares report the confirm to the UI through
                                // APIAdapter.
                                if (!isAutoShare)
                                {
                                    APIAdapter.ConfirmSuccess(ShareId, beshareEmail, beshareHostName);
                                }

                                // The response carries selfId and tarId. The beshare side passes
                                // them to Connect swapped, so each side's self ID is the other's
                                // target ID.
                                await SwitchWebSocket.SendData(JsonHelper.ToJson(new SwitchWebSocket.ToData
                                {
                                    command = SwitchWebSocket.MyFromDataContentType.noticeConfirmResponse.ToString(),
                                    to = beshareEmail,
                                    content = JsonHelper.ToJson(new SwitchWebSocket.MyFromDataContent
                                    {
                                        myFromDataContentType = SwitchWebSocket.MyFromDataContentType.noticeConfirmResponse,
                                        isLan = islan,
                                        beshareHostName = mydata.beshareHostName,
                                        shareEmail = shareEmail,
                                        shareHostName = shareHostName,
                                        shareId = ShareId,
                                        selfId = selfId,
                                        tarId = tarId,

                                        shareIPV4 = selfIPV4,
                                        shareIPV4Port = selfiPV4Port,

                                        shareIPV6 = selfIPV6,
                                        shareIPV6Port = selfiPV6Port,
                                        shareIPV6Temp = selfIPV6Temp,
                                        shareIPV6PortTemp = selfiPV6PortTemp,
                                        shareiPV6PortConnect = selfiPV6PortConnect,
                                        shareiPV6PortConnectTemp = selfiPV6PortConnectTemp,


                                        tarPhone = UILogin.Instance.currenPhone,
                                        tarIsHome = UIPay.GetIsHomeBack(true),
                                        isCheckIsHome = true,
                                        tarUserName = UILogin.Instance.currenUserName,

                                    }),
                                    hostname = mydata.beshareHostName
                                }));

                                // Runs only when both sides enable the check. It requires both
                                // sides to give the same UIPay.GetIsHomeBack answer. For example,
                                // true here and tarIsHome false is a mismatch: it is reported
                                // (only logged for auto shares) and the attempt stops. Both true,
                                // or both false, pass.
                                if (UIShare.isCheckIsHome && mydata.isCheckIsHome)
                                {
                                    var myishome = UIPay.GetIsHomeBack(true);
                                    if ((myishome && !mydata.tarIsHome) || (!myishome && mydata.tarIsHome))
                                    {
                                        if (isAutoShare)
                                        {
                                            FlashLogger.Error($"share fail holefaillimit {myishome} {mydata.tarIsHome}  {beshareEmail}, {beshareHostName}");
                                        }
                                        else
                                        {
                                            APIAdapter.holefaillimit(ShareId, myishome, mydata.tarIsHome);
                                        }
                                        Stop();
                                        return;
                                    }
                                }
                                // A ShareService to this peer already exists. It is given the new
                                // devices and the negotiation ends without punching a hole.
                                var shareService = ShareService.GetShareServiceActive(beshareEmail, beshareHostName);
                                if (shareService != null)
                                {
                                    await shareService.BeginShareDevices(isAutoShare, keepTimeSecond, shareType, deviceRealIdStr, mydata.bShareUniCode, ShareId);
                                    _ = Task.Run(() =>
                                    {

                                        Stop();
                                    }
                                    );
                                    return;
                                }

                                // Runs unawaited, so the lock is released while holes are punched.
                                _ = Task.Run(async () =>
                                {

                                    IUDPClient successudp;

                                    if (islan)
                                    {
                                        successudp = await StarHoletShare(true, "0.0.0.0", mydata.beshareIPV4, selfiPV4Port, mydata.beshareIPV4Port, selfId, tarId, isShare,
                                            selfIPV6, selfiPV6Port, mydata.beshareIPV6, mydata.beshareIPV6Port,
                                            "0.0.0.0", selfiPV4Port, mydata.beshareIPV4, mydata.beshareIPV4Port,
                                            selfIPV6Temp, selfiPV6PortTemp, mydata.beshareIPV6Temp, mydata.beshareIPV6PortTemp,
                                            selfiPV6PortConnect, selfiPV6PortConnectTemp, mydata.beshareiPV6PortConnect, mydata.beshareiPV6PortConnectTemp);
                                    }
                                    else
                                    {
                                        // Not LAN: the p2p server endpoint goes in as
                                        // serviceip/port, and the peer's IPv4 is tried through the
                                        // myipv4 parameters instead.
                                        successudp = await StarHoletShare(false, p2pServer, "", p2pServerPort, 0, selfId, tarId, isShare,
                                             selfIPV6, selfiPV6Port, mydata.beshareIPV6, mydata.beshareIPV6Port,
                                             "0.0.0.0", selfiPV4Port, mydata.beshareIPV4, mydata.beshareIPV4Port,
                                             selfIPV6Temp, selfiPV6PortTemp, mydata.beshareIPV6Temp, mydata.beshareIPV6PortTemp,
                                             selfiPV6PortConnect, selfiPV6PortConnectTemp, mydata.beshareiPV6PortConnect, mydata.beshareiPV6PortConnectTemp);
                                    }
                                    // The attempt may have been stopped during the punch. A client
                                    // found after that is stopped rather than handed on.
                                    if (successudp != null)
                                    {
                                        if (isStop)
                                        {
                                            successudp.Stop();
                                            return;
                                        }
                                        // The ShareService now holds the UDP client. The Stop call
                                        // below only ends this negotiation object and does not
                                        // stop that client.
                                        var shareService = new ShareService(0, successudp, ShareId, beshareEmail, beshareHostName, mydata.tarPhone, mydata.tarIsHome, isAndroid, mydata.tarUserName);
                                        await shareService.BeginShareDevices(isAutoShare, keepTimeSecond, shareType, deviceRealIdStr, mydata.bShareUniCode, "", successudp.sucessholetypt);
                                    }
                                    else
                                    {
                                        // A failed punch is reported only if the attempt was not
                                        // stopped. Manual shares report through APIAdapter, auto
                                        // shares only log.
                                        if (!isStop)
                                        {
                                            if (isAutoShare)
                                            {
                                                FlashLogger.Error($"holefail {ShareId}, {beshareEmail}, {beshareHostName} {isMyUPNPSuccess} {isMyStunIPV4Success} {isMyStunIPV6Success}");
                                            }
                                            else
                                            {

                                                APIAdapter.holefail(ShareId, beshareEmail, beshareHostName, isMyUPNPSuccess, isMyStunIPV4Success, isMyStunIPV6Success);
                                            }
                                        }

                                    }
                                    // Always runs after the punch. That ends the waiting loop in
                                    // StartConnect, which then reports whether the ShareService
                                    // exists.
                                    Stop();


                                });

                                return;

                            }
                        }
                    }
                    else
                    {
                        // Reached when a second call finds the flag set under the lock. The peer
                        // is told another device already confirmed.
                        PublicVar.ShowMeg($"noticeConfirm设备已被{beshareHostName}接收 {isnoticeConfirm}");
                        await SwitchWebSocket.SendData(JsonHelper.ToJson(new SwitchWebSocket.ToData
                        {
                            command = SwitchWebSocket.MyFromDataContentType.isNoticeConfirmed.ToString(),
                            to = beshareEmail,
                            content = JsonHelper.ToJson(new SwitchWebSocket.MyFromDataContent
                            {
                                myFromDataContentType = SwitchWebSocket.MyFromDataContentType.isNoticeConfirmed,
                                shareEmail = shareEmail,
                                shareHostName = shareHostName,
                                shareId = ShareId,
                            }),
                            hostname = mydata.beshareHostName
                        }));
                    }
                }
                finally
                {
                    noticeConfirmLock.Release();
                }
            }
            else
            {
                // Same notice as the locked branch, for calls that found the flag already set
                // before taking the lock.
                PublicVar.ShowMeg($"noticeConfirm设备已被{beshareHostName}接收 {isnoticeConfirm}");
                await SwitchWebSocket.SendData(JsonHelper.ToJson(new SwitchWebSocket.ToData
                {
                    command = SwitchWebSocket.MyFromDataContentType.isNoticeConfirmed.ToString(),
                    to = beshareEmail,
                    content = JsonHelper.ToJson(new SwitchWebSocket.MyFromDataContent
                    {
                        myFromDataContentType = SwitchWebSocket.MyFromDataContentType.isNoticeConfirmed,
                        shareEmail = shareEmail,
                        shareHostName = shareHostName,
                        shareId = ShareId,
                    }),
                    hostname = mydata.beshareHostName
                }));
            }
        }


        /// <summary>
        /// Handles noticeConfirmResponse on the beshare side. It adopts the sharer's account, host,
        /// LAN flag and session IDs, then checks the home state, reuses or punches as in
        /// NoticeConfirmRequestCallBack, and stops. On the sharing side the first call only sets
        /// isnoticeConfirm.
        /// </summary>
        public async Task NoticeConfirmResponseCallBack(SwitchWebSocket.MyFromDataContent mydata)
        {
            FlashLogger.Info($"NoticeConfirmResponseCallBack {shareEmail} {shareHostName} {isnoticeConfirm}");
            if (!isnoticeConfirm)
            {
                await noticeConfirmLock.WaitAsync();
                try
                {
                    if (!isnoticeConfirm)
                    {
                        isnoticeConfirm = true;
                        // Only the beshare side reads the peer's data here.
                        if (!isShare)
                        {
                            shareEmail = mydata.shareEmail;
                            shareHostName = mydata.shareHostName;
                            islan = mydata.isLan;

                            // Copied as sent. StarHoletShare below gets them in swapped order
                            // (tarId, selfId), so the IDs mirror the sharer's.
                            selfId = mydata.selfId;
                            tarId = mydata.tarId;

                            // Same same-home-state check as on the sharing side.
                            if (UIShare.isCheckIsHome && mydata.isCheckIsHome)
                            {
                                var myishome = UIPay.GetIsHomeBack(true);
                                if ((myishome && !mydata.tarIsHome) || (!myishome && mydata.tarIsHome))
                                {
                                    if (isAutoShare)
                                    {
                                        FlashLogger.Error($"share fail holefaillimit {myishome} {mydata.tarIsHome}  {shareEmail}, {shareHostName}");
                                    }
                                    else
                                    {
                                        APIAdapter.holefaillimit(ShareId, myishome, mydata.tarIsHome);
                                    }
                                    Stop();
                                    return;
                                }
                            }

                            // A ShareService to the sharer already exists, so nothing is punched
                            // and the attempt stops on a pool thread.
                            var shareService = ShareService.GetShareServiceActive(shareEmail, shareHostName);
                            if (shareService != null)
                            {
                                _ = Task.Run(() =>
                                {

                                    Stop();
                                }
                                            );
                            }
                            else
                            {
                                _ = Task.Run(async () =>
                                {
                                    FlashLogger.Info("StarHoletShare  " + shareEmail + " " + shareHostName);
                                    IUDPClient successudp;
                                    // The LAN path also needs a local IPv4 address and a nonzero
                                    // port. Otherwise the server path is used, as when islan is
                                    // false.
                                    if (islan && !string.IsNullOrEmpty(selfIPV4) && selfiPV4Port != 0)
                                    {
                                        // The peer's share* addresses take the place of the
                                        // beshare* ones used on the sharing side, with the IDs
                                        // swapped.
                                        successudp = await StarHoletShare(true, "0.0.0.0", mydata.shareIPV4, selfiPV4Port, mydata.shareIPV4Port, tarId, selfId, isShare,
                                            selfIPV6, selfiPV6Port, mydata.shareIPV6, mydata.shareIPV6Port,
                                            "0.0.0.0", selfiPV4Port, mydata.shareIPV4, mydata.shareIPV4Port,
                                            selfIPV6Temp, selfiPV6PortTemp, mydata.shareIPV6Temp, mydata.shareIPV6PortTemp,
                                            selfiPV6PortConnect, selfiPV6PortConnectTemp, mydata.shareiPV6PortConnect, mydata.shareiPV6PortConnectTemp);
                                    }
                                    else
                                    {
                                        successudp = await StarHoletShare(false, p2pServer, "", p2pServerPort, 0, tarId, selfId, isShare,
                                             selfIPV6, selfiPV6Port, mydata.shareIPV6, mydata.shareIPV6Port,
                                             "0.0.0.0", selfiPV4Port, mydata.shareIPV4, mydata.shareIPV4Port,
                                             selfIPV6Temp, selfiPV6PortTemp, mydata.shareIPV6Temp, mydata.shareIPV6PortTemp,
                                             selfiPV6PortConnect, selfiPV6PortConnectTemp, mydata.shareiPV6PortConnect, mydata.shareiPV6PortConnectTemp);
                                    }
                                    if (successudp != null)
                                    {
                                        if (isStop)
                                        {
                                            successudp.Stop();
                                            return;
                                        }
                                        // Only the sharing side calls BeginShareDevices. Here the
                                        // ShareService is only constructed around the client.
                                        var shareService = new ShareService(0, successudp, ShareId, shareEmail, shareHostName, mydata.tarPhone, mydata.tarIsHome, isAndroid, mydata.tarUserName);
                                    }
                                    else
                                    {
                                        if (!isStop)
                                        {
                                            if (isAutoShare)
                                            {
                                                FlashLogger.Error($"holefail {ShareId}, {shareEmail}, {shareHostName} {isMyUPNPSuccess} {isMyStunIPV4Success} {isMyStunIPV6Success}");
                                            }
                                            else
                                            {
                                                APIAdapter.holefail(ShareId, shareEmail, shareHostName, isMyUPNPSuccess, isMyStunIPV4Success, isMyStunIPV6Success);
                                            }
                                        }

                                    }
                                    // Ends the attempt whatever the punch outcome, which lets
                                    // StartConnect return.
                                    Stop();
                                }
                             );

                            };

                        }
                    }
                    else
                    {
                        // Another confirm already won the lock. The user is only notified; no
                        // message is sent back.
                        PublicVar.ShowMeg("SendNoticeConfimAndP2P设备已被" + beshareHostName + "接收");
                    }
                }
                finally
                {
                    noticeConfirmLock.Release();
                }
            }
            else
            {
                PublicVar.ShowMeg("SendNoticeConfimAndP2P设备已被" + beshareHostName + "接收");
            }
        }

        /// <summary>
        /// On the sharing side, a refusal is reported with the peer's host name and the attempt
        /// stops on a pool thread. On the beshare side nothing happens.
        /// </summary>
        public void NoticeRefuseCallBack(SwitchWebSocket.MyFromDataContent mydata)
        {
            if (isShare)
            {
                beshareHostName = mydata.beshareHostName;
                APIAdapter.noticeRefuse(ShareId, beshareEmail, beshareHostName);

                _ = Task.Run(() =>
                {

                    Stop();
                }
                            );
            }
        }

        /// <summary>
        /// Another device confirmed first. The user is told and this attempt stops.
        /// </summary>
        public void IsNoticeConfirmedCallBack(SwitchWebSocket.MyFromDataContent mydata)
        {
            PublicVar.ShowMeg("已被其他设备接收，请重新分享");
            _ = Task.Run(() =>
            {

                Stop();
            }
                        );
        }

        /// <summary>
        /// A stop from the sharing side. It is shown through APIAdapter only if isShow, then the
        /// attempt stops on a pool thread.
        /// </summary>
        public void SendStopCallBack(SwitchWebSocket.MyFromDataContent mydata)
        {

            if (mydata.isShow)
            {
                APIAdapter.sendStop(ShareId, shareEmail ?? "", shareHostName ?? "");
            }
            _ = Task.Run(() =>
            {

                Stop();
            }
                        );
        }

        /// <summary>
        /// Answers the peer's request for the first IPv4 STUN list. It waits on a pool thread until
        /// this side's own list is published by SwitchUploadStunInfo, then replies with
        /// switchStunRespon and the request's guid. It gives up when stopped or after timeoutWSMs.
        /// </summary>
        public void SwitchStunRequestCallBack(SwitchWebSocket.MyFromDataContent mydata)
        {
            _ = Task.Run(async () =>
            {
                int waitTimeMs = 0;
                while (!isStop)
                {
                    if (myuploadStunInfos != null)
                    {


                        await SwitchWebSocket.SendData(JsonHelper.ToJson(new SwitchWebSocket.ToData
                        {
                            command = SwitchWebSocket.MyFromDataContentType.switchStunRespon.ToString(),
                            to = isShare ? beshareEmail : shareEmail,
                            content = JsonHelper.ToJson(new SwitchWebSocket.MyFromDataContent
                            {
                                myFromDataContentType = SwitchWebSocket.MyFromDataContentType.switchStunRespon,
                                SwitchStunInfo = myuploadStunInfos,
                                guid = mydata.guid,
                                shareId = ShareId
                            }),
                            hostname = isShare ? beshareHostName : shareHostName
                        }));
                        break;
                    }
                    await Task.Delay(50);
                    waitTimeMs += 50;
                    // Polls every 50 ms. With timeoutWSMs 30,000, the loop leaves after the 601st
                    // pass, about 30 s. Both sides must reach their STUN swap within that window.
                    if (waitTimeMs > timeoutWSMs)
                    {
                        break;
                    }
                }
            });
        }

        /// <summary>
        /// Same wait-and-reply as SwitchStunRequestCallBack, for the 5780 list published by
        /// SwitchUploadStunInfo5780.
        /// </summary>
        public void SwitchStunRequestCallBack5780(SwitchWebSocket.MyFromDataContent mydata)
        {
            _ = Task.Run(async () =>
            {
                int waitTimeMs = 0;
                while (!isStop)
                {
                    if (myuploadStunInfos5780 != null)
                    {

                        await SwitchWebSocket.SendData(JsonHelper.ToJson(new SwitchWebSocket.ToData
                        {
                            command = SwitchWebSocket.MyFromDataContentType.switchStunRespon5780.ToString(),
                            to = isShare ? beshareEmail : shareEmail,
                            content = JsonHelper.ToJson(new SwitchWebSocket.MyFromDataContent
                            {
                                myFromDataContentType = SwitchWebSocket.MyFromDataContentType.switchStunRespon5780,
                                SwitchStunInfo = myuploadStunInfos5780,
                                guid = mydata.guid,
                                shareId = ShareId
                            }),
                            hostname = isShare ? beshareHostName : shareHostName
                        }));
                        break;
                    }
                    await Task.Delay(50);
                    waitTimeMs += 50;
                    if (waitTimeMs > timeoutWSMs)
                    {
                        break;
                    }
                }
            });
        }


        /// <summary>
        /// Same wait-and-reply for the IPv6 STUN list published by SwitchUploadStunInfoIPV6.
        /// </summary>
        public void SwitchStunRequestCallBackIPV6(SwitchWebSocket.MyFromDataContent mydata)
        {
            _ = Task.Run(async () =>
            {
                int waitTimeMs = 0;
                while (!isStop)
                {
                    if (myuploadStunInfosIPV6 != null)
                    {

                        await SwitchWebSocket.SendData(JsonHelper.ToJson(new SwitchWebSocket.ToData
                        {
                            command = SwitchWebSocket.MyFromDataContentType.switchStunResponIPV6.ToString(),
                            to = isShare ? beshareEmail : shareEmail,
                            content = JsonHelper.ToJson(new SwitchWebSocket.MyFromDataContent
                            {
                                myFromDataContentType = SwitchWebSocket.MyFromDataContentType.switchStunResponIPV6,
                                SwitchStunInfo = myuploadStunInfosIPV6,
                                guid = mydata.guid,
                                shareId = ShareId
                            }),
                            hostname = isShare ? beshareHostName : shareHostName
                        }));
                        break;
                    }
                    await Task.Delay(50);
                    waitTimeMs += 50;
                    if (waitTimeMs > timeoutWSMs)
                    {
                        break;
                    }
                }
            });
        }

        /// <summary>
        /// Stores the peer's list as JSON under the request guid. GetShareServiceRespon in
        /// SwitchUploadStunInfo picks it up and parses it back.
        /// </summary>
        public void SwitchStunResponCallBack(SwitchWebSocket.MyFromDataContent mydata)
        {
            GuidSwitchServiceDicCallBack(mydata.guid, JsonHelper.ToJson(mydata.SwitchStunInfo));
        }

        /// <summary>
        /// Same as SwitchStunResponCallBack. The guid alone ties the reply to
        /// SwitchUploadStunInfo5780.
        /// </summary>
        public void SwitchStunResponCallBack5780(SwitchWebSocket.MyFromDataContent mydata)
        {
            GuidSwitchServiceDicCallBack(mydata.guid, JsonHelper.ToJson(mydata.SwitchStunInfo));
        }

        /// <summary>
        /// Answers the peer's UPnP request once SwitchUpnpInfo has published myUpnpInfo, within
        /// timeoutWSMs.
        /// </summary>
        public void SwitchUpnpInfoRequestCallBack(SwitchWebSocket.MyFromDataContent mydata)
        {
            _ = Task.Run(async () =>
            {
                int waitTimeMs = 0;
                while (!isStop)
                {
                    if (myUpnpInfo != null)
                    {


                        await SwitchWebSocket.SendData(JsonHelper.ToJson(new SwitchWebSocket.ToData
                        {
                            command = SwitchWebSocket.MyFromDataContentType.switchUpnpInfoRespon.ToString(),
                            to = isShare ? beshareEmail : shareEmail,
                            content = JsonHelper.ToJson(new SwitchWebSocket.MyFromDataContent
                            {
                                myFromDataContentType = SwitchWebSocket.MyFromDataContentType.switchUpnpInfoRespon,
                                SwitchUpnpInfo = myUpnpInfo,
                                guid = mydata.guid,
                                shareId = ShareId
                            }),
                            hostname = isShare ? beshareHostName : shareHostName
                        }));
                        break;
                    }
                    await Task.Delay(50);
                    waitTimeMs += 50;
                    if (waitTimeMs > timeoutWSMs)
                    {
                        break;
                    }
                }
            });
        }


        /// <summary>
        /// Answers with myPeerJsId once SwitchWebrtcInfo has set it. Same 50 ms polling and 30 s
        /// limit.
        /// </summary>
        public void SwitchWebrtcInfoRequestCallBack(SwitchWebSocket.MyFromDataContent mydata)
        {
            _ = Task.Run(async () =>
            {
                int waitTimeMs = 0;
                while (!isStop)
                {
                    if (myPeerJsId != null)
                    {


                        await SwitchWebSocket.SendData(JsonHelper.ToJson(new SwitchWebSocket.ToData
                        {
                            command = SwitchWebSocket.MyFromDataContentType.SwitchWebrtcInfoRespon.ToString(),
                            to = isShare ? beshareEmail : shareEmail,
                            content = JsonHelper.ToJson(new SwitchWebSocket.MyFromDataContent
                            {
                                myFromDataContentType = SwitchWebSocket.MyFromDataContentType.SwitchWebrtcInfoRespon,
                                SwitchPeerJsInfo = myPeerJsId,
                                guid = mydata.guid,
                                shareId = ShareId
                            }),
                            hostname = isShare ? beshareHostName : shareHostName
                        }));
                        break;
                    }
                    await Task.Delay(50);
                    waitTimeMs += 50;
                    if (waitTimeMs > timeoutWSMs)
                    {
                        break;
                    }
                }
            });
        }

        /// <summary>
        /// Answers with myPeerJsIdTo once SwitchWebrtcInfoTo has set it.
        /// </summary>
        public void SwitchWebrtcInfoRequestCallBackTo(SwitchWebSocket.MyFromDataContent mydata)
        {
            _ = Task.Run(async () =>
            {
                int waitTimeMs = 0;
                while (!isStop)
                {
                    if (myPeerJsIdTo != null)
                    {


                        await SwitchWebSocket.SendData(JsonHelper.ToJson(new SwitchWebSocket.ToData
                        {
                            command = SwitchWebSocket.MyFromDataContentType.SwitchWebrtcInfoResponTo.ToString(),
                            to = isShare ? beshareEmail : shareEmail,
                            content = JsonHelper.ToJson(new SwitchWebSocket.MyFromDataContent
                            {
                                myFromDataContentType = SwitchWebSocket.MyFromDataContentType.SwitchWebrtcInfoResponTo,
                                SwitchPeerJsInfo = myPeerJsIdTo,
                                guid = mydata.guid,
                                shareId = ShareId
                            }),
                            hostname = isShare ? beshareHostName : shareHostName
                        }));
                        break;
                    }
                    await Task.Delay(50);
                    waitTimeMs += 50;
                    if (waitTimeMs > timeoutWSMs)
                    {
                        break;
                    }
                }
            });
        }





        /// <summary>
        /// Answers with myPeerJsId2 once SwitchWebrtcInfo2 has set it.
        /// </summary>
        public void SwitchWebrtcInfoRequestCallBack2(SwitchWebSocket.MyFromDataContent mydata)
        {
            _ = Task.Run(async () =>
            {
                int waitTimeMs = 0;
                while (!isStop)
                {
                    if (myPeerJsId2 != null)
                    {


                        await SwitchWebSocket.SendData(JsonHelper.ToJson(new SwitchWebSocket.ToData
                        {
                            command = SwitchWebSocket.MyFromDataContentType.SwitchWebrtcInfoRespon2.ToString(),
                            to = isShare ? beshareEmail : shareEmail,
                            content = JsonHelper.ToJson(new SwitchWebSocket.MyFromDataContent
                            {
                                myFromDataContentType = SwitchWebSocket.MyFromDataContentType.SwitchWebrtcInfoRespon2,
                                SwitchPeerJsInfo = myPeerJsId2,
                                guid = mydata.guid,
                                shareId = ShareId
                            }),
                            hostname = isShare ? beshareHostName : shareHostName
                        }));
                        break;
                    }
                    await Task.Delay(50);
                    waitTimeMs += 50;
                    if (waitTimeMs > timeoutWSMs)
                    {
                        break;
                    }
                }
            });
        }

        /// <summary>
        /// Answers with myPeerJsIdTo2 once SwitchWebrtcInfoTo2 has set it.
        /// </summary>
        public void SwitchWebrtcInfoRequestCallBackTo2(SwitchWebSocket.MyFromDataContent mydata)
        {
            _ = Task.Run(async () =>
            {
                int waitTimeMs = 0;
                while (!isStop)
                {
                    if (myPeerJsIdTo2 != null)
                    {


                        await SwitchWebSocket.SendData(JsonHelper.ToJson(new SwitchWebSocket.ToData
                        {
                            command = SwitchWebSocket.MyFromDataContentType.SwitchWebrtcInfoResponTo2.ToString(),
                            to = isShare ? beshareEmail : shareEmail,
                            content = JsonHelper.ToJson(new SwitchWebSocket.MyFromDataContent
                            {
                                myFromDataContentType = SwitchWebSocket.MyFromDataContentType.SwitchWebrtcInfoResponTo2,
                                SwitchPeerJsInfo = myPeerJsIdTo2,
                                guid = mydata.guid,
                                shareId = ShareId
                            }),
                            hostname = isShare ? beshareHostName : shareHostName
                        }));
                        break;
                    }
                    await Task.Delay(50);
                    waitTimeMs += 50;
                    if (waitTimeMs > timeoutWSMs)
                    {
                        break;
                    }
                }
            });
        }












        /// <summary>
        /// The UPnP model is stored as JSON. SwitchUpnpInfo parses it back into a UPNPModel.
        /// </summary>
        public void SwitchUpnpInfoResponCallBack(SwitchWebSocket.MyFromDataContent mydata)
        {
            GuidSwitchServiceDicCallBack(mydata.guid, JsonHelper.ToJson(mydata.SwitchUpnpInfo));
        }

        /// <summary>
        /// Peer ids are stored as the raw string. The SwitchWebrtcInfo methods return it unchanged.
        /// </summary>
        public void SwitchWebrtcInfoResponCallBack(SwitchWebSocket.MyFromDataContent mydata)
        {
            GuidSwitchServiceDicCallBack(mydata.guid, mydata.SwitchPeerJsInfo);
        }

        /// <summary>
        /// Same as SwitchWebrtcInfoResponCallBack, for the To id.
        /// </summary>
        public void SwitchWebrtcInfoResponCallBackTo(SwitchWebSocket.MyFromDataContent mydata)
        {
            GuidSwitchServiceDicCallBack(mydata.guid, mydata.SwitchPeerJsInfo);
        }

        /// <summary>
        /// Same as above, for the second id.
        /// </summary>
        public void SwitchWebrtcInfoResponCallBack2(SwitchWebSocket.MyFromDataContent mydata)
        {
            GuidSwitchServiceDicCallBack(mydata.guid, mydata.SwitchPeerJsInfo);
        }

        /// <summary>
        /// Same as above, for the second To id.
        /// </summary>
        public void SwitchWebrtcInfoResponCallBackTo2(SwitchWebSocket.MyFromDataContent mydata)
        {
            GuidSwitchServiceDicCallBack(mydata.guid, mydata.SwitchPeerJsInfo);
        }



        /// <summary>
        /// Answers a SwitchSucceesPort barrier. The reply is sent only when this side's matching
        /// upload entry has isStop set, which StarHoletShare does right before sending its own
        /// barrier for that pair. So each side's barrier call waits until the other has reached the
        /// same step, or until about 30 s pass.
        /// </summary>
        public void SwitchSucceesPortRequestCallBack(SwitchWebSocket.MyFromDataContent mydata)
        {
            _ = Task.Run(async () =>
            {
                int waitTimeMs = 0;
                while (!isStop)
                {
                    // Either IPv4 list may still be null while its STUN query runs. An empty match
                    // keeps polling.
                    if (upload != null || upload5780 != null)
                    {
                        // The peer sends the public port from its STUN list entry, and it is
                        // matched against RemotePort in this side's upload lists, which hold this
                        // side's own public ports.
                        var info = upload?.FirstOrDefault(x => x.RemotePort == mydata.SwitchSucceespublicPort && x.isStop)
                            ?? upload5780?.FirstOrDefault(x => x.RemotePort == mydata.SwitchSucceespublicPort && x.isStop);
                        if (info != null)
                        {
                            if (info.isStop)
                            {
                                await SwitchWebSocket.SendData(JsonHelper.ToJson(new SwitchWebSocket.ToData
                                {
                                    command = SwitchWebSocket.MyFromDataContentType.switchSucceesPortRespon.ToString(),
                                    to = isShare ? beshareEmail : shareEmail,
                                    content = JsonHelper.ToJson(new SwitchWebSocket.MyFromDataContent
                                    {
                                        myFromDataContentType = SwitchWebSocket.MyFromDataContentType.switchSucceesPortRespon,
                                        SwitchSucceespublicPort = info.RemotePort,
                                        guid = mydata.guid,
                                        shareId = ShareId
                                    }),
                                    hostname = isShare ? beshareHostName : shareHostName
                                }));
                                break;
                            }
                        }
                    }
                    await Task.Delay(50);
                    waitTimeMs += 50;
                    if (waitTimeMs > timeoutWSMs)
                    {
                        break;
                    }
                }
            });
        }

        /// <summary>
        /// IPv6 version of the barrier. It takes the first entry with the port and keeps polling
        /// until that entry's isStop is set.
        /// </summary>
        public void SwitchSucceesPortRequestCallBackIPV6(SwitchWebSocket.MyFromDataContent mydata)
        {
            _ = Task.Run(async () =>
            {
                int waitTimeMs = 0;
                while (!isStop)
                {
                    if (uploadIPV6 != null)
                    {
                        var info = uploadIPV6.FirstOrDefault(x => x.RemotePort == mydata.SwitchSucceespublicPort);
                        if (info != null)
                        {
                            if (info.isStop)
                            {
                                await SwitchWebSocket.SendData(JsonHelper.ToJson(new SwitchWebSocket.ToData
                                {
                                    command = SwitchWebSocket.MyFromDataContentType.switchSucceesPortResponIPV6.ToString(),
                                    to = isShare ? beshareEmail : shareEmail,
                                    content = JsonHelper.ToJson(new SwitchWebSocket.MyFromDataContent
                                    {
                                        myFromDataContentType = SwitchWebSocket.MyFromDataContentType.switchSucceesPortResponIPV6,
                                        SwitchSucceespublicPort = info.RemotePort,
                                        guid = mydata.guid,
                                        shareId = ShareId
                                    }),
                                    hostname = isShare ? beshareHostName : shareHostName
                                }));
                                break;
                            }
                        }
                    }
                    await Task.Delay(50);
                    waitTimeMs += 50;
                    if (waitTimeMs > timeoutWSMs)
                    {
                        break;
                    }
                }
            });
        }

        /// <summary>
        /// Stores the echoed port. SwitchSucceesPort only waits for its arrival.
        /// </summary>
        public void SwitchSucceesPortResponCallBack(SwitchWebSocket.MyFromDataContent mydata)
        {
            GuidSwitchServiceDicCallBack(mydata.guid, mydata.SwitchSucceespublicPort.ToString());
        }




        /// <summary>
        /// Records the hole type the sharing side chose. StarHoletShare on the beshare side polls
        /// this field.
        /// </summary>
        public void NoticeSuccessHoleTypeCallBack(SwitchWebSocket.MyFromDataContent mydata)
        {
            beShareSuccessType = mydata.HoleType;
        }


        /// <summary>
        /// Starts every applicable hole-punching method at once on pool threads. Each success goes
        /// into successudpDic under its HoleType. The method returns when one succeeds, or when all
        /// finish or UIShare.holeTime seconds pass. The sharing side picks a client, preferring the
        /// IPv6 family, and tells the peer; the beshare side waits for that choice and keeps the
        /// same type. Other clients are stopped. It returns null on failure or stop.
        /// </summary>
        public async Task<IUDPClient> StarHoletShare(bool isLan, string serviceip, string tsServerIP, int port, int tsport, string stdSelfID, string stdTargetfID, bool isShare,
          string ipv6add, int ipv6port, string taripv6, int taripv6port,
           string myipv4, int myipv4port, string taripv4, int taripv4port,
           string ipv6addTemp, int ipv6portTemp, string taripv6Temp, int taripv6portTemp,
           int selfPortConnect, int selfPortConnectTemp, int tarPortConnect, int tarPortConnectTemp)
        {
            // Captured by every task below and set in finally. Any task still running then stops
            // its client and exits at its next check.
            var isComple = false;
            IUDPClient successUdp = null;
            var sucessholetypt = HoleType.no;
            // Turn clients are kept out of successudpDic. They are used only as a last resort
            // after the wait, and finally stops any not chosen.
            IUDPClient turnudp = null;
            IUDPClient turnudpTo = null;

            try
            {
                // One slot per HoleType. TryAdd keeps the first client for a key, and later
                // successes for the same key are stopped by their own checks.
                ConcurrentDictionary<HoleType, IUDPClient> successudpDic = new ConcurrentDictionary<HoleType, IUDPClient>();
                var taskhole = new List<Task>();
                // On a LAN only direct attempts are made: IPv6 when both sides have an address,
                // plus IPv4.
                if (isLan)
                {
                    if (!string.IsNullOrWhiteSpace(ipv6add) && !string.IsNullOrWhiteSpace(taripv6))
                    {
                        taskhole.Add(Task.Run(() =>
                        {
                            // A loopback address on either side cannot reach the peer, so the IPv6
                            // attempt is skipped.
                            if (ipv6add.Equals("::1") || taripv6.Equals("::1"))
                            {
                                return;
                            }
                            var udp = UDPFactory.GetUDPClient();
                            // In LAN mode the second Connect argument is !isShare, so the two
                            // sides, whose isShare values differ, pass opposite values.
                            if (udp.Connect(false, !isShare, true, ipv6add, taripv6, ipv6port, taripv6port,
                                  stdSelfID, stdTargetfID, "", "", true))
                            {
                                // Uses non-short-circuit |, so both flags are always read. A
                                // client that connects after the outcome is decided is stopped.
                                if (isStop | isComple)
                                {
                                    udp.Stop(); return;
                                }
                                if (udp.State == Status.success)
                                {
                                    FlashLogger.Info("ipv6 success");
                                    successudpDic.TryAdd(HoleType.ipv6, udp);
                                }
                                else
                                {
                                    udp.Stop();
                                }
                            }
                            else
                            {
                                udp.Stop();
                            }
                        }));
                        // The IPv4 attempt starts 200 ms after the IPv6 one.
                        // serviceip/tsServerIP/port/tsport here hold the local bind and the peer's
                        // LAN endpoint.
                        taskhole.Add(Task.Run(() =>
                        {
                            Thread.Sleep(200);
                            var udp = UDPFactory.GetUDPClient();
                            if (udp.Connect(false, !isShare, true, serviceip, tsServerIP, port, tsport,
                                    stdSelfID, stdTargetfID, "", "", false))
                            {
                                if (isStop | isComple)
                                {
                                    udp.Stop(); return;
                                }
                                if (udp.State == Status.success)
                                {
                                    FlashLogger.Info("ipv4 success");
                                    successudpDic.TryAdd(HoleType.ipv4, udp);
                                }
                                else
                                {
                                    udp.Stop();
                                }
                            }
                            else
                            {
                                // The first try failed, so it retries on the same endpoints with
                                // the second Connect argument flipped to isShare.
                                udp.Stop();
                                if (isStop | isComple)
                                {
                                    return;
                                }
                                var udp2 = UDPFactory.GetUDPClient();
                                if (udp2.Connect(false, isShare, true, serviceip, tsServerIP, port, tsport, stdSelfID, stdTargetfID, "", "", false))
                                {
                                    if (isStop | isComple)
                                    {
                                        udp2.Stop(); return;
                                    }
                                    if (udp2.State == Status.success)
                                    {
                                        FlashLogger.Info("ipv4 success");
                                        successudpDic.TryAdd(HoleType.ipv4, udp2);
                                    }
                                    else
                                    {
                                        udp2.Stop();
                                    }
                                }
                            }
                        }));
                    }
                    else
                    {
                        // No usable IPv6 pair: only the IPv4 attempt with its flipped retry.
                        taskhole.Add(Task.Run(() =>
                        {
                            var udp = UDPFactory.GetUDPClient();
                            if (udp.Connect(false, !isShare, true, serviceip, tsServerIP, port, tsport, stdSelfID, stdTargetfID, "", "", false))
                            {
                                if (isStop | isComple)
                                {
                                    udp.Stop(); return;
                                }
                                if (udp.State == Status.success)
                                {
                                    FlashLogger.Info("ipv4 success");
                                    successudpDic.TryAdd(HoleType.ipv4, udp);
                                }
                                else
                                {

                                    udp.Stop();
                                }
                            }
                            else
                            {
                                udp.Stop();
                                if (isStop | isComple)
                                {
                                    return;
                                }
                                var udp2 = UDPFactory.GetUDPClient();
                                if (udp2.Connect(false, isShare, true, serviceip, tsServerIP, port, tsport, stdSelfID, stdTargetfID, "", "", false))
                                {
                                    if (isStop | isComple)
                                    {
                                        udp2.Stop(); return;
                                    }
                                    if (udp2.State == Status.success)
                                    {
                                        FlashLogger.Info("ipv4 success");
                                        successudpDic.TryAdd(HoleType.ipv4, udp2);
                                    }
                                    else
                                    {
                                        udp2.Stop();
                                    }
                                }
                            }
                        }));

                    }

                }
                else
                {
                    // Not LAN: the first task tries the peer's reported IPv4 endpoint from this
                    // side's IPv4 port, again with a flipped retry.
                    taskhole.Add(Task.Run(() =>
                    {
                        var udp = UDPFactory.GetUDPClient();
                        if (udp.Connect(false, !isShare, true, myipv4, taripv4, myipv4port, taripv4port, stdSelfID, stdTargetfID, "", "", false))
                        {
                            if (isStop | isComple)
                            {
                                udp.Stop(); return;
                            }
                            if (udp.State == Status.success)
                            {
                                FlashLogger.Info("ipv4 nolan success");
                                successudpDic.TryAdd(HoleType.ipv4, udp);
                            }
                            else
                            {
                                udp.Stop();
                            }
                        }
                        else
                        {
                            udp.Stop();
                            if (isStop | isComple)
                            {
                                return;
                            }
                            var udp2 = UDPFactory.GetUDPClient();
                            if (udp2.Connect(false, isShare, true, myipv4, taripv4, myipv4port, taripv4port, stdSelfID, stdTargetfID, "", "", false))
                            {
                                if (isStop | isComple)
                                {
                                    udp2.Stop(); return;
                                }
                                if (udp2.State == Status.success)
                                {
                                    FlashLogger.Info("ipv4 success");
                                    successudpDic.TryAdd(HoleType.ipv4, udp2);
                                }
                                else
                                {
                                    udp2.Stop();
                                }
                            }
                        }
                    }));

                    // Two IPv6 attempts with opposite second Connect arguments, one on the main
                    // ports and one on the separate connect ports. This way both pairings run at
                    // the same time without sharing a port.
                    if (!string.IsNullOrWhiteSpace(ipv6add) && !string.IsNullOrWhiteSpace(taripv6))
                    {
                        taskhole.Add(Task.Run(() =>
                        {
                            if (ipv6add.Equals("::1") || taripv6.Equals("::1"))
                            {
                                return;
                            }
                            var udp = UDPFactory.GetUDPClient();
                            if (udp.Connect(false, isShare, true, ipv6add, taripv6, ipv6port, taripv6port, stdSelfID, stdTargetfID, "", "", true))
                            {
                                if (isStop | isComple)
                                {
                                    udp.Stop(); return;
                                }
                                if (udp.State == Status.success)
                                {
                                    FlashLogger.Info("ipv6 nolan success");
                                    successudpDic.TryAdd(HoleType.ipv6, udp);
                                }
                                else
                                {
                                    udp.Stop();
                                }
                            }
                            else
                            {
                                udp.Stop();
                            }
                        }));
                        taskhole.Add(Task.Run(() =>
                        {
                            if (ipv6add.Equals("::1") || taripv6.Equals("::1"))
                            {
                                return;
                            }
                            var udp = UDPFactory.GetUDPClient();
                            if (udp.Connect(false, !isShare, true, ipv6add, taripv6, selfPortConnect, tarPortConnect, stdSelfID, stdTargetfID, "", "", true))
                            {
                                if (isStop | isComple)
                                {
                                    udp.Stop(); return;
                                }
                                if (udp.State == Status.success)
                                {
                                    FlashLogger.Info("ipv6 nolan success");
                                    successudpDic.TryAdd(HoleType.ipv6To, udp);
                                }
                                else
                                {
                                    udp.Stop();
                                }
                            }
                            else
                            {
                                udp.Stop();
                            }
                        }));
                    }
                    // Same pair of attempts for the temporary IPv6 addresses, on their own ports.
                    if (!string.IsNullOrWhiteSpace(ipv6addTemp) && !string.IsNullOrWhiteSpace(taripv6Temp))
                    {
                        taskhole.Add(Task.Run(() =>
                        {
                            if (ipv6addTemp.Equals("::1") || taripv6Temp.Equals("::1"))
                            {
                                return;
                            }
                            var udp = UDPFactory.GetUDPClient();
                            if (udp.Connect(false, isShare, true, ipv6addTemp, taripv6Temp, ipv6portTemp, taripv6portTemp, stdSelfID, stdTargetfID, "", "", true))
                            {
                                if (isStop | isComple)
                                {
                                    udp.Stop(); return;
                                }
                                if (udp.State == Status.success)
                                {
                                    FlashLogger.Info("ipv6 nolan success");
                                    successudpDic.TryAdd(HoleType.ipv6Temp, udp);
                                }
                                else
                                {
                                    udp.Stop();
                                }
                            }
                            else
                            {
                                udp.Stop();
                            }
                        }));
                        taskhole.Add(Task.Run(() =>
                        {
                            if (ipv6addTemp.Equals("::1") || taripv6Temp.Equals("::1"))
                            {
                                return;
                            }
                            var udp = UDPFactory.GetUDPClient();
                            if (udp.Connect(false, !isShare, true, ipv6addTemp, taripv6Temp, selfPortConnectTemp, tarPortConnectTemp, stdSelfID, stdTargetfID, "", "", true))
                            {
                                if (isStop | isComple)
                                {
                                    udp.Stop(); return;
                                }
                                if (udp.State == Status.success)
                                {
                                    FlashLogger.Info("ipv6 nolan success");
                                    successudpDic.TryAdd(HoleType.ipv6TempTo, udp);
                                }
                                else
                                {
                                    udp.Stop();
                                }
                            }
                            else
                            {
                                udp.Stop();
                            }
                        }));
                    }
                    // IPv6 STUN: query this side's public mappings, swap lists with the peer, then
                    // punch each pairing of a local mapping with the peer's entry.
                    if (!string.IsNullOrWhiteSpace(ipv6add) && !string.IsNullOrWhiteSpace(taripv6))
                    {
                        taskhole.Add(Task.Run(async () =>
                        {
                            ConcurrentQueue<StunClient.StunInfo> queue = new ConcurrentQueue<StunClient.StunInfo>();
                            // The true argument selects the IPv6 query. The result's count sets
                            // isMyStunIPV6Success.
                            var stunList = await new StunClient().GetStunInfoList(true);
                            if (stunList.Count > 0)
                            {
                                isMyStunIPV6Success = true;
                            }
                            // Sort numbers the entries 1, 2, 3, ... in query order. The peer uses
                            // them to pick the HoleType for each pair.
                            uploadIPV6 = new List<StunClient.UploadStunInfo>();
                            var sort = 1;
                            foreach (var item in stunList)
                            {
                                if (isStop | isComple)
                                {
                                    break;
                                }
                                queue.Enqueue(item);
                                uploadIPV6.Add(new StunClient.UploadStunInfo
                                {
                                    RemoteIp = item.PublicEndPoint.Address.ToString(),
                                    RemotePort = item.PublicEndPoint.Port,
                                    Sort = sort
                                });
                                sort++;
                            }
                            FlashLogger.Info($"SwitchUploadStunInfoIPV6 {uploadIPV6.Count}");
                            // Waits up to about 30 s for the peer's list. A null or empty answer
                            // ends this method.
                            var tarStunInfo = await SwitchUploadStunInfoIPV6(uploadIPV6);
                            FlashLogger.Info($"SwitchUploadStunInfoIPV62 {tarStunInfo?.Count}");
                            if (tarStunInfo != null && tarStunInfo.Count > 0)
                            {

                                List<Task> taskUdpOut = new List<Task>();

                                // Pairs the peer's entries with this side's mappings in order:
                                // first with first, second with second. Extra peer entries are
                                // dropped once the queue is empty.
                                foreach (var item2 in tarStunInfo)
                                {
                                    if (isStop | isComple)
                                    {
                                        break;
                                    }
                                    if (queue.TryDequeue(out var info))
                                    {
                                        taskUdpOut.Add(Task.Run(async () =>
                                        {
                                            var sucshareType = HoleType.stun;
                                            int _sort = item2.Sort;
                                            // For example, Sort 2 gives stun2IPV6. Any Sort above
                                            // 3 falls through and keeps HoleType.stun.
                                            switch (_sort)
                                            {
                                                case 1:
                                                    sucshareType = HoleType.stunIPV6;
                                                    break;
                                                case 2:
                                                    sucshareType = HoleType.stun2IPV6;
                                                    break;
                                                case 3:
                                                    sucshareType = HoleType.stun3IPV6;
                                                    break;
                                            }
                                            if (!isStop && !isComple && !successudpDic.ContainsKey(sucshareType))
                                            {
                                                // The attempt binds the same local port the STUN
                                                // query used, so it waits, checking every 100 ms,
                                                // until that port is free.
                                                var isInUse = PortHelper.CheckPortInUse(info.LocalEndPoint.Port);
                                                while (isInUse)
                                                {
                                                    if (isStop | isComple)
                                                    {
                                                        break;
                                                    }
                                                    await Task.Delay(100);
                                                    isInUse = PortHelper.CheckPortInUse(info.LocalEndPoint.Port);
                                                }
                                                // Primer attempt with a 6-unit Regp2pTimeOut and the
                                                // second argument fixed to true. Its result is only
                                                // logged; the client is stopped further down.
                                                var udpp2p1 = UDPFactory.GetUDPClient();
                                                udpp2p1.Regp2pTimeOut = 6;
                                                if (udpp2p1.Connect(false, true, false, info.LocalEndPoint.Address.ToString(), item2.RemoteIp, info.LocalEndPoint.Port, item2.RemotePort, stdSelfID, stdTargetfID, "", "", true))
                                                {
                                                    FlashLogger.Info($" stunipv6 Connect  text success {item2.RemoteIp} {item2.RemotePort} {info.LocalEndPoint.Port}");
                                                }
                                                if (isStop | isComple)
                                                {

                                                    return;
                                                }
                                                if (successudpDic.ContainsKey(sucshareType))
                                                {

                                                    return;
                                                }
                                                // The barrier entry is this side's own list item for
                                                // the mapping's public port.
                                                var myItem = uploadIPV6.FirstOrDefault(x => x.RemotePort == info.PublicEndPoint.Port);
                                                if (myItem != null)
                                                {
                                                    myItem.isStop = true;
                                                }
                                                // First barrier: waits until the peer has flagged
                                                // the matching entry, or about 30 s pass, so both
                                                // sides leave the primer together.
                                                await SwitchSucceesPortIPV6(item2.RemotePort);
                                                if (isStop | isComple)
                                                {

                                                    return;
                                                }
                                                if (successudpDic.ContainsKey(sucshareType))
                                                {

                                                    return;
                                                }
                                                // Cleared after each barrier so the peer's next
                                                // request for this pair waits again.
                                                if (myItem != null)
                                                {
                                                    myItem.isStop = false;
                                                }
                                                // Frees the local port for the real attempts.
                                                udpp2p1.Stop();
                                                if (isStop | isComple)
                                                {

                                                    return;
                                                }
                                                if (successudpDic.ContainsKey(sucshareType))
                                                {

                                                    return;
                                                }
                                                // Second barrier, so both sides start the real
                                                // attempt together.
                                                if (myItem != null)
                                                {
                                                    myItem.isStop = true;
                                                }
                                                await SwitchSucceesPortIPV6(item2.RemotePort);
                                                if (isStop | isComple)
                                                {

                                                    return;
                                                }
                                                if (successudpDic.ContainsKey(sucshareType))
                                                {

                                                    return;
                                                }
                                                if (myItem != null)
                                                {
                                                    myItem.isStop = false;
                                                }
                                                // Waits again until the primer's port is released
                                                // before binding it.
                                                isInUse = PortHelper.CheckPortInUse(info.LocalEndPoint.Port);
                                                while (isInUse)
                                                {
                                                    if (isStop | isComple)
                                                    {

                                                        break;
                                                    }
                                                    await Task.Delay(100);
                                                    isInUse = PortHelper.CheckPortInUse(info.LocalEndPoint.Port);
                                                }

                                                await Task.Delay(200);

                                                // Real attempt with !isShare, so the two sides pass
                                                // opposite values.
                                                var udpp2p2 = UDPFactory.GetUDPClient();
                                                if (udpp2p2.Connect(false, !isShare, false, info.LocalEndPoint.Address.ToString(), item2.RemoteIp, info.LocalEndPoint.Port, item2.RemotePort, stdSelfID, stdTargetfID, "", "", true))
                                                {
                                                    if (isStop | isComple)
                                                    {

                                                        udpp2p2.Stop();
                                                        return;
                                                    }
                                                    if (successudpDic.ContainsKey(sucshareType))
                                                    {
                                                        udpp2p2.Stop();
                                                        return;
                                                    }
                                                    FlashLogger.Info("stunipv6 success1");
                                                    FlashLogger.Info($"udp hole success {item2.RemoteIp} {item2.RemotePort}");
                                                    successudpDic.TryAdd(sucshareType, udpp2p2);

                                                }
                                                else
                                                {
                                                    // Failed: after another barrier and a port wait, the
                                                    // pair is retried with the second argument flipped
                                                    // to isShare.
                                                    udpp2p2.Stop();
                                                    await Task.Delay(200);
                                                    if (isStop | isComple)
                                                    {

                                                        return;
                                                    }
                                                    if (successudpDic.ContainsKey(sucshareType))
                                                    {
                                                        return;
                                                    }
                                                    if (myItem != null)
                                                    {
                                                        myItem.isStop = true;
                                                    }
                                                    await SwitchSucceesPortIPV6(item2.RemotePort);
                                                    if (isStop | isComple)
                                                    {

                                                        return;
                                                    }
                                                    if (successudpDic.ContainsKey(sucshareType))
                                                    {
                                                        return;
                                                    }
                                                    if (myItem != null)
                                                    {
                                                        myItem.isStop = false;
                                                    }
                                                    isInUse = PortHelper.CheckPortInUse(info.LocalEndPoint.Port);
                                                    while (isInUse)
                                                    {
                                                        if (isStop | isComple)
                                                        {

                                                            break;
                                                        }
                                                        await Task.Delay(100);
                                                        isInUse = PortHelper.CheckPortInUse(info.LocalEndPoint.Port);
                                                    }
                                                    await Task.Delay(200);
                                                    // Last attempt for this pair. A failure here only
                                                    // stops the client.
                                                    var udpp2p3 = UDPFactory.GetUDPClient();
                                                    if (udpp2p3.Connect(false, isShare, false, info.LocalEndPoint.Address.ToString(), item2.RemoteIp, info.LocalEndPoint.Port, item2.RemotePort, stdSelfID, stdTargetfID, "", "", true))
                                                    {

                                                        if (isStop | isComple)
                                                        {

                                                            udpp2p3.Stop();
                                                            return;
                                                        }
                                                        if (successudpDic.ContainsKey(sucshareType))
                                                        {
                                                            udpp2p3.Stop();
                                                            return;
                                                        }
                                                        FlashLogger.Info("stunipv6 success2");
                                                        FlashLogger.Info($"udp hole success {item2.RemoteIp} {item2.RemotePort}");
                                                        successudpDic.TryAdd(sucshareType, udpp2p3);
                                                    }
                                                    else
                                                    {
                                                        udpp2p3.Stop();
                                                    }
                                                }
                                            }

                                        }));
                                    }
                                }
                                // Blocks this task's thread until every pair finishes or 60 s
                                // pass.
                                Task.WaitAll(taskUdpOut.ToArray(), TimeSpan.FromSeconds(60));
                            }
                            else
                            {
                                FlashLogger.Info("stunipv6 get tarstuninfo fail ");
                            }
                        }));
                    }

                    // Server-assisted attempt: the first Connect argument is true, and the relay
                    // endpoint is serviceip/port.
                    taskhole.Add(Task.Run(() =>
                    {
                        var udp = UDPFactory.GetUDPClient();
                        if (udp.Connect(true, !isShare, false, serviceip, tsServerIP, port, tsport, stdSelfID, stdTargetfID, "", "", false))
                        {
                            if (isStop | isComple)
                            {
                                udp.Stop(); return;
                            }
                            if (udp.State == Status.success)
                            {
                                FlashLogger.Info("p2p success");
                                successudpDic.TryAdd(HoleType.p2p, udp);
                            }
                            else
                            {
                                udp.Stop();
                            }
                        }
                        else
                        {
                            udp.Stop();
                        }
                    }));
                    // Second server-assisted attempt with the flipped argument. Both sides append
                    // the same "1" to the swapped IDs, so the pair still matches and stays
                    // distinct from the first.
                    taskhole.Add(Task.Run(() =>
                    {
                        var udp = UDPFactory.GetUDPClient();
                        if (udp.Connect(true, isShare, false, serviceip, tsServerIP, port, tsport, stdSelfID + "1", stdTargetfID + "1", "", "", false))
                        {
                            if (isStop | isComple)
                            {
                                udp.Stop(); return;
                            }
                            if (udp.State == Status.success)
                            {
                                FlashLogger.Info("p2pto success");
                                successudpDic.TryAdd(HoleType.p2pTo, udp);
                            }
                            else
                            {
                                udp.Stop();
                            }
                        }
                        else
                        {
                            udp.Stop();
                        }
                    }));

                    taskhole.Add(Task.Run(async () =>
                    {
                        ConcurrentQueue<StunClient.StunInfo> queue = new ConcurrentQueue<StunClient.StunInfo>();
                        var stunList = await new StunClient().GetStunInfoList();
                        if (stunList.Count > 0)
                        {
                            isMyStunIPV4Success = true;
                        }
                        // Published in upload so SwitchSucceesPortRequestCallBack can find this
                        // side's entries by public port.
                        upload = new List<StunClient.UploadStunInfo>();
                        var sort = 1;
                        foreach (var item in stunList)
                        {
                            if (isStop | isComple)
                            {
                                break;
                            }
                            queue.Enqueue(item);
                            upload.Add(new StunClient.UploadStunInfo
                            {
                                RemoteIp = item.PublicEndPoint.Address.ToString(),
                                RemotePort = item.PublicEndPoint.Port,
                                Sort = sort
                            });
                            sort++;
                        }
                        FlashLogger.Info($"SwitchStunInfoStarrt {upload.Count}");
                        var tarStunInfo = await SwitchUploadStunInfo(upload);
                        FlashLogger.Info($"SwitchStunInfoEnd {tarStunInfo?.Count}");
                        if (tarStunInfo != null && tarStunInfo.Count > 0)
                        {

                            List<Task> taskUdpOut = new List<Task>();

                            foreach (var item2 in tarStunInfo)
                            {
                                if (isStop | isComple)
                                {
                                    break;
                                }
                                if (queue.TryDequeue(out var info))
                                {
                                    taskUdpOut.Add(Task.Run(async () =>
                                    {
                                        var sucshareType = HoleType.stun;
                                        int _sort = item2.Sort;
                                        // Sort 1 to 3 map to stun, stun2 and stun3. A higher Sort
                                        // stays stun, so it shares a key with Sort 1.
                                        switch (_sort)
                                        {
                                            case 1:
                                                sucshareType = HoleType.stun;
                                                break;
                                            case 2:
                                                sucshareType = HoleType.stun2;
                                                break;
                                            case 3:
                                                sucshareType = HoleType.stun3;
                                                break;
                                        }
                                        if (!isStop && !isComple && !successudpDic.ContainsKey(sucshareType))
                                        {
                                            var isInUse = PortHelper.CheckPortInUse(info.LocalEndPoint.Port);
                                            while (isInUse)
                                            {
                                                if (isStop | isComple)
                                                {
                                                    break;
                                                }
                                                await Task.Delay(100);
                                                isInUse = PortHelper.CheckPortInUse(info.LocalEndPoint.Port);
                                            }
                                            var udpp2p1 = UDPFactory.GetUDPClient();
                                            udpp2p1.Regp2pTimeOut = 6;
                                            // Primer attempt whose outcome is only logged, then
                                            // two barriers. The steps that follow match the IPv6
                                            // set.
                                            if (udpp2p1.Connect(false, true, false, "0.0.0.0", item2.RemoteIp, info.LocalEndPoint.Port, item2.RemotePort, stdSelfID, stdTargetfID, "", "", false))
                                            {
                                                FlashLogger.Info($" stun Connect  text success {item2.RemoteIp} {item2.RemotePort} {info.LocalEndPoint.Port}");
                                            }
                                            if (isStop | isComple)
                                            {
                                                return;
                                            }
                                            if (successudpDic.ContainsKey(sucshareType))
                                            {
                                                return;
                                            }
                                            // Looks up this side's entry by the mapping's public
                                            // port. That is the port the peer sends back in its
                                            // own barrier request.
                                            var myItem = upload.FirstOrDefault(x => x.RemotePort == info.PublicEndPoint.Port);
                                            if (myItem != null)
                                            {
                                                myItem.isStop = true;
                                            }
                                            // IPv4 barriers use SwitchSucceesPort for both STUN
                                            // sets. The peer answers from either upload or
                                            // upload5780.
                                            await SwitchSucceesPort(item2.RemotePort);
                                            if (isStop | isComple)
                                            {
                                                return;
                                            }
                                            if (successudpDic.ContainsKey(sucshareType))
                                            {
                                                return;
                                            }
                                            if (myItem != null)
                                            {
                                                myItem.isStop = false;
                                            }
                                            udpp2p1.Stop();
                                            if (isStop | isComple)
                                            {
                                                return;
                                            }
                                            if (successudpDic.ContainsKey(sucshareType))
                                            {
                                                return;
                                            }
                                            if (myItem != null)
                                            {
                                                myItem.isStop = true;
                                            }
                                            await SwitchSucceesPort(item2.RemotePort);
                                            if (isStop | isComple)
                                            {
                                                return;
                                            }
                                            if (successudpDic.ContainsKey(sucshareType))
                                            {
                                                return;
                                            }
                                            if (myItem != null)
                                            {
                                                myItem.isStop = false;
                                            }
                                            isInUse = PortHelper.CheckPortInUse(info.LocalEndPoint.Port);
                                            while (isInUse)
                                            {
                                                if (isStop | isComple)
                                                {
                                                    break;
                                                }
                                                await Task.Delay(100);
                                                isInUse = PortHelper.CheckPortInUse(info.LocalEndPoint.Port);
                                            }

                                            await Task.Delay(200);

                                            var udpp2p2 = UDPFactory.GetUDPClient();
                                            // Real attempt with !isShare. If it fails, the code
                                            // below retries with isShare after another barrier.
                                            if (udpp2p2.Connect(false, !isShare, false, "0.0.0.0", item2.RemoteIp, info.LocalEndPoint.Port, item2.RemotePort, stdSelfID, stdTargetfID, "", "", false))
                                            {
                                                if (isStop | isComple)
                                                {
                                                    udpp2p2.Stop();
                                                    return;
                                                }
                                                if (successudpDic.ContainsKey(sucshareType))
                                                {
                                                    udpp2p2.Stop();
                                                    return;
                                                }
                                                FlashLogger.Info("stun success1");
                                                FlashLogger.Debug($"udp hole success {item2.RemoteIp} {item2.RemotePort}");
                                                successudpDic.TryAdd(sucshareType, udpp2p2);

                                            }
                                            else
                                            {
                                                udpp2p2.Stop();
                                                await Task.Delay(200);
                                                if (isStop | isComple)
                                                {
                                                    return;
                                                }
                                                if (successudpDic.ContainsKey(sucshareType))
                                                {
                                                    return;
                                                }
                                                if (myItem != null)
                                                {
                                                    myItem.isStop = true;
                                                }
                                                await SwitchSucceesPort(item2.RemotePort);
                                                if (isStop | isComple)
                                                {
                                                    return;
                                                }
                                                if (successudpDic.ContainsKey(sucshareType))
                                                {
                                                    return;
                                                }
                                                if (myItem != null)
                                                {
                                                    myItem.isStop = false;
                                                }
                                                isInUse = PortHelper.CheckPortInUse(info.LocalEndPoint.Port);
                                                while (isInUse)
                                                {
                                                    if (isStop | isComple)
                                                    {
                                                        break;
                                                    }
                                                    await Task.Delay(100);
                                                    isInUse = PortHelper.CheckPortInUse(info.LocalEndPoint.Port);
                                                }
                                                await Task.Delay(200);
                                                var udpp2p3 = UDPFactory.GetUDPClient();
                                                // Final retry for this pair with the flipped second
                                                // argument.
                                                if (udpp2p3.Connect(false, isShare, false, "0.0.0.0", item2.RemoteIp, info.LocalEndPoint.Port, item2.RemotePort, stdSelfID, stdTargetfID, "", "", false))
                                                {

                                                    if (isStop | isComple)
                                                    {
                                                        udpp2p3.Stop();
                                                        return;
                                                    }
                                                    if (successudpDic.ContainsKey(sucshareType))
                                                    {
                                                        udpp2p3.Stop();
                                                        return;
                                                    }
                                                    FlashLogger.Info("stun success2");
                                                    FlashLogger.Info($"udp hole success {item2.RemoteIp} {item2.RemotePort}");
                                                    successudpDic.TryAdd(sucshareType, udpp2p3);
                                                }
                                                else
                                                {
                                                    udpp2p3.Stop();
                                                }
                                            }
                                        }

                                    }));
                                }
                            }
                            // Waits up to 60 s for all pairs in this set.
                            Task.WaitAll(taskUdpOut.ToArray(), TimeSpan.FromSeconds(60));
                        }
                        else
                        {
                            FlashLogger.Info("stun get tarstuninfo fail ");
                        }
                    }));

                    // Second IPv4 STUN set from GetStunInfoList5780, with its own swap and the
                    // keys stun4..stun6.
                    taskhole.Add(Task.Run(async () =>
                    {
                        ConcurrentQueue<StunClient.StunInfo> queue = new ConcurrentQueue<StunClient.StunInfo>();
                        // Any result also sets isMyStunIPV4Success.
                        var stunList = await new StunClient().GetStunInfoList5780();
                        if (stunList.Count > 0)
                        {
                            isMyStunIPV4Success = true;
                        }
                        // This set keeps its own upload5780 list. Barrier requests from the peer
                        // are answered against both this list and the first task's list.
                        upload5780 = new List<StunClient.UploadStunInfo>();
                        var sort = 1;
                        foreach (var item in stunList)
                        {
                            if (isStop | isComple)
                            {
                                break;
                            }
                            queue.Enqueue(item);
                            upload5780.Add(new StunClient.UploadStunInfo
                            {
                                RemoteIp = item.PublicEndPoint.Address.ToString(),
                                RemotePort = item.PublicEndPoint.Port,
                                Sort = sort
                            });
                            sort++;
                        }
                        FlashLogger.Info($"SwitchStunInfoStarrt5780 {upload5780.Count}");
                        // Swapped through switchStunRequest5780, so the peer answers from its 5780
                        // list rather than the first set.
                        var tarStunInfo = await SwitchUploadStunInfo5780(upload5780);
                        FlashLogger.Info($"SwitchStunInfoEnd5780 {tarStunInfo?.Count}");
                        if (tarStunInfo != null && tarStunInfo.Count > 0)
                        {

                            List<Task> taskUdpOut = new List<Task>();

                            foreach (var item2 in tarStunInfo)
                            {
                                if (isStop | isComple)
                                {
                                    break;
                                }
                                if (queue.TryDequeue(out var info))
                                {
                                    taskUdpOut.Add(Task.Run(async () =>
                                    {
                                        var sucshareType = HoleType.stun;
                                        int _sort = item2.Sort;
                                        // Sort 1 to 3 map to stun4, stun5 and stun6. Any higher
                                        // Sort falls back to stun.
                                        switch (_sort)
                                        {
                                            case 1:
                                                sucshareType = HoleType.stun4;
                                                break;
                                            case 2:
                                                sucshareType = HoleType.stun5;
                                                break;
                                            case 3:
                                                sucshareType = HoleType.stun6;
                                                break;
                                        }
                                        if (!isStop && !isComple && !successudpDic.ContainsKey(sucshareType))
                                        {
                                            var isInUse = PortHelper.CheckPortInUse(info.LocalEndPoint.Port);
                                            while (isInUse)
                                            {
                                                if (isStop | isComple)
                                                {
                                                    break;
                                                }
                                                await Task.Delay(100);
                                                isInUse = PortHelper.CheckPortInUse(info.LocalEndPoint.Port);
                                            }
                                            var udpp2p1 = UDPFactory.GetUDPClient();
                                            udpp2p1.Regp2pTimeOut = 6;
                                            if (udpp2p1.Connect(false, true, false, "0.0.0.0", item2.RemoteIp, info.LocalEndPoint.Port, item2.RemotePort, stdSelfID, stdTargetfID, "", "", false))
                                            {
                                                FlashLogger.Info($" stun Connect  text success {item2.RemoteIp} {item2.RemotePort} {info.LocalEndPoint.Port}");
                                            }
                                            if (isStop | isComple)
                                            {
                                                return;
                                            }
                                            if (successudpDic.ContainsKey(sucshareType))
                                            {
                                                return;
                                            }
                                            // Searches upload5780, not upload, because this pair's
                                            // mapping came from the 5780 query.
                                            var myItem = upload5780.FirstOrDefault(x => x.RemotePort == info.PublicEndPoint.Port);
                                            if (myItem != null)
                                            {
                                                myItem.isStop = true;
                                            }
                                            // Same barrier message as the first set. The handler
                                            // matches the port against both lists.
                                            await SwitchSucceesPort(item2.RemotePort);
                                            if (isStop | isComple)
                                            {
                                                return;
                                            }
                                            if (successudpDic.ContainsKey(sucshareType))
                                            {
                                                return;
                                            }
                                            if (myItem != null)
                                            {
                                                myItem.isStop = false;
                                            }
                                            udpp2p1.Stop();
                                            if (isStop | isComple)
                                            {
                                                return;
                                            }
                                            if (successudpDic.ContainsKey(sucshareType))
                                            {
                                                return;
                                            }
                                            if (myItem != null)
                                            {
                                                myItem.isStop = true;
                                            }
                                            await SwitchSucceesPort(item2.RemotePort);
                                            if (isStop | isComple)
                                            {
                                                return;
                                            }
                                            if (successudpDic.ContainsKey(sucshareType))
                                            {
                                                return;
                                            }
                                            if (myItem != null)
                                            {
                                                myItem.isStop = false;
                                            }
                                            isInUse = PortHelper.CheckPortInUse(info.LocalEndPoint.Port);
                                            while (isInUse)
                                            {
                                                if (isStop | isComple)
                                                {
                                                    break;
                                                }
                                                await Task.Delay(100);
                                                isInUse = PortHelper.CheckPortInUse(info.LocalEndPoint.Port);
                                            }

                                            await Task.Delay(200);

                                            var udpp2p2 = UDPFactory.GetUDPClient();
                                            if (udpp2p2.Connect(false, !isShare, false, "0.0.0.0", item2.RemoteIp, info.LocalEndPoint.Port, item2.RemotePort, stdSelfID, stdTargetfID, "", "", false))
                                            {
                                                if (isStop | isComple)
                                                {
                                                    udpp2p2.Stop();
                                                    return;
                                                }
                                                if (successudpDic.ContainsKey(sucshareType))
                                                {
                                                    udpp2p2.Stop();
                                                    return;
                                                }
                                                FlashLogger.Info("stun success1");
                                                FlashLogger.Debug($"udp hole success {item2.RemoteIp} {item2.RemotePort}");
                                                successudpDic.TryAdd(sucshareType, udpp2p2);

                                            }
                                            else
                                            {
                                                udpp2p2.Stop();
                                                await Task.Delay(200);
                                                if (isStop | isComple)
                                                {
                                                    return;
                                                }
                                                if (successudpDic.ContainsKey(sucshareType))
                                                {
                                                    return;
                                                }
                                                if (myItem != null)
                                                {
                                                    myItem.isStop = true;
                                                }
                                                await SwitchSucceesPort(item2.RemotePort);
                                                if (isStop | isComple)
                                                {
                                                    return;
                                                }
                                                if (successudpDic.ContainsKey(sucshareType))
                                                {
                                                    return;
                                                }
                                                if (myItem != null)
                                                {
                                                    myItem.isStop = false;
                                                }
                                                isInUse = PortHelper.CheckPortInUse(info.LocalEndPoint.Port);
                                                while (isInUse)
                                                {
                                                    if (isStop | isComple)
                                                    {
                                                        break;
                                                    }
                                                    await Task.Delay(100);
                                                    isInUse = PortHelper.CheckPortInUse(info.LocalEndPoint.Port);
                                                }
                                                await Task.Delay(200);
                                                var udpp2p3 = UDPFactory.GetUDPClient();
                                                if (udpp2p3.Connect(false, isShare, false, "0.0.0.0", item2.RemoteIp, info.LocalEndPoint.Port, item2.RemotePort, stdSelfID, stdTargetfID, "", "", false))
                                                {

                                                    if (isStop | isComple)
                                                    {
                                                        udpp2p3.Stop();
                                                        return;
                                                    }
                                                    if (successudpDic.ContainsKey(sucshareType))
                                                    {
                                                        udpp2p3.Stop();
                                                        return;
                                                    }
                                                    FlashLogger.Info("stun success2");
                                                    FlashLogger.Info($"udp hole success {item2.RemoteIp} {item2.RemotePort}");
                                                    successudpDic.TryAdd(sucshareType, udpp2p3);
                                                }
                                                else
                                                {
                                                    udpp2p3.Stop();
                                                }
                                            }
                                        }

                                    }));
                                }
                            }
                            // Waits up to 60 s for this set's pairs.
                            Task.WaitAll(taskUdpOut.ToArray(), TimeSpan.FromSeconds(60));
                        }
                        else
                        {
                            FlashLogger.Info("stun get tarstuninfo fail 5780 ");
                        }
                    }));

                    //获取upnp
                    taskhole.Add(Task.Run(async () =>
                    {
                        // otherUpnpInfo holds this side's mapping, which is sent to the peer. my
                        // holds the peer's mapping returned by SwitchUpnpInfo.
                        UPnPClient.UPNPModel otherUpnpInfo = null;
                        // Waits, checking every 500 ms, until UPnP discovery has completed, unless
                        // the attempt ends first.
                        while (UPnPClient.isComple == false)
                        {
                            if (isStop | isComple)
                            {
                                return;
                            }
                            await Task.Delay(500);

                        }
                        if (isStop | isComple)
                        {
                            return;
                        }
                        // A null result means no mapping is available. A placeholder with
                        // IsSuccess false and two free local ports is sent instead, so the peer
                        // still gets an answer.
                        otherUpnpInfo = await UPnPClient.Dequeue();
                        if (otherUpnpInfo == null)
                        {
                            otherUpnpInfo = new UPnPClient.UPNPModel();
                            otherUpnpInfo.publicIp = UPnPClient.publicIp ?? await Computer.GetPublishIp();
                            otherUpnpInfo.IsSuccess = false;
                            otherUpnpInfo.privatePort = PortHelper.GetUnUsePort();
                            otherUpnpInfo.publicPort = PortHelper.GetUnUsePort();
                        }
                        else
                        {
                            isMyUPNPSuccess = true;
                        }
                        // Nothing is swapped when no public IP is known or privatePort is 0.
                        if (!string.IsNullOrEmpty(otherUpnpInfo.publicIp) && otherUpnpInfo.privatePort != 0)
                        {
                            // Blocks up to about 30 s for the peer's UPnP data.
                            var my = await SwitchUpnpInfo(otherUpnpInfo);
                            if (isStop | isComple)
                            {
                                return;
                            }
                            if (my != null)
                            {
                                // Runs when this side has a mapping. It waits on its own
                                // privatePort with no target endpoint and a final true argument.
                                // For example, if only this side is mapped, the peer takes the
                                // second branch below and connects to this side.
                                if (
                                    (!my.IsSuccess && otherUpnpInfo.IsSuccess) ||
                                    (otherUpnpInfo.IsSuccess && my.IsSuccess)
                                    )
                                {
                                    var udp = UDPFactory.GetUDPClient();
                                    if (udp.Connect(false, false, false, "0.0.0.0", "",
                                        otherUpnpInfo.privatePort, 0, stdSelfID, stdTargetfID, "", "", false, true))
                                    {
                                        if (isStop | isComple)
                                        {
                                            udp.Stop();
                                            return;
                                        }
                                        if (udp.State == Status.success)
                                        {
                                            FlashLogger.Info("upnp success");
                                            successudpDic.TryAdd(HoleType.upnp, udp);
                                            return;
                                        }
                                    }
                                    udp.Stop();
                                }
                                if (isStop | isComple)
                                {
                                    return;
                                }
                                // Only the peer is mapped: connect from a fresh free port to the
                                // peer's public IP and port.
                                if (
                                    (!otherUpnpInfo.IsSuccess && my.IsSuccess)
                                    )
                                {
                                    var udp = UDPFactory.GetUDPClient();
                                    if (udp.Connect(false, true, false, "0.0.0.0", my.publicIp,
                                        PortHelper.GetUnUsePort(), my.publicPort, stdSelfID, stdTargetfID, "", "", false, false))
                                    {
                                        if (isStop | isComple)
                                        {
                                            udp.Stop();
                                            return;
                                        }
                                        if (udp.State == Status.success)
                                        {
                                            FlashLogger.Info("upnp success");
                                            successudpDic.TryAdd(HoleType.upnp, udp);
                                            return;
                                        }
                                    }
                                    udp.Stop();
                                }
                                if (isStop | isComple)
                                {
                                    return;
                                }
                                // Both mapped and listening failed: connect from this side's
                                // privatePort to the peer's public endpoint, first with !isShare,
                                // then isShare.
                                if (
                                    (otherUpnpInfo.IsSuccess && my.IsSuccess)
                                    )
                                {
                                    var udp = UDPFactory.GetUDPClient();
                                    if (udp.Connect(false, !isShare, false,
                                        "0.0.0.0", my.publicIp, otherUpnpInfo.privatePort, my.publicPort, stdSelfID, stdTargetfID, "", "", false, true))
                                    {
                                        if (isStop | isComple)
                                        {
                                            udp.Stop();
                                            return;
                                        }
                                        if (udp.State == Status.success)
                                        {
                                            FlashLogger.Info("upnp success");
                                            successudpDic.TryAdd(HoleType.upnp, udp);
                                            return;
                                        }
                                    }
                                    udp.Stop();

                                    if (isStop | isComple)
                                    {
                                        return;
                                    }
                                    var udp2 = UDPFactory.GetUDPClient();
                                    if (udp2.Connect(false, isShare, false, "0.0.0.0", 
                                        my.publicIp, otherUpnpInfo.privatePort, my.publicPort, stdSelfID, stdTargetfID, "", "", false, true))
                                    {
                                        if (isStop | isComple)
                                        {
                                            udp2.Stop();
                                            return;
                                        }
                                        if (udp2.State == Status.success)
                                        {
                                            FlashLogger.Info("upnp success");
                                            successudpDic.TryAdd(HoleType.upnp, udp2);
                                            return;
                                        }
                                    }
                                    udp2.Stop();
                                }


                            }
                        }
                    }));
                }

                // Last-resort relay attempt when UILogin.isTrun is set. It waits 5 s and gives up
                // if anything has already succeeded.
                taskhole.Add(Task.Run(async () =>
                {
                    if (UILogin.isTrun)//stun没打洞成功才用turn
                    {
                        await Task.Delay(5000);
                        if (isStop | isComple)
                        {
                            return;
                        }
                        if (successudpDic.Count > 0)
                        {
                            return;
                        }
                        turnudp = UDPFactory.GetUDPClient();
                        // Marks the client as a turn client before Connect. The IDs get suffix
                        // "2", and turnServer/turnServerPort give the relay.
                        turnudp.isTurn = true;
                        if (turnudp.Connect(true, !isShare, false, serviceip, turnServer, port, turnServerPort,
                            stdSelfID + "2", stdTargetfID + "2", "", "", false))
                        {
                            if (isStop | isComple)
                            {
                                turnudp.Stop();
                                return;
                            }
                            // Something else succeeded meanwhile. turnudp is left as is, and
                            // finally stops it because turn was not chosen.
                            if (successudpDic.Count > 0)
                            {
                                return;
                            }
                            if (turnudp.State == Status.success)
                            {

                                FlashLogger.Info("turn success");
                            }
                            else
                            {
                                turnudp.Stop();
                            }
                        }
                        else
                        {
                            turnudp.Stop();
                        }
                    }
                }));
                // Second relay attempt with the flipped argument and suffix "3". Its success is
                // kept in turnudpTo.
                taskhole.Add(Task.Run(async () =>
                {
                    if (UILogin.isTrun)//stun没打洞成功才用turn
                    {
                        await Task.Delay(5000);
                        if (isStop | isComple)
                        {
                            return;
                        }
                        if (successudpDic.Count > 0)
                        {
                            return;
                        }
                        turnudpTo = UDPFactory.GetUDPClient();
                        turnudpTo.isTurn = true;

                        if (turnudpTo.Connect(true, isShare, false, serviceip, turnServer, port, turnServerPort,
                             stdSelfID + "3", stdTargetfID + "3", "", "", false))
                        {
                            if (isStop | isComple)
                            {
                                turnudpTo.Stop();
                                return;
                            }
                            if (successudpDic.Count > 0)
                            {
                                turnudpTo.Stop();
                                return;
                            }
                            if (turnudpTo.State == Status.success)
                            {
                                FlashLogger.Info("turnTo success");
                            }
                            else
                            {
                                turnudpTo.Stop();
                            }
                        }
                        else
                        {
                            turnudpTo.Stop();
                        }
                    }
                }));

                // Set by the watcher below once every task has finished or the time limit has
                // passed.
                var isWaitAll = false;

                _ = Task.Run(() =>
                {
                    try
                    {
                        // WaitAll returns early with false on timeout. Any task exception is
                        // swallowed here, and isWaitAll is set in every case.
                        Task.WaitAll(taskhole.ToArray(), TimeSpan.FromSeconds(UIShare.holeTime));

                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        isWaitAll = true;
                    }
                });

                // Leaves as soon as any method succeeds. Tasks still running may add more entries
                // until finally sets isComple.
                while (successudpDic.Count == 0 && !isWaitAll)
                {
                    if (isStop)
                    {
                        return null;
                    }
                    await Task.Delay(50);
                }

                if (isStop)
                {
                    return null;
                }

                // Nothing else worked: turn is used first, then turnTo, if its client reached
                // success.
                if (successudpDic.Count == 0)
                {
                    if (turnudp != null && turnudp.State == Status.success)
                    {
                        successudpDic.TryAdd(HoleType.turn, turnudp);
                    }
                    if (successudpDic.Count == 0)
                    {
                        if (turnudpTo != null && turnudpTo.State == Status.success)
                        {
                            successudpDic.TryAdd(HoleType.turnTo, turnudpTo);
                        }
                    }
                }

                var waitTimeMs = 0;
                if (successudpDic.Count > 0)
                {
                    // The sharing side decides. The IPv6 family is preferred, and FirstOrDefault
                    // returns a default pair (HoleType.no, null) when none is present.
                    if (isShare)
                    {
                        try
                        {
                            // ConcurrentDictionary does not define an enumeration order, so
                            // "first" here is not necessarily the earliest success.
                            var first = successudpDic.FirstOrDefault(x => x.Key == HoleType.ipv6 || x.Key == HoleType.ipv6Temp || x.Key == HoleType.ipv6To || x.Key == HoleType.ipv6TempTo || x.Key == HoleType.stunIPV6 || x.Key == HoleType.stun2IPV6 || x.Key == HoleType.stun3IPV6);
                            sucessholetypt = first.Key;
                            successUdp = first.Value;
                        }
                        catch (Exception)
                        {
                        }
                        // No IPv6-family entry: take any entry.
                        if (sucessholetypt == HoleType.no)
                        {
                            var first = successudpDic.FirstOrDefault();
                            sucessholetypt = first.Key;
                            successUdp = first.Value;
                        }

                        // The peer's NoticeSuccessHoleTypeCallBack stores this value in
                        // beShareSuccessType.
                        await NoticeSucceesHoleType(sucessholetypt);
                        if (isStop)
                        {
                            foreach (var item in successudpDic)
                            {
                                item.Value.Stop();
                            }
                            return null;
                        }
                        // Only the chosen client survives. The others are stopped.
                        foreach (var item in successudpDic)
                        {
                            if (item.Key != sucessholetypt)
                            {
                                item.Value.Stop();
                            }
                        }
                    }
                    else
                    {
                        // The beshare side waits for the sharer's choice.
                        waitTimeMs = 0;
                        while (beShareSuccessType == HoleType.no)
                        {
                            if (isStop)
                            {
                                FlashLogger.Error("udp p2p hole fail！ HoleType");
                                foreach (var item in successudpDic)
                                {
                                    item.Value.Stop();
                                }
                                return null;
                            }
                            // The counter grows by 50 per pass while each pass waits only 10 ms.
                            // So 60000 is reached after 1200 passes, roughly 12 s of delays.
                            waitTimeMs += 50;
                            if (waitTimeMs > 60000)
                            {
                                break;
                            }
                            await Task.Delay(10);
                        }
                        if (isStop)
                        {
                            foreach (var item in successudpDic)
                            {
                                item.Value.Stop();
                            }
                            return null;
                        }
                        // No choice arrived in time, so this side keeps any one of its own
                        // entries.
                        if (beShareSuccessType == HoleType.no)
                        {
                            {
                                var successudp = successudpDic.FirstOrDefault();
                                sucessholetypt = successudp.Key;
                                successUdp = successudp.Value;
                                foreach (var item in successudpDic)
                                {
                                    if (item.Key != sucessholetypt)
                                    {
                                        item.Value.Stop();
                                    }
                                }
                            }
                        }
                        else
                        {
                            // The sharer's type may not have succeeded locally yet. It is waited
                            // for with the same counter scheme.
                            waitTimeMs = 0;
                            while (!successudpDic.ContainsKey(beShareSuccessType))
                            {
                                if (isStop)
                                {
                                    FlashLogger.Error("udp p2p hole fail！ HoleType 2");
                                    foreach (var item in successudpDic)
                                    {
                                        item.Value.Stop();
                                    }
                                    return null;
                                }
                                waitTimeMs += 50;
                                if (waitTimeMs > 60000)
                                {
                                    break;
                                }
                                await Task.Delay(10);
                            }
                            // The sharer's type is present: keep it and stop the rest.
                            if (successudpDic.TryGetValue(beShareSuccessType, out var successudp))
                            {
                                sucessholetypt = beShareSuccessType;
                                successUdp = successudp;
                                foreach (var item in successudpDic)
                                {
                                    if (item.Key != beShareSuccessType)
                                    {
                                        item.Value.Stop();
                                    }
                                }
                            }
                            else
                            {
                                // The sharer's type never appeared here. successUdp stays null, so
                                // null is returned.
                                FlashLogger.Error($"beShareSuccessType fail！ {beShareSuccessType}");
                            }
                        }

                    }
                }

                if (successUdp != null)
                {
                    FlashLogger.Info($"udp p2p udp hole success {sucessholetypt}");
                    // Stamped on the client so the caller can pass it on, for example to
                    // BeginShareDevices.
                    successUdp.sucessholetypt = sucessholetypt;
                    return successUdp;
                }
                FlashLogger.Error("udp p2p hole fail！ ");
                return null;
            }
            catch (Exception e)
            {
                // Any exception ends the attempt with null. finally still stops unused turn
                // clients.
                FlashLogger.Error(e.Message, e);
                return null;
            }
            finally
            {
                // Runs on every exit. It makes all remaining tasks drop their results and stops
                // any turn client not chosen.
                isComple = true;
                if (sucessholetypt != HoleType.turn && turnudp != null)
                {
                    turnudp.Stop();
                }
                if (sucessholetypt != HoleType.turnTo && turnudpTo != null)
                {
                    turnudpTo.Stop();
                }

            }
        }

        /// <summary>
        /// Public and never reset. Once set, this instance cannot be reused.
        /// </summary>
        public bool isStop = false;
        /// <summary>
        /// Ends this attempt only once: it disposes both timers and removes the instance from both
        /// registries. It does not stop any UDP client or ShareService.
        /// </summary>
        public void Stop()
        {
            // Repeat calls, for example from a timer and a callback, return here.
            if (isStop)
            {
                return;
            }
            isStop = true;
            if (checkNoticeOut != null)
            {
                checkNoticeOut?.Dispose();
                checkNoticeOut = null;
            }
            if (checkNoticeTitleOut != null)
            {
                checkNoticeTitleOut?.Dispose();
                checkNoticeTitleOut = null;
            }
            BackWebSocketDic.TryRemove(ShareId, out var _);
            // With BackSessionId 0 nothing is found, because the constructor never registers key
            // 0.
            BackSessionIdWebSocketDic.TryRemove(BackSessionId, out _);
        }

        /// <summary>
        /// Static mailbox shared by all instances: guid to response payload. The ...Respon
        /// callbacks write to it, and GetShareServiceRespon removes entries.
        /// </summary>
        private static ConcurrentDictionary<string, string> GuidSwitchDic = new ConcurrentDictionary<string, string>();
        /// <summary>
        /// TryAdd keeps the first payload if a guid arrives twice.
        /// </summary>
        private void GuidSwitchServiceDicCallBack(string guid, string data)
        {
            GuidSwitchDic.TryAdd(guid, data);
        }

        /// <summary>
        /// Waits for the response tagged with guid, checking every 50 ms. It returns the payload or
        /// null if the attempt stops or about 30 s pass. TryRemove means each response is consumed
        /// once.
        /// </summary>
        private async Task<string> GetShareServiceRespon(string guid)
        {
            int waitTimeMs = 0;
            string ret = null;
            while (!isStop)
            {
                if (GuidSwitchDic.TryRemove(guid, out ret))
                {
                    return ret;
                }
                await Task.Delay(50);
                waitTimeMs += 50;
                if (waitTimeMs > timeoutWSMs)
                {
                    break;
                }
            }
            return ret;
        }
        /// <summary>
        /// 30 s limit shared by every response wait and every request callback here.
        /// </summary>
        const long timeoutWSMs = 30000;
        /// <summary>
        /// This side's own IPv4 STUN entries. StarHoletShare flags isStop on them, and
        /// SwitchSucceesPortRequestCallBack reads the flags.
        /// </summary>
        private List<StunClient.UploadStunInfo> upload;
        private List<StunClient.UploadStunInfo> upload5780;
        /// <summary>
        /// Publishes this side's list first, so the peer's matching request can be answered. It
        /// then sends the list and waits for the peer's list under a new guid. It returns null when
        /// no answer arrives.
        /// </summary>
        public async Task<List<StunClient.UploadStunInfo>> SwitchUploadStunInfo(List<StunClient.UploadStunInfo> uploadStunInfos)
        {
            myuploadStunInfos = uploadStunInfos;
            var guid = Guid.NewGuid().ToString();
            await SwitchWebSocket.SendData(JsonHelper.ToJson(new SwitchWebSocket.ToData
            {

                command = SwitchWebSocket.MyFromDataContentType.switchStunRequest.ToString(),
                to = isShare ? beshareEmail : shareEmail,
                content = JsonHelper.ToJson(new SwitchWebSocket.MyFromDataContent
                {
                    myFromDataContentType = SwitchWebSocket.MyFromDataContentType.switchStunRequest,
                    SwitchStunInfo = uploadStunInfos,
                    guid = guid,
                    shareId = ShareId
                }),
                hostname = isShare ? beshareHostName : shareHostName
            }));

            // An empty or missing payload gives null, which StarHoletShare treats as a failed
            // swap.
            var t = await GetShareServiceRespon(guid);
            if (!string.IsNullOrEmpty(t))
            {
                return JsonHelper.ToObject<List<StunClient.UploadStunInfo>>(t);
            }
            return null;
        }

        /// <summary>
        /// Same as SwitchUploadStunInfo, for the 5780 list and its own message type.
        /// </summary>
        public async Task<List<StunClient.UploadStunInfo>> SwitchUploadStunInfo5780(List<StunClient.UploadStunInfo> uploadStunInfos)
        {
            myuploadStunInfos5780 = uploadStunInfos;
            var guid = Guid.NewGuid().ToString();
            await SwitchWebSocket.SendData(JsonHelper.ToJson(new SwitchWebSocket.ToData
            {
                command = SwitchWebSocket.MyFromDataContentType.switchStunRequest5780.ToString(),
                to = isShare ? beshareEmail : shareEmail,
                content = JsonHelper.ToJson(new SwitchWebSocket.MyFromDataContent
                {
                    myFromDataContentType = SwitchWebSocket.MyFromDataContentType.switchStunRequest5780,
                    SwitchStunInfo = uploadStunInfos,
                    guid = guid,
                    shareId = ShareId
                }),
                hostname = isShare ? beshareHostName : shareHostName
            }));

            var t = await GetShareServiceRespon(guid);
            if (!string.IsNullOrEmpty(t))
            {
                return JsonHelper.ToObject<List<StunClient.UploadStunInfo>>(t);
            }
            return null;
        }

        /// <summary>
        /// IPv6 STUN entries. SwitchSucceesPortRequestCallBackIPV6 reads their isStop flags.
        /// </summary>
        private List<StunClient.UploadStunInfo> uploadIPV6;
        /// <summary>
        /// Same as SwitchUploadStunInfo, for the IPv6 list.
        /// </summary>
        public async Task<List<StunClient.UploadStunInfo>> SwitchUploadStunInfoIPV6(List<StunClient.UploadStunInfo> uploadStunInfos)
        {
            myuploadStunInfosIPV6 = uploadStunInfos;
            var guid = Guid.NewGuid().ToString();
            await SwitchWebSocket.SendData(JsonHelper.ToJson(new SwitchWebSocket.ToData
            {
                command = SwitchWebSocket.MyFromDataContentType.switchStunRequestIPV6.ToString(),
                to = isShare ? beshareEmail : shareEmail,
                content = JsonHelper.ToJson(new SwitchWebSocket.MyFromDataContent
                {
                    myFromDataContentType = SwitchWebSocket.MyFromDataContentType.switchStunRequestIPV6,
                    SwitchStunInfo = uploadStunInfos,
                    guid = guid,
                    shareId = ShareId
                }),
                hostname = isShare ? beshareHostName : shareHostName
            }));
            var t = await GetShareServiceRespon(guid);
            if (!string.IsNullOrEmpty(t))
            {
                return JsonHelper.ToObject<List<StunClient.UploadStunInfo>>(t);
            }
            return null;
        }

        /// <summary>
        /// Publishes this side's UPnP model, sends it, and returns the peer's model, or null on
        /// timeout.
        /// </summary>
        public async Task<UPnPClient.UPNPModel> SwitchUpnpInfo(UPnPClient.UPNPModel upnpInfo)
        {
            myUpnpInfo = upnpInfo;
            var guid = Guid.NewGuid().ToString();
            await SwitchWebSocket.SendData(JsonHelper.ToJson(new SwitchWebSocket.ToData
            {
                command = SwitchWebSocket.MyFromDataContentType.switchUpnpInfoRequest.ToString(),
                to = isShare ? beshareEmail : shareEmail,
                content = JsonHelper.ToJson(new SwitchWebSocket.MyFromDataContent
                {
                    myFromDataContentType = SwitchWebSocket.MyFromDataContentType.switchUpnpInfoRequest,
                    SwitchUpnpInfo = upnpInfo,
                    guid = guid,
                    shareId = ShareId
                }),
                hostname = isShare ? beshareHostName : shareHostName
            }));
            var t = await GetShareServiceRespon(guid);
            if (!string.IsNullOrEmpty(t))
            {
                return JsonHelper.ToObject<UPnPClient.UPNPModel>(t);
            }
            return null;
        }

        /// <summary>
        /// Publishes the peer id, sends it, and returns the peer's id string, or null when empty or
        /// missing.
        /// </summary>
        public async Task<string> SwitchWebrtcInfo(string myPeerId)
        {
            myPeerJsId = myPeerId;
            var guid = Guid.NewGuid().ToString();
            await SwitchWebSocket.SendData(JsonHelper.ToJson(new SwitchWebSocket.ToData
            {
                command = SwitchWebSocket.MyFromDataContentType.SwitchWebrtcInfoRequest.ToString(),
                to = isShare ? beshareEmail : shareEmail,
                content = JsonHelper.ToJson(new SwitchWebSocket.MyFromDataContent
                {
                    myFromDataContentType = SwitchWebSocket.MyFromDataContentType.SwitchWebrtcInfoRequest,
                    SwitchPeerJsInfo = myPeerJsId,
                    guid = guid,
                    shareId = ShareId
                }),
                hostname = isShare ? beshareHostName : shareHostName
            }));
            var t = await GetShareServiceRespon(guid);
            if (!string.IsNullOrEmpty(t))
            {
                return t;
            }
            return null;
        }

        /// <summary>
        /// Same exchange as SwitchWebrtcInfo, for the To id.
        /// </summary>
        public async Task<string> SwitchWebrtcInfoTo(string myPeerId)
        {
            myPeerJsIdTo = myPeerId;
            var guid = Guid.NewGuid().ToString();
            await SwitchWebSocket.SendData(JsonHelper.ToJson(new SwitchWebSocket.ToData
            {
                command = SwitchWebSocket.MyFromDataContentType.SwitchWebrtcInfoRequestTo.ToString(),
                to = isShare ? beshareEmail : shareEmail,
                content = JsonHelper.ToJson(new SwitchWebSocket.MyFromDataContent
                {
                    myFromDataContentType = SwitchWebSocket.MyFromDataContentType.SwitchWebrtcInfoRequestTo,
                    SwitchPeerJsInfo = myPeerJsIdTo,
                    guid = guid,
                    shareId = ShareId
                }),
                hostname = isShare ? beshareHostName : shareHostName
            }));
            var t = await GetShareServiceRespon(guid);
            if (!string.IsNullOrEmpty(t))
            {
                return t;
            }
            return null;
        }


        /// <summary>
        /// Same exchange as SwitchWebrtcInfo, for the second id.
        /// </summary>
        public async Task<string> SwitchWebrtcInfo2(string myPeerId)
        {
            myPeerJsId2 = myPeerId;
            var guid = Guid.NewGuid().ToString();
            await SwitchWebSocket.SendData(JsonHelper.ToJson(new SwitchWebSocket.ToData
            {
                command = SwitchWebSocket.MyFromDataContentType.SwitchWebrtcInfoRequest2.ToString(),
                to = isShare ? beshareEmail : shareEmail,
                content = JsonHelper.ToJson(new SwitchWebSocket.MyFromDataContent
                {
                    myFromDataContentType = SwitchWebSocket.MyFromDataContentType.SwitchWebrtcInfoRequest2,
                    SwitchPeerJsInfo = myPeerJsId2,
                    guid = guid,
                    shareId = ShareId
                }),
                hostname = isShare ? beshareHostName : shareHostName
            }));
            var t = await GetShareServiceRespon(guid);
            if (!string.IsNullOrEmpty(t))
            {
                return t;
            }
            return null;
        }

        /// <summary>
        /// Same exchange as SwitchWebrtcInfo, for the second To id.
        /// </summary>
        public async Task<string> SwitchWebrtcInfoTo2(string myPeerId)
        {
            myPeerJsIdTo2 = myPeerId;
            var guid = Guid.NewGuid().ToString();
            await SwitchWebSocket.SendData(JsonHelper.ToJson(new SwitchWebSocket.ToData
            {
                command = SwitchWebSocket.MyFromDataContentType.SwitchWebrtcInfoRequestTo2.ToString(),
                to = isShare ? beshareEmail : shareEmail,
                content = JsonHelper.ToJson(new SwitchWebSocket.MyFromDataContent
                {
                    myFromDataContentType = SwitchWebSocket.MyFromDataContentType.SwitchWebrtcInfoRequestTo2,
                    SwitchPeerJsInfo = myPeerJsIdTo2,
                    guid = guid,
                    shareId = ShareId
                }),
                hostname = isShare ? beshareHostName : shareHostName
            }));
            var t = await GetShareServiceRespon(guid);
            if (!string.IsNullOrEmpty(t))
            {
                return t;
            }
            return null;
        }

        /// <summary>
        /// Barrier step for IPv4 STUN pairs. It sends the peer's public port and returns once the
        /// peer echoes it back, or after about 30 s. The peer only echoes when its own entry for
        /// that port is flagged.
        /// </summary>
        public async Task SwitchSucceesPort(int publicPort)
        {
            var guid = Guid.NewGuid().ToString();
            await SwitchWebSocket.SendData(JsonHelper.ToJson(new SwitchWebSocket.ToData
            {
                command = SwitchWebSocket.MyFromDataContentType.switchSucceesPortRequest.ToString(),
                to = isShare ? beshareEmail : shareEmail,
                content = JsonHelper.ToJson(new SwitchWebSocket.MyFromDataContent
                {
                    myFromDataContentType = SwitchWebSocket.MyFromDataContentType.switchSucceesPortRequest,
                    SwitchSucceespublicPort = publicPort,
                    guid = guid,
                    shareId = ShareId
                }),
                hostname = isShare ? beshareHostName : shareHostName
            }));
            var t = await GetShareServiceRespon(guid);
            if (!string.IsNullOrEmpty(t))
            {
                // The parsed value is discarded. The caller relies only on when this method
                // returns.
                int.TryParse(t, out _);
            }
        }


        /// <summary>
        /// IPv6 version of SwitchSucceesPort, answered by SwitchSucceesPortRequestCallBackIPV6.
        /// </summary>
        public async Task SwitchSucceesPortIPV6(int publicPort)
        {
            var guid = Guid.NewGuid().ToString();
            await SwitchWebSocket.SendData(JsonHelper.ToJson(new SwitchWebSocket.ToData
            {
                command = SwitchWebSocket.MyFromDataContentType.switchSucceesPortRequestIPV6.ToString(),
                to = isShare ? beshareEmail : shareEmail,
                content = JsonHelper.ToJson(new SwitchWebSocket.MyFromDataContent
                {
                    myFromDataContentType = SwitchWebSocket.MyFromDataContentType.switchSucceesPortRequestIPV6,
                    SwitchSucceespublicPort = publicPort,
                    guid = guid,
                    shareId = ShareId
                }),
                hostname = isShare ? beshareHostName : shareHostName
            }));
            var t = await GetShareServiceRespon(guid);
            if (!string.IsNullOrEmpty(t))
            {
                int.TryParse(t, out _);
            }
        }

        /// <summary>
        /// Tells the peer which hole type this side kept. The beshare side waits for it in
        /// StarHoletShare. It always returns true once the send has been awaited.
        /// </summary>
        public async Task<bool> NoticeSucceesHoleType(HoleType holeType)
        {
            await SwitchWebSocket.SendData(JsonHelper.ToJson(new SwitchWebSocket.ToData
            {
                command = SwitchWebSocket.MyFromDataContentType.noticeSuccessHoleType.ToString(),
                to = isShare ? beshareEmail : shareEmail,
                content = JsonHelper.ToJson(new SwitchWebSocket.MyFromDataContent
                {
                    myFromDataContentType = SwitchWebSocket.MyFromDataContentType.noticeSuccessHoleType,
                    HoleType = holeType,
                    shareId = ShareId
                }),
                hostname = isShare ? beshareHostName : shareHostName
            }));
            return true;
        }





    }
}
