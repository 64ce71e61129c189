// Stand-in for AdvancedSharpAdbClient (the fork with settable ports), written for ValdeTec:
// the client side of the adb host protocol (host:version, host:devices-l, host:connect, host:kill).
using System.Net;

namespace AdvancedSharpAdbClient
{
    public class AdbClient
    {
        public const int AdbServerPortDefult = 5037;

        /// <summary>The port of the adb server that new clients, servers and monitors use.</summary>
        public static int AdbServerPort { get; set; } = AdbServerPortDefult;

        /// <summary>The address the adb server listens on; null means loopback.</summary>
        public static IPAddress CurrentIPAddress { get; set; }

        private readonly IPEndPoint endPoint;

        public AdbClient() : this(new IPEndPoint(CurrentIPAddress ?? IPAddress.Loopback, AdbServerPort))
        {
        }

        public AdbClient(IPEndPoint endPoint)
        {
            this.endPoint = endPoint;
        }

        private AdbSocket Open()
        {
            return new AdbSocket(endPoint.Address.ToString(), endPoint.Port);
        }

        /// <summary>Sends one host request and returns the length-prefixed reply that follows OKAY.</summary>
        private string Query(string request)
        {
            using AdbSocket socket = Open();
            socket.SendAdbRequest(request);
            socket.ReadAdbResponse();
            return socket.ReadString();
        }

        /// <summary>The protocol version of the server (41 for adb 1.0.41).</summary>
        public int GetAdbVersion()
        {
            return Convert.ToInt32(Query("host:version"), 16);
        }

        public void KillAdb()
        {
            using AdbSocket socket = Open();
            socket.SendAdbRequest("host:kill");
            socket.ReadAdbResponse();
        }

        public List<DeviceData> GetDevices()
        {
            return DeviceData.ParseList(Query("host:devices-l"), endPoint.Port);
        }

        /// <summary>
        /// Asks the server to connect to a device over TCP and returns its reply text, for example
        /// "connected to 10.0.0.2:5555" or "failed to connect to '10.0.0.2:5555': Connection refused".
        /// </summary>
        public string Connect(DnsEndPoint endpoint)
        {
            return Query($"host:connect:{endpoint.Host}:{endpoint.Port}");
        }
    }
}
