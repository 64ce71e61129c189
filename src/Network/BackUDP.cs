using Google.Protobuf;
using Google.Protobuf.WellKnownTypes;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using ValdeTec.Tools;
using ValdeTec.UIHandle;

namespace ValdeTec.Network
{
    /// <summary>
    /// The UDP link to the backend's share server (address from device.register "udp").
    /// Datagram: [int32 command, machine byte order, as UDPClient frames][protobuf StringValue
    /// holding a JSON BackMessage]. Requests carry a fresh guid and the answer comes back with the
    /// same command and guid. NoticeShareed and FindTarIsOnlineAndConnect frames whose guid is not
    /// one this side is waiting for are notices the server forwards from another machine.
    /// Register is sent at start and every 10 s; its answer may carry the STUN servers.
    /// </summary>
    public class BackUDP
    {
        public enum BackCMD
        {
            /// <summary>up: email, hostName; down: data = StunServers JSON</summary>
            Register = 1,
            /// <summary>up: data = NoticeModel, forwarded by the server to the receiver</summary>
            NoticeShareed = 2,
            /// <summary>up: email, hostName of the target; down: data = FindTarIsOnlineModel</summary>
            FindTarIsOnline = 3,
            /// <summary>up: nothing; down: data = the list of this account's machines online (JSON text)</summary>
            FindTarIsOnlineList = 4,
            /// <summary>up: target; down: data = FindTarIsOnlineModel. The server forwards the request to
            /// the target with email, hostName = the asking machine.</summary>
            FindTarIsOnlineAndConnect = 5,
        }

        public class BackMessage
        {
            public string guid { get; set; }
            public string email { get; set; }
            public string hostName { get; set; }
            public string data { get; set; }
        }

        public class StunServers
        {
            public List<string> stun { get; set; }
            public List<string> stun5780 { get; set; }
        }

        /// <summary>
        /// True once the share server has answered the registration.
        /// </summary>
        public static bool IsStartUdp { get; private set; }

        private static UdpClient udpClient;
        private static readonly ConcurrentDictionary<string, TaskCompletionSource<BackMessage>> pending = new();
        private static readonly object startLock = new object();
        private const int AnswerTimeoutMs = 5000;

        /// <summary>
        /// Opens the link once and keeps it registered; it returns at once.
        /// </summary>
        public static void StartUDPConnect(string ip, int port)
        {
            lock (startLock)
            {
                if (udpClient != null)
                    return;
                try
                {
                    var server = new IPEndPoint(IPAddress.TryParse(ip, out var address) ? address : Dns.GetHostAddresses(ip).First(), port);
                    udpClient = new UdpClient(server.AddressFamily);
                    udpClient.Connect(server);
                }
                catch (Exception ex)
                {
                    FlashLogger.Error("BackUDP start " + ex.Message, ex);
                    udpClient = null;
                    return;
                }
            }
            Task.Run(ReceiveLoop);
            Task.Run(async () =>
            {
                while (udpClient != null)
                {
                    var answer = await Request(BackCMD.Register, UILogin.Instance.getMyEmail(), Computer.Instance.HostName, "");
                    if (answer != null)
                    {
                        if (!string.IsNullOrEmpty(answer.data))
                        {
                            var stun = JsonHelper.ToObject<StunServers>(answer.data);
                            if (stun?.stun != null) StunClient.Servers = stun.stun;
                            if (stun?.stun5780 != null) StunClient.Servers5780 = stun.stun5780;
                        }
                        IsStartUdp = true;
                        UILogin.isStartUdpSuccess = true;
                    }
                    await Task.Delay(10000);
                }
            });
        }

        /// <summary>
        /// Asks the server to pass the share notice to the receiver; the receiver then answers
        /// through the relay socket. Returns once the server has taken it, or after 5 s.
        /// </summary>
        public static async Task NoticeShareed(NoticeModel noticeModel)
        {
            var answer = await Request(BackCMD.NoticeShareed, noticeModel.beshareEmail, noticeModel.beshaprHostName, JsonHelper.ToJson(noticeModel));
            if (answer == null)
                FlashLogger.Error($"NoticeShareed no answer {noticeModel.shareId}");
        }

        /// <summary>
        /// Whether the target machine is online, with its location. No answer counts as offline.
        /// </summary>
        public static async Task<FindTarIsOnlineModel> FindTarIsOnline(string email, string hostName)
        {
            var answer = await Request(BackCMD.FindTarIsOnline, email, hostName, "");
            return ToOnline(answer);
        }

        /// <summary>
        /// Like FindTarIsOnline, and asks the target to share again the devices of the last
        /// sessions it sent to this machine.
        /// </summary>
        public static async Task<FindTarIsOnlineModel> FindTarIsOnlineAndConnect(string email, string hostName)
        {
            var answer = await Request(BackCMD.FindTarIsOnlineAndConnect, email, hostName, "");
            return ToOnline(answer);
        }

        /// <summary>
        /// The server's list of this account's machines that are online, as text.
        /// </summary>
        public static async Task<string> FindTarIsOnlineList()
        {
            var answer = await Request(BackCMD.FindTarIsOnlineList, UILogin.Instance.getMyEmail(), Computer.Instance.HostName, "");
            if (answer == null)
                throw new TimeoutException("share server did not answer");
            return answer.data;
        }

        private static FindTarIsOnlineModel ToOnline(BackMessage answer)
        {
            if (answer == null || string.IsNullOrEmpty(answer.data))
                return new FindTarIsOnlineModel { IsOnLine = false };
            return JsonHelper.ToObject<FindTarIsOnlineModel>(answer.data) ?? new FindTarIsOnlineModel { IsOnLine = false };
        }

