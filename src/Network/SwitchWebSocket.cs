/*
 * Keeps one shared WebSocket connection to a signalling server and routes each incoming message to
 * the BackWebSocket session it names. Start obtains a connection URL from the "share.get_passport"
 * API, caches it for 120 seconds, opens the client and waits up to about ten seconds for it to
 * connect or drop. Incoming frames hold a JSON string inside a JSON envelope; the inner object's
 * type picks a callback, and its shareId picks the session in BackWebSocket.BackWebSocketDic. A
 * one-shot five-minute timer, restarted on every Start, closes the connection once no sessions
 * remain. A single-slot semaphore serializes Start, sending, Stop and URL clearing.
 */
using ValdeTec.Tools;
using ValdeTec.UIHandle;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Websocket.Client;

namespace ValdeTec.Network
{
    /// <summary>
    /// All state is static, so the whole process shares one client, one cached URL and one idle
    /// timer.
    /// </summary>
    public static class SwitchWebSocket
    {
        public class ToData
        {
            public string to { get; set; }
            public string command { get; set; }
            public string hostname { get; set; }
            public string content { get; set; }
        }

        /// <summary>
        /// Envelope of each incoming frame: content is itself a JSON string that is parsed a second
        /// time into MyFromDataContent, and isLan is an integer where 1 is read as true.
        /// </summary>
        public class FromData
        {
            public string content { get; set; }
            public int isLan { get; set; }
        }
        /// <summary>
        /// Each member has an explicit number and the dispatcher in Start switches on it; a value
        /// that matches no case is parsed but then ignored without any log.
        /// </summary>
        public enum MyFromDataContentType
        {
            noticeConfirmRequest = 0 ,
            noticeConfirmResponse = 1,
            isNoticeConfirmed = 2,
            noticeRefuse = 3,
            switchStunRequest = 4,
            switchStunRespon = 5,
            switchStunRequestIPV6 = 6,
            switchStunResponIPV6 = 7,

            switchUpnpInfoRequest = 8,
            switchUpnpInfoRespon=9,

            switchSucceesPortRequest=10,
            switchSucceesPortRespon=11,

            switchSucceesPortRequestIPV6=12,
            switchSucceesPortResponIPV6 =13,

            noticeSuccessHoleType=14,
            sendStop=15,
            switchStunRequest5780=16,
            switchStunRespon5780 = 17,

            SwitchWebrtcInfoRequest = 18,
            SwitchWebrtcInfoRespon = 19,
            SwitchWebrtcInfoRequestTo = 20,
            SwitchWebrtcInfoResponTo = 21,
            SwitchWebrtcInfoRequest2 = 22,
            SwitchWebrtcInfoRespon2 = 23,
            SwitchWebrtcInfoRequestTo2 = 24,
            SwitchWebrtcInfoResponTo2 = 25,
        }
        /// <summary>
        /// Payload carried inside FromData.content. shareId is the key looked up in
        /// BackWebSocket.BackWebSocketDic for every message type, so a payload whose shareId has no
        /// registered session is silently dropped.
        /// </summary>
        public class MyFromDataContent
        {
            public MyFromDataContentType myFromDataContentType { get; set; }
            public string shareId { get; set; }
            public string selfId { get; set; }
            public string tarId { get; set; }

            /// <summary>
            /// Filled from the envelope's integer isLan, but only for noticeConfirmRequest
            /// messages; for other types it keeps whatever the inner JSON carried.
            /// </summary>
            public bool isLan { get; set; }
            public string shareIPV4 { get; set; }
            public int shareIPV4Port { get; set; }
            public string beshareIPV4 { get; set; }
            public int beshareIPV4Port { get; set; }
            public string shareIPV6 { get; set; }
            public int shareIPV6Port { get; set; }

            public string shareIPV6Temp { get; set; }
            public int shareIPV6PortTemp { get; set; }
            public int shareiPV6PortConnectTemp { get; set; }
            public int shareiPV6PortConnect { get; set; }

            public string beshareIPV6 { get; set; }
            public int beshareIPV6Port { get; set; }

