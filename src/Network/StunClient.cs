using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using ValdeTec.Tools;

namespace ValdeTec.Network
{
    /// <summary>
    /// Finds this machine's public UDP endpoints with STUN binding requests (RFC 5389). The
    /// servers are not built in: they come from the backend's answer on the BackUDP link
    /// ("host:port" entries), so with no backend link the lists are empty. Each probe uses its own
    /// socket, closed before the result is returned, so the caller can bind the same local port
    /// and reach the peer through the mapping the probe opened.
    /// </summary>
    public class StunClient
    {
        /// <summary>STUN servers ("host:port") for GetStunInfoList.</summary>
        public static List<string> Servers { get; set; } = new List<string>();
        /// <summary>The second set of servers ("host:port"), for GetStunInfoList5780.</summary>
        public static List<string> Servers5780 { get; set; } = new List<string>();

        private const uint MagicCookie = 0x2112A442;
        private static int isStart = 0;

        /// <summary>
        /// Starts once per process: as soon as the backend has given servers, one probe learns the
        /// public IPv4 endpoint and logs it.
        /// </summary>
        public static void Start()
        {
            if (Interlocked.Exchange(ref isStart, 1) == 1)
                return;
            Task.Run(async () =>
            {
                // Servers arrive with the BackUDP registration answer; wait up to a minute for it.
                for (int i = 0; i < 120 && Servers.Count == 0; i++)
                    await Task.Delay(500);
                var list = await new StunClient().GetStunInfoList();
                FlashLogger.Info($"stun start {list.Count} {list.FirstOrDefault()?.PublicEndPoint}");
            });
        }

        public Task<List<StunInfo>> GetStunInfoList(bool ipv6 = false)
        {
            return Probe(Servers, ipv6);
        }

        public Task<List<StunInfo>> GetStunInfoList5780()
        {
            return Probe(Servers5780, false);
        }

        /// <summary>
        /// One binding request per server of the wanted address family, all at once; the results
        /// keep the order of the server list and leave out servers that did not answer.
        /// </summary>
        private static async Task<List<StunInfo>> Probe(List<string> servers, bool ipv6)
        {
            var family = ipv6 ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork;
            var tasks = servers.ToList().Select(async server =>
            {
                try
                {
                    var endPoint = await Resolve(server, family);
                    return endPoint == null ? null : await Binding(endPoint);
                }
                catch (Exception ex)
                {
                    FlashLogger.Error($"stun {server} {ex.Message}");
                    return null;
                }
            }).ToList();
            var results = await Task.WhenAll(tasks);
            return results.Where(x => x != null).ToList();
        }

        private static async Task<IPEndPoint> Resolve(string server, AddressFamily family)
        {
            int colon = server.LastIndexOf(':');
            if (colon <= 0 || !int.TryParse(server[(colon + 1)..], out int port))
                return null;
            string host = server[..colon].Trim('[', ']');
            IPAddress[] addresses = IPAddress.TryParse(host, out var ip) ? new[] { ip } : await Dns.GetHostAddressesAsync(host);
            var address = addresses.FirstOrDefault(x => x.AddressFamily == family);
            return address == null ? null : new IPEndPoint(address, port);
        }