        private static async Task<BackMessage> Request(BackCMD cmd, string email, string hostName, string data)
        {
            var client = udpClient;
            if (client == null)
                return null;
            var message = new BackMessage { guid = Guid.NewGuid().ToString(), email = email, hostName = hostName, data = data };
            var tcs = new TaskCompletionSource<BackMessage>(TaskCreationOptions.RunContinuationsAsynchronously);
            pending[message.guid] = tcs;
            try
            {
                // Sent again after 1 s and 2 s, as datagrams can be lost.
                for (int i = 0; i < 3; i++)
                {
                    Send(client, cmd, message);
                    var done = await Task.WhenAny(tcs.Task, Task.Delay(i < 2 ? 1000 * (i + 1) : AnswerTimeoutMs - 3000));
                    if (done == tcs.Task)
                        return tcs.Task.Result;
                }
                return null;
            }
            finally
            {
                pending.TryRemove(message.guid, out _);
            }
        }

        private static void Send(UdpClient client, BackCMD cmd, BackMessage message)
        {
            try
            {
                var body = new StringValue { Value = JsonHelper.ToJson(message) }.ToByteArray();
                byte[] buf = new byte[4 + body.Length];
                BitConverter.GetBytes((int)cmd).CopyTo(buf, 0);
                body.CopyTo(buf, 4);
                client.Send(buf, buf.Length);
            }
            catch (Exception ex)
            {
                FlashLogger.Error("BackUDP send " + ex.Message, ex);
            }
        }

        private static async Task ReceiveLoop()
        {
            while (udpClient != null)
            {
                UdpReceiveResult result;
                try
                {
                    result = await udpClient.ReceiveAsync();
                }
                catch (SocketException)
                {
                    // ICMP port unreachable while the server is down; keep listening.
                    await Task.Delay(1000);
                    continue;
                }
                catch (ObjectDisposedException)
                {
                    break;
                }
                try
                {
                    if (result.Buffer.Length < 4)
                        continue;
                    var cmd = (BackCMD)BitConverter.ToInt32(result.Buffer, 0);
                    var value = StringValue.Parser.ParseFrom(result.Buffer, 4, result.Buffer.Length - 4).Value;
                    var message = JsonHelper.ToObject<BackMessage>(value);
                    if (message == null)
                        continue;
                    if (message.guid != null && pending.TryGetValue(message.guid, out var tcs))
                    {
                        tcs.TrySetResult(message);
                        continue;
                    }
                    if (cmd == BackCMD.NoticeShareed)
                        _ = Task.Run(() => OnNoticeShareed(message));
                    else if (cmd == BackCMD.FindTarIsOnlineAndConnect)
                        _ = Task.Run(() => OnConnectRequest(message));
                }
                catch (Exception ex)
                {
                    FlashLogger.Error("BackUDP receive " + ex.Message, ex);
                }
            }
        }

        /// <summary>
        /// A machine shares devices with this one: a receiving session is started under the
        /// sharer's share id, which asks the user (or accepts at once for an auto share).
        /// </summary>
        private static async Task OnNoticeShareed(BackMessage message)
        {
            var notice = JsonHelper.ToObject<NoticeModel>(message.data);
            if (notice == null || string.IsNullOrEmpty(notice.shareId) || BackWebSocket.BackWebSocketDic.ContainsKey(notice.shareId))
                return;
            FlashLogger.Info($"NoticeShareed {notice.shareId} {notice.shareEmail} {notice.shareHostName}");
            var webSocket = new BackWebSocket(notice.shareId, notice.backSessionId);
            // The receiver only learns how many devices come; the prompt counts comma-separated
            // entries, so a string with that many entries stands for them.
            string deviceStr = new string(',', Math.Max(0, notice.deviceRealIdCount - 1));
            await webSocket.StartConnect(false, notice.isAutoShare, notice.shareEmail, notice.shareHostName, notice.keepTimeSecond, notice.shareType, deviceStr);
        }

        /// <summary>
        /// A machine that received devices from this one asks for them again: the last sessions
        /// sent to it are shared again.
        /// </summary>
        private static async Task OnConnectRequest(BackMessage message)
        {
            if (string.IsNullOrEmpty(message.email))
                return;
            var lastSession = await ShareService.RefeashLassSession();
            if (lastSession != null)
                await ShareService.AutoShareDevice(lastSession, message.email, message.hostName);
        }

        public class NoticeModel
        {
            public string beshareEmail { get; set; }
            public string beshaprHostName { get; set; }
            public int deviceRealIdCount { get; set; }
            public bool isAutoShare { get; set; }
            public long keepTimeSecond { get; set; }
            public string shareEmail { get; set; }
            public string shareHostName { get; set; }
            public string shareId { get; set; }
            public string shareType { get; set; }
            public long backSessionId { get; set; }
        }

        /// <summary>
        /// An Android receiver's endpoints, known before any confirm (BackWebSocket.StartConnect).
        /// </summary>
        public class AndroidNoticeModel
        {
            public string beshareEmail { get; set; }
            public string beshareHostName { get; set; }
            public string beshareIPV4 { get; set; }
            public int beshareIPV4Port { get; set; }
            public string beshareIPV6 { get; set; }
            public int beshareIPV6Port { get; set; }
            public int beshareiPV6PortConnect { get; set; }
        }

        public class FindTarIsOnlineModel
        {
            public bool IsOnLine { get; set; }
            public bool IsHome { get; set; }
            public string ip { get; set; }
            public string city { get; set; }
            public string country { get; set; }
            public string region { get; set; }
            public bool isCheckIsHome { get; set; }
        }
    }
}