            public string beshareIPV6Temp { get; set; }
            public int beshareIPV6PortTemp { get; set; }
            public int beshareiPV6PortConnectTemp { get; set; }
            public int beshareiPV6PortConnect { get; set; }

            public string shareHostName { get; set; }
            public string beshareHostName { get; set; }
            public string deviceIdStr { get; set; }
            public string shareEmail { get; set; }
            public string guid { get; set; }

            public List<StunClient.UploadStunInfo> SwitchStunInfo { get; set; }
            public UPnPClient.UPNPModel SwitchUpnpInfo { get; set; }
            public string SwitchPeerJsInfo { get;set; }
            public int SwitchSucceespublicPort { get; set; }

            public BackWebSocket.HoleType HoleType { get; set; }

            public bool isShow { get; set; }
            public string bShareUniCode { get; set; }

            public string tarPhone { get; set; }
            public bool tarIsHome { get; set; }
            public bool isCheckIsHome { get; set; }
            public string tarUserName { get; set; }

        }

        public class FindUserItems {
            public string Hostname { get; set; }
            public int IsLan { get; set; }
        }
        public class FindUser
        {
            public List<FindUserItems> list
            {
                get; set;
            }
        }
        //websocket服务器
        private static WebsocketClient client;




        /// <summary>
        /// Cached connection URL including the ip and mask query parameters. An empty value forces
        /// GetWSURL to fetch a new passport and keeps Start off its reuse path.
        /// </summary>
        public static string WSURL;

        /// <summary>
        /// One-shot idle timer created by Start; null after it has closed the connection.
        /// </summary>
        private static System.Threading.Timer KeepTimeOuttimer;

