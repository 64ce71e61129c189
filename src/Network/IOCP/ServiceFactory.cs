/*
 * Keeps a small pool of TCP packet servers that are already listening, so callers rarely wait for
 * setup. Start runs a background loop that creates servers and adds them to a bounded queue.
 * GetService takes one, waiting up to one second before building a fresh server directly.
 * CreateGetService binds each server to a port from PortHelper on every IPv4 interface and retries
 * on any failure.
 */
using ValdeTec.Tcp;
using ValdeTec.Tcp.Server;
using TcpConfiguration = ValdeTec.Tcp.TcpConfiguration;
using ValdeTec.Tools;
using System.Collections.Concurrent;
using System.Net;

namespace ValdeTec.Network.IOCP;

public class ServiceFactory
{
    /// <summary>
    /// A capacity of 5 makes Add in the Start loop block once five servers are waiting, which
    /// pauses creation until GetService removes one.
    /// </summary>
    private static BlockingCollection<TcpSocketSaeaServer> _queue = new BlockingCollection<TcpSocketSaeaServer>(5);
    private static Object lockobj = new Object();
    public static void Start()
    {
        Task.Run(() =>
        {
            // IsCompleted becomes true only after CompleteAdding on an empty queue. This class
            // never calls CompleteAdding, so the loop keeps running.
            while (!_queue.IsCompleted)
            {
                var server = CreateGetService();
                if (server != null)
                {
                    _queue.Add(server);
                }
                Thread.Sleep(10);
            }
        });
    }
    public static TcpSocketSaeaServer GetService()
    {
        // The lock serialises callers, so a second caller waits while the first spends up to one
        // second on TryTake plus any fallback creation.
        lock (lockobj)
        {
            if (_queue.TryTake(out var tcp, 1000))
            {
                return tcp;
            }
            return CreateGetService();
        }

    }

    public static TcpSocketSaeaServer CreateGetService()
    {
        // Any exception, such as the chosen port being taken before Listen, is swallowed and
        // retried with a newly chosen port. The method therefore only returns a listening server
        // and does not return while every attempt fails.
        while (true)
        {
            try
            {
                var port = PortHelper.GetUnUsePort();
                var tcpConfig = new TcpConfiguration.TcpSocketSaeaServerConfiguration();
                var server = TcpSocketsFactory.CreateServerAgent(TcpSocketSaeaSessionType.Packet, tcpConfig, AppService.OnNotify);
                server.Listen(new IPEndPoint(IPAddress.Parse("0.0.0.0"), port));
                return server;
            }
            catch
            {
                continue;
            }

        }
    }
}
