/*
 * Caches one AdbClient per adb server port and connects network devices through the client of the
 * current port. A client is built on the first request for its port and stays cached until
 * RemoveAdbClient drops it; the next request then builds a new one.
 */
using System.Collections.Concurrent;
using System.Net;
using AdvancedSharpAdbClient;

namespace ValdeTec.Tools
{
    /// <summary>
    /// 每个 adb server 端口一个 AdbClient
    /// </summary>
    public static class ADBFactory
    {
        private static readonly ConcurrentDictionary<int, AdbClient> adbClientDic = new();

        /// <summary>
        /// 当前 adb server 端口（AdbClient.AdbServerPort）的客户端
        /// </summary>
        public static AdbClient GetAdbClient()
        {
            return GetAdbClient(AdbClient.AdbServerPort);
        }

        private static AdbClient GetAdbClient(int adbServerPort)
        {
            // CurrentIPAddress, or loopback when it is null, is read only when a port's client is
            // first built.
            return adbClientDic.GetOrAdd(adbServerPort, port => new AdbClient(new IPEndPoint(AdbClient.CurrentIPAddress ?? IPAddress.Loopback, port)));
        }

        /// <summary>
        /// adb server 重启或换端口后丢弃旧客户端
        /// </summary>
        public static void RemoveAdbClient(int adbServerPort)
        {
            adbClientDic.TryRemove(adbServerPort, out _);
        }

        /// <summary>
        /// adb connect host:port（无端口时用 5555），连到当前端口的 adb server
        /// </summary>
        public static string ConnectDevice(string address)
        {
            return ConnectDevice(address, AdbClient.AdbServerPort);
        }

        internal static string ConnectDevice(string address, int adbServerPort)
        {
            string host = address;
            int port = 5555;
            int colon = address.LastIndexOf(':');
            if (colon > 0 && int.TryParse(address.Substring(colon + 1), out int p))
            {
                host = address.Substring(0, colon);
                port = p;
            }
            return GetAdbClient(adbServerPort).Connect(new DnsEndPoint(host, port));
        }
    }
}
