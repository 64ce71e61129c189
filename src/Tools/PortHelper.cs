using System.Diagnostics;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace ValdeTec.Tools
{
    /// <summary>
    /// 端口工具：占用检查、空闲端口、端口与进程的对应（netstat -ano）
    /// </summary>
    public static class PortHelper
    {
        /// <summary>
        /// 端口是否已被本机的 TCP 监听、TCP 连接或 UDP 监听占用
        /// </summary>
        public static bool CheckPortInUse(int port)
        {
            IPGlobalProperties properties = IPGlobalProperties.GetIPGlobalProperties();
            // Any local use counts: TCP and UDP listeners, and the local side of TCP connections.
            return properties.GetActiveTcpListeners().Any(x => x.Port == port)
                || properties.GetActiveUdpListeners().Any(x => x.Port == port)
                || properties.GetActiveTcpConnections().Any(x => x.LocalEndPoint.Port == port);
        }

        /// <summary>
        /// 取一个 TCP 和 UDP 都未被占用的端口（由系统分配）
        /// </summary>
        public static int GetUnUsePort()
        {
            while (true)
            {
                // Port 0 lets the system pick a free TCP port; it is released at once, then
                // checked again against UDP and connections, retrying until one passes.
                TcpListener listener = new TcpListener(IPAddress.Any, 0);
                listener.Start();
                int port = ((IPEndPoint)listener.LocalEndpoint).Port;
                listener.Stop();
                if (!CheckPortInUse(port))
                {
                    return port;
                }
            }
        }

        /// <summary>
        /// 通过传入的 cmd 进程执行 netstat -ano，返回监听该端口的进程 id
        /// </summary>
        public static List<int> GetPidByPort(Process p, int port)
        {
            // Distinct because IPv4 and IPv6 rows of one listener report the same pid; entries
            // with pid 0 are dropped.
            return Netstat(p).Where(x => x.localPort == port && x.isListen && x.pid > 0).Select(x => x.pid).Distinct().ToList();
        }

        /// <summary>
        /// 进程占用的本地端口
        /// </summary>
        public static List<int> GetProcessPorts(string pid)
        {
            if (!int.TryParse(pid, out int id))
            {
                return new List<int>();
            }
            // Every row of the pid counts, listening or not.
            return Netstat(NewCmd()).Where(x => x.pid == id).Select(x => x.localPort).Distinct().ToList();
        }

        /// <summary>
        /// 结束监听该端口的进程（不含本进程）；isWait 为 true 时等待其退出（最多 2 秒）
        /// </summary>
        public static void StopProcess(int port, bool isWait = false)
        {
            // The own pid is skipped so freeing a port never ends this program.
            int currentId = Process.GetCurrentProcess().Id;
            foreach (int pid in GetPidByPort(NewCmd(), port))
            {
                if (pid == currentId)
                {
                    continue;
                }
                try
                {
                    Process proc = Process.GetProcessById(pid);
                    proc.Kill();
                    if (isWait)
                    {
                        // Waits up to 2000 ms per process; a timeout is not reported.
                        proc.WaitForExit(2000);
                    }
                }
                catch (Exception ex)
                {
                    FlashLogger.Error($"StopProcess {port} {pid} " + ex.Message, ex);
                }
            }
        }

        private static Process NewCmd()
        {
            return new Process()
            {
                StartInfo = new ProcessStartInfo()
                {
                    FileName = "cmd.exe",
                    UseShellExecute = false,
                    RedirectStandardError = true,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true,
                }
            };
        }

        /// <summary>
        /// netstat -ano 的每一行：协议 本地地址 [远程地址] [状态] PID（UDP 行没有状态）
        /// </summary>
        private static List<(int localPort, bool isListen, int pid)> Netstat(Process p)
        {
            var list = new List<(int localPort, bool isListen, int pid)>();
            p.Start();
            // Commands are written to cmd's input, then exit, so ReadToEnd returns once cmd
            // closes.
            p.StandardInput.WriteLine("netstat -ano");
            p.StandardInput.WriteLine("exit");
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            p.Close();
            foreach (string line in output.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length < 4 || (parts[0] != "TCP" && parts[0] != "UDP"))
                {
                    continue;
                }
                // The port follows the last colon, which also holds for IPv6 forms such as
                // [::]:135.
                int colon = parts[1].LastIndexOf(':');
                if (colon < 0 || !int.TryParse(parts[1].Substring(colon + 1), out int localPort)
                    || !int.TryParse(parts[parts.Length - 1], out int pid))
                {
                    continue;
                }
                // The state word is translated on some Windows languages; a listening socket has no
                // foreign address.
                bool isListen = parts[0] == "UDP" || parts.Length >= 5 && (parts[2] == "0.0.0.0:0" || parts[2] == "[::]:0");
                // UDP rows have no connection, so every UDP row counts as listening.
                list.Add((localPort, isListen, pid));
            }
            return list;
        }
    }
}