        /// <summary>
        /// Returns the cached URL while it is at most 120 seconds old, otherwise fetches a new one.
        /// Example: fetched at 10:00:00, a call at 10:01:30 (90 s) reuses it, while a call at
        /// 10:02:30 (150 s) requests a new passport. Returns an empty string on any failure, which
        /// Start treats as a failed connect.
        /// </summary>
        private static async Task<string> GetWSURL()
        {
            if (!string.IsNullOrEmpty(WSURL))
            {
                if ((DateTime.Now - wsTimeOut).TotalSeconds <= 120)
                {
                    return WSURL;
                }
            }
            // The passport request carries the device fields built by MApiHttpClient; a
            // non-success code is logged and yields an empty URL.
            Dictionary<string, string> mapField = MApiHttpClient.CreateDeviceMapField();
            UIResponse passportRet = await MApiHttpClient.Instance.CommonRequest("share.get_passport", mapField);
            if (passportRet.Code != UIResponseCode.Success)
            {
                FlashLogger.Error("get_passport fail " + passportRet.Message);
                return "";
            }
            // A successful reply without a "url" key also yields an empty URL, and nothing is
            // cached.
            if (!passportRet.Data.ContainsKey("url"))
            {
                return "";
            }
            // The server URL gets this machine's public IP and subnet mask as query parameters,
            // and the 120-second window restarts from now.
            string local_public_ip = await Computer.GetPublishIp();
            WSURL = passportRet.Data["url"] + "?ip=" + local_public_ip + "&mask="+ Computer.Instance.IPSubnet;
            wsTimeOut = DateTime.Now;
            return WSURL;
        }
        /// <summary>
        /// Single-slot lock guarding client and WSURL. It is not reentrant, so code holding it must
        /// never call Start.
        /// </summary>
        private static SemaphoreSlim lockesrws = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Time of the last URL fetch; it only matters while WSURL is non-empty.
        /// </summary>
        private static DateTime wsTimeOut = DateTime.Now;
        /// <summary>
        /// Returns true when a connection is open afterwards. It reuses the running client only if
        /// the cached URL is still fresh; otherwise it tears the client down and builds a new one,
        /// so a running connection older than 120 seconds is replaced on the next call.
        /// </summary>
        public static async Task<bool> Start()
        {
            await lockesrws.WaitAsync();
            try {

                // Disposing the old timer keeps a single idle countdown, so each call to Start
                // pushes the automatic close another five minutes out.
                if (KeepTimeOuttimer != null) {
                 KeepTimeOuttimer.Dispose();

                }

                // Fires once after 300000 ms (5 × 60000, period -1 means no repeat) and decides
                // between keeping and closing the connection.
                KeepTimeOuttimer = new System.Threading.Timer(async obj =>
                {
                    //关闭websocket
                    int SendWSOpen = BackWebSocket.BackWebSocketDic.Count;
                    // Any registered session keeps the connection alive: the timer is re-armed for
                    // another five minutes and the client stays open.
                    if (SendWSOpen > 0)
                    {
                        FlashLogger.Info("Client KeepTimeOuttimer ing，sellp close");
                        KeepTimeOuttimer.Change(60000 * 5, -1);
                        return;
                    }
                    else
                    {
                        // With no sessions left the client is closed normally but not disposed or
                        // nulled, so the next Start sees a stopped client and rebuilds it.
                        if (client != null)
                        {
                            await client.Stop(System.Net.WebSockets.WebSocketCloseStatus.NormalClosure, "");
                        }
                        KeepTimeOuttimer?.Dispose();
                        KeepTimeOuttimer = null;
                        return;
                    }
                }, null, 60000 * 5,-1);

                // Reuse path: a client exists, the URL is non-empty and no more than 120 seconds
                // old, and the socket is running; the finally block still releases the lock on
                // this early return.
                if (client != null) {
                    if (!string.IsNullOrEmpty(WSURL)) {
                        if ((DateTime.Now - wsTimeOut).TotalSeconds <= 120)
                        {
                            if (client.IsRunning)
                            {
                                //同一个连接，没有超时
                                return true;
                            }
                        }
                    }

                    // The old client is stopped and disposed before being replaced, and errors
                    // during teardown are swallowed so they cannot block reconnecting.
                    try
                    {
                        if (client.IsRunning) {
                            await client.Stop(System.Net.WebSockets.WebSocketCloseStatus.NormalClosure, "");
                        }
                        client.Dispose();
                    }
                    catch (Exception ep)
                    {
                    }
                }
                //重新获取连接
                string wsURL = await GetWSURL();
                // No URL means no connection attempt; the previous client has already been
                // disposed at this point.
                if (string.IsNullOrEmpty(wsURL))
                {
                    return false;
                }
                // isComple ends the wait loop below; isConnect is the result. The disconnection
                // handler also writes both, so a drop during the wait ends it with false.
                var isComple = false;
                var isConnect = false;


                // The user's email and this machine's host name are appended to the passport URL
                // as further query parameters.
                client = new WebsocketClient(new Uri(wsURL + "&email="+ UILogin.Instance.getMyEmail() + "&hostname="+ Computer.Instance.HostName));

                // Runs for each received frame. Every case looks up the session by shareId and
                // does nothing when it is missing; only the two noticeConfirm request and response
                // callbacks are awaited, the others are called without awaiting.
                client.MessageReceived.Subscribe(async (msg) =>
                {
                  try
                  {

                    // Outer parse into the envelope; a frame whose content is blank or whitespace
                    // is ignored.
                    FromData resp_data = ValdeTec.Tools.JsonHelper.ToObject<FromData>(msg.Text);

                    if (!string.IsNullOrWhiteSpace(resp_data.content))
                    {
                       
                        // Inner parse of the content string; its type value selects one case
                        // below.
                        var content = ValdeTec.Tools.JsonHelper.ToObject<MyFromDataContent>(resp_data.content);
                        switch (content.myFromDataContentType)
                        {
                            case MyFromDataContentType.noticeConfirmRequest:
                                {
                                    FlashLogger.Error("noticeConfirmRequest "+ content.shareId);
                                    // Integer-to-bool conversion: 1 gives true, any other value
                                    // false.
                                    content.isLan = resp_data.isLan==1;
                                    if (BackWebSocket.BackWebSocketDic.TryGetValue(content.shareId, out BackWebSocket bws))
                                    {
                                        await bws.NoticeConfirmRequestCallBack(content);
                                    }
                                }
                                break;
                            case MyFromDataContentType.noticeConfirmResponse:
                                {
                                    FlashLogger.Error("noticeConfirmResponse " + content.shareId);
                                    if (BackWebSocket.BackWebSocketDic.TryGetValue(content.shareId, out BackWebSocket bws))
                                    {
                                        await bws.NoticeConfirmResponseCallBack(content);
                                    }

                                }
                                break;
                            case MyFromDataContentType.isNoticeConfirmed:
                                {
                                    FlashLogger.Error("isNoticeConfirmed " + content.shareId);
                                    if (BackWebSocket.BackWebSocketDic.TryGetValue(content.shareId, out BackWebSocket bws))
                                    {
                                        bws.IsNoticeConfirmedCallBack(content);
                                    }

                                }
                                break;

                            case MyFromDataContentType.noticeRefuse:
                                {
                                    if (BackWebSocket.BackWebSocketDic.TryGetValue(content.shareId, out BackWebSocket bws))
                                    {
                                        bws.NoticeRefuseCallBack(content);
                                    }
                                }
                                break;
                            case MyFromDataContentType.sendStop:
                                {
                                    if (BackWebSocket.BackWebSocketDic.TryGetValue(content.shareId, out BackWebSocket bws))
                                    {
                                        bws.SendStopCallBack(content);
                                    }
                                }
                                break;
                            case MyFromDataContentType.switchStunRequest:
                                {
                                    FlashLogger.Error("switchStunRequest " + content.shareId);
                                    if (BackWebSocket.BackWebSocketDic.TryGetValue(content.shareId, out BackWebSocket bws))
                                    {
                                        bws.SwitchStunRequestCallBack(content);
                                    }
                                }
                                break;
                            case MyFromDataContentType.switchStunRequest5780:
                                {
                                    FlashLogger.Error("switchStunRequest5780 " + content.shareId);
                                    if (BackWebSocket.BackWebSocketDic.TryGetValue(content.shareId, out BackWebSocket bws))
                                    {
                                        bws.SwitchStunRequestCallBack5780(content);
                                    }
                                }
                                break;
                            case MyFromDataContentType.switchStunRequestIPV6:
                                {
                                    FlashLogger.Error("switchStunRequestIPV6 " + content.shareId);
                                    if (BackWebSocket.BackWebSocketDic.TryGetValue(content.shareId, out BackWebSocket bws))
                                    {
                                        bws.SwitchStunRequestCallBackIPV6(content);
                                    }
                                }
                                break;
                            case MyFromDataContentType.switchStunRespon:
                                {
                                    FlashLogger.Error("switchStunRespon " + content.shareId);
                                    if (BackWebSocket.BackWebSocketDic.TryGetValue(content.shareId, out BackWebSocket bws))
                                    {
                                        bws.SwitchStunResponCallBack(content);
                                    }
                                }
                                break;
                            case MyFromDataContentType.switchStunRespon5780:
                                {
                                    FlashLogger.Error("switchStunRespon5780 " + content.shareId);
                                    if (BackWebSocket.BackWebSocketDic.TryGetValue(content.shareId, out BackWebSocket bws))
                                    {
                                        bws.SwitchStunResponCallBack5780(content);
                                    }
                                }
                                break;
                            case MyFromDataContentType.switchStunResponIPV6:
                                {
                                    FlashLogger.Error("switchStunResponIPV6 " + content.shareId);
                                    if (BackWebSocket.BackWebSocketDic.TryGetValue(content.shareId, out BackWebSocket bws))
                                    {
                                        bws.SwitchStunResponCallBack(content);
                                    }
                                }
                                break;
                            case MyFromDataContentType.switchUpnpInfoRequest:
                                {
                                    if (BackWebSocket.BackWebSocketDic.TryGetValue(content.shareId, out BackWebSocket bws))
                                    {
                                        bws.SwitchUpnpInfoRequestCallBack(content);
                                    }
                                }
                                break;
                            case MyFromDataContentType.SwitchWebrtcInfoRequest:
                                {
                                    if (BackWebSocket.BackWebSocketDic.TryGetValue(content.shareId, out BackWebSocket bws))
                                    {
                                        bws.SwitchWebrtcInfoRequestCallBack(content);
                                    }
                                }
                                break;
                            case MyFromDataContentType.SwitchWebrtcInfoRequestTo:
                                {
                                    if (BackWebSocket.BackWebSocketDic.TryGetValue(content.shareId, out BackWebSocket bws))
                                    {
                                        bws.SwitchWebrtcInfoRequestCallBackTo(content);
                                    }
                                }
                                break;
                            case MyFromDataContentType.SwitchWebrtcInfoRequest2:
                                {
                                    if (BackWebSocket.BackWebSocketDic.TryGetValue(content.shareId, out BackWebSocket bws))
                                    {
                                        bws.SwitchWebrtcInfoRequestCallBack2(content);
                                    }
                                }
                                break;
                            case MyFromDataContentType.SwitchWebrtcInfoRequestTo2:
                                {
                                    if (BackWebSocket.BackWebSocketDic.TryGetValue(content.shareId, out BackWebSocket bws))
                                    {
                                        bws.SwitchWebrtcInfoRequestCallBackTo2(content);
                                    }
                                }
                                break;
                            case MyFromDataContentType.switchUpnpInfoRespon:
                                {
                                    if (BackWebSocket.BackWebSocketDic.TryGetValue(content.shareId, out BackWebSocket bws))
                                    {
                                        bws.SwitchUpnpInfoResponCallBack(content);
                                    }
                                }
                                break;
                            case MyFromDataContentType.SwitchWebrtcInfoRespon:
                                {
                                    if (BackWebSocket.BackWebSocketDic.TryGetValue(content.shareId, out BackWebSocket bws))
                                    {
                                        bws.SwitchWebrtcInfoResponCallBack(content);
                                    }
                                }
                                break;
                            case MyFromDataContentType.SwitchWebrtcInfoResponTo:
                                {
                                    if (BackWebSocket.BackWebSocketDic.TryGetValue(content.shareId, out BackWebSocket bws))
                                    {
                                        bws.SwitchWebrtcInfoResponCallBackTo(content);
                                    }
                                }
                                break;
                            case MyFromDataContentType.SwitchWebrtcInfoRespon2:
                                {
                                    if (BackWebSocket.BackWebSocketDic.TryGetValue(content.shareId, out BackWebSocket bws))
                                    {
                                        bws.SwitchWebrtcInfoResponCallBack2(content);
                                    }
                                }
                                break;
                            case MyFromDataContentType.SwitchWebrtcInfoResponTo2:
                                {
                                    if (BackWebSocket.BackWebSocketDic.TryGetValue(content.shareId, out BackWebSocket bws))
                                    {
                                        bws.SwitchWebrtcInfoResponCallBackTo2(content);
                                    }
                                }
                                break;
                            case MyFromDataContentType.switchSucceesPortRequest:
                                {
                                    if (BackWebSocket.BackWebSocketDic.TryGetValue(content.shareId, out BackWebSocket bws))
                                    {
                                        bws.SwitchSucceesPortRequestCallBack(content);
                                    }
                                }
                                break;
                            case MyFromDataContentType.switchSucceesPortRespon:
                                {
                                    if (BackWebSocket.BackWebSocketDic.TryGetValue(content.shareId, out BackWebSocket bws))
                                    {
                                        bws.SwitchSucceesPortResponCallBack(content);
                                    }
                                }
                                break;
                            case MyFromDataContentType.switchSucceesPortRequestIPV6:
                                {
                                    if (BackWebSocket.BackWebSocketDic.TryGetValue(content.shareId, out BackWebSocket bws))
                                    {
                                        bws.SwitchSucceesPortRequestCallBackIPV6(content);
                                    }
                                }
                                break;
                            case MyFromDataContentType.switchSucceesPortResponIPV6:
                                {
                                    if (BackWebSocket.BackWebSocketDic.TryGetValue(content.shareId, out BackWebSocket bws))
                                    {
                                        bws.SwitchSucceesPortResponCallBack(content);
                                    }
                                }
                                break;
                            case MyFromDataContentType.noticeSuccessHoleType:
                                {
                                    if (BackWebSocket.BackWebSocketDic.TryGetValue(content.shareId, out BackWebSocket bws))
                                    {
                                        bws.NoticeSuccessHoleTypeCallBack(content);
                                    }
                                }
                                break;
                        }
                    }
                  }
                  catch (Exception ex)
                  {
                      // Parse and callback errors are logged and not rethrown, so a bad frame does
                      // not stop later frames from being handled.
                      FlashLogger.Error(ex.Message, ex);
                  }

                });

                // Logs the drop type and any exception, and marks the pending Start as finished
                // and not connected.
                client.DisconnectionHappened.Subscribe((info) =>
                {
                    Console.WriteLine($"websocket Disconnection，Type：{info.Type}");
                    FlashLogger.Error($"websocket Disconnection，Type：{info.Type}");
                    if (info.Exception != null)
                    {
                        Console.WriteLine("websocket Disconnection Err：" + info.Exception.Message);
                        FlashLogger.Error(info.Exception.Message, info.Exception);
                    }
                    isConnect = false;
                    isComple = true;
                });
                try
                {
                    // A throwing Start is logged and reported as false; the outer finally still
                    // releases the lock.
                    await client.Start();
                }
                catch (Exception ep) {
                    FlashLogger.Error(ep.Message, ep);
                    return false;
                }


                // If the client is already up right after Start returns, the wait below is
                // skipped.
                if (client.IsStarted && client.IsRunning)
                {
                    isConnect = true;
                    isComple = true;
                }
                // Polls every 100 ms; trycount goes 100 → -1 across 101 checks with 100 delays, so
                // the wait lasts about 10 seconds. If neither flag changes by then, isConnect is
                // still false and Start reports failure.
                int trycount = 100;
                while (!isComple)
                {
                    trycount--;
                    if (trycount<0)
                    {
                        break;
                    }
                    await Task.Delay(100);
                }
                return isConnect;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                FlashLogger.Error(ex.Message, ex);
                return false;
            }
            finally {
                // Released on every path, including the early returns, so later Start, SendData,
                // SetWSNull and Stop calls are not blocked.
                lockesrws.Release();
            }
        }