        /// <summary>
        /// Sends a binding request, resending after 500, 1000 and 2000 ms, and reads the
        /// XOR-MAPPED-ADDRESS (or MAPPED-ADDRESS) of the matching success response.
        /// </summary>
        private static async Task<StunInfo> Binding(IPEndPoint server)
        {
            using var socket = new Socket(server.AddressFamily, SocketType.Dgram, ProtocolType.Udp);
            socket.Bind(new IPEndPoint(server.AddressFamily == AddressFamily.InterNetworkV6 ? IPAddress.IPv6Any : IPAddress.Any, 0));
            // Connecting a UDP socket sends nothing; it fixes the local address used towards the
            // server, which the caller binds again.
            socket.Connect(server);
            var local = (IPEndPoint)socket.LocalEndPoint;

            byte[] request = new byte[20];
            request[1] = 0x01; // Binding request, no attributes
            WriteUInt32(request, 4, MagicCookie);
            byte[] transaction = RandomNumberGenerator.GetBytes(12);
            transaction.CopyTo(request, 8);

            byte[] buffer = new byte[1024];
            foreach (int wait in new[] { 500, 1000, 2000 })
            {
                await socket.SendAsync(request, SocketFlags.None);
                using var cts = new CancellationTokenSource(wait);
                try
                {
                    while (true)
                    {
                        int n = await socket.ReceiveAsync(buffer, SocketFlags.None, cts.Token);
                        var mapped = Parse(buffer, n, transaction);
                        if (mapped != null)
                            return new StunInfo { LocalEndPoint = local, PublicEndPoint = mapped };
                    }
                }
                catch (OperationCanceledException)
                {
                }
                catch (SocketException)
                {
                    // ICMP unreachable: try again after the wait.
                    await Task.Delay(wait);
                }
            }
            return null;
        }

        private static IPEndPoint Parse(byte[] b, int n, byte[] transaction)
        {
            if (n < 20 || b[0] != 0x01 || b[1] != 0x01 || ReadUInt32(b, 4) != MagicCookie)
                return null;
            for (int i = 0; i < 12; i++)
                if (b[8 + i] != transaction[i])
                    return null;
            int end = Math.Min(n, 20 + (b[2] << 8 | b[3]));
            IPEndPoint plain = null;
            for (int pos = 20; pos + 4 <= end;)
            {
                int type = b[pos] << 8 | b[pos + 1];
                int len = b[pos + 2] << 8 | b[pos + 3];
                int value = pos + 4;
                if (value + len > end)
                    break;
                if ((type == 0x0020 || type == 0x0001) && len >= 8)
                {
                    bool xor = type == 0x0020;
                    int family = b[value + 1];
                    int port = b[value + 2] << 8 | b[value + 3];
                    byte[] addr = new byte[family == 0x02 ? 16 : 4];
                    if (len >= 4 + addr.Length)
                    {
                        Array.Copy(b, value + 4, addr, 0, addr.Length);
                        if (xor)
                        {
                            port ^= (int)(MagicCookie >> 16);
                            // The address is XORed with the cookie, then (IPv6) the transaction id.
                            byte[] key = new byte[16];
                            WriteUInt32(key, 0, MagicCookie);
                            transaction.CopyTo(key, 4);
                            for (int i = 0; i < addr.Length; i++)
                                addr[i] ^= key[i];
                        }
                        var endPoint = new IPEndPoint(new IPAddress(addr), port);
                        if (xor)
                            return endPoint;
                        plain ??= endPoint;
                    }
                }
                pos = value + (len + 3) / 4 * 4;
            }
            return plain;
        }

        private static void WriteUInt32(byte[] b, int offset, uint v)
        {
            b[offset] = (byte)(v >> 24);
            b[offset + 1] = (byte)(v >> 16);
            b[offset + 2] = (byte)(v >> 8);
            b[offset + 3] = (byte)v;
        }

        private static uint ReadUInt32(byte[] b, int offset)
        {
            return (uint)(b[offset] << 24 | b[offset + 1] << 16 | b[offset + 2] << 8 | b[offset + 3]);
        }

        /// <summary>One probe: the local endpoint used and the public endpoint the server saw.</summary>
        public class StunInfo
        {
            public IPEndPoint LocalEndPoint { get; set; }
            public IPEndPoint PublicEndPoint { get; set; }
        }

        /// <summary>A public endpoint as exchanged with the peer through the relay.</summary>
        public class UploadStunInfo
        {
            public string RemoteIp { get; set; }
            public int RemotePort { get; set; }
            /// <summary>1-based position in the sender's list; picks the hole type.</summary>
            public int Sort { get; set; }
            public bool isStop { get; set; }
        }
    }
}