        /// <summary>
        /// Sends a raw text frame, connecting first when no running client exists. A connected but
        /// stale client is used as is, because Start is only called when the socket is not running.
        /// </summary>
        public static async Task<bool> SendData(string sendText)
        {
            if (client == null || !client.IsRunning)
            {
                // Start is called before taking the lock because it acquires the same
                // non-reentrant semaphore itself; calling it while holding the lock would wait
                // forever.
                bool isStart = await Start();
                if (!isStart)
                {
                    FlashLogger.Error("send data fail " + sendText);
                    return false;
                }
            }
            await lockesrws.WaitAsync();
            try
            {

                // Sending happens under the lock so it cannot overlap a Start that is replacing or
                // disposing the client.
                await client.SendInstant(sendText);
                return true;
            }
            catch (Exception RE)
            {
                // Send errors are neither logged nor rethrown; the caller only sees false.
                return false;
            }
            finally
            {
                lockesrws.Release();
            }
        }
        /// <summary>
        /// True only when a client object exists and its socket is running; it does not check
        /// whether the cached URL is still fresh.
        /// </summary>
        public static bool CheckClientOpen()
        {
            if (client == null || !client.IsRunning)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Clearing the URL under the lock means the next Start fetches a new passport and replaces
        /// the client even if it is still running.
        /// </summary>
        public static async Task SetWSNull()
        {
            await lockesrws.WaitAsync();
            try
            {
                WSURL = "";
            }
            finally
            {
                lockesrws.Release();
            }

        }
        /// <summary>
        /// Clears the cached URL and closes the socket normally. The client object and the idle
        /// timer are left in place; the next Start disposes the stopped client and builds a new
        /// one.
        /// </summary>
        public static async Task Stop()
        {
            await lockesrws.WaitAsync();
            try
            {
                WSURL = "";
                if (client != null)
                {
                    await client?.Stop(System.Net.WebSockets.WebSocketCloseStatus.NormalClosure, "");
                }
            }
            finally
            {
                lockesrws.Release();
            }
        }
    }
}
