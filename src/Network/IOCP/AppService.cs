using System.Buffers.Binary;
using System.Collections.Concurrent;
using ValdeTec.Tcp;
using ValdeTec.Tcp.Server;
using ValdeTec.Tools;

namespace ValdeTec.Network.IOCP;

/// <summary>
/// The PC side of the phone agent's TCP link (MainWindow.AppService). The agent app on the phone
/// connects to Port, sends one byte, a 76-byte hello whose name is the phone's real serial, then
/// [int32 big-endian length][body] packets. Connected agents are kept by real serial.
/// </summary>
public class AppService
{
    /// <summary>
    /// The service that receives the notifications of the servers ServiceFactory creates.
    /// </summary>
    private static AppService current;

    /// <summary>Connected agents by real serial.</summary>
    public ConcurrentDictionary<string, TcpSocketSaeaSession> TcpSocketSaeaSessions { get; } = new ConcurrentDictionary<string, TcpSocketSaeaSession>();

    /// <summary>What each connected agent said in its hello, by real serial (shown to the UI as JSON).</summary>
    public ConcurrentDictionary<string, AgentInfo> WebSocketClientSessions { get; } = new ConcurrentDictionary<string, AgentInfo>();

    /// <summary>A whole packet body from the agent of this real serial.</summary>
    public event Action<string, byte[]> DataReceived;

    private TcpSocketSaeaServer server;

    /// <summary>The port the agents connect to; 0 before Start.</summary>
    public int Port => server?.LocalEndPoint?.Port ?? 0;

    /// <summary>
    /// Starts listening (once) on a server from ServiceFactory.
    /// </summary>
    public void Start()
    {
        lock (this)
        {
            if (server != null)
                return;
            current = this;
            ServiceFactory.Start();
            server = ServiceFactory.GetService();
            FlashLogger.Info($"AppService listen {Port}");
        }
    }

    public void Stop()
    {
        lock (this)
        {
            server?.Shutdown();
            server = null;
        }
        foreach (var session in TcpSocketSaeaSessions.Values)
            session.Close(true);
    }

    /// <summary>
    /// Sends one packet, length-framed, to the agent of this real serial; false when it is not
    /// connected.
    /// </summary>
    public bool Send(string realSerial, byte[] body)
    {
        if (!TcpSocketSaeaSessions.TryGetValue(realSerial, out var session) || session.State != TcpSocketConnectionState.Connected)
            return false;
        byte[] packet = new byte[4 + body.Length];
        BinaryPrimitives.WriteInt32BigEndian(packet, body.Length);
        body.CopyTo(packet, 4);
        session.SendAsync(packet);
        return true;
    }

    /// <summary>
    /// Completion callback of the agent servers.
    /// </summary>
    public static void OnNotify(TcpSocketCompletionNotify notify, TcpSocketSaeaSession session)
    {
        current?.Handle(notify, session);
    }

    private void Handle(TcpSocketCompletionNotify notify, TcpSocketSaeaSession session)
    {
        switch (notify)
        {
            case TcpSocketCompletionNotify.OnBeginConnected:
                {
                    var key = session.DeviceName ?? "";
                    session.AppTokens = new object[] { key };
                    TcpSocketSaeaSessions.AddOrUpdate(key, session, (k, old) =>
                    {
                        // A reconnecting agent replaces its old connection.
                        if (old != session)
                            old.Close(false);
                        return session;
                    });
                    WebSocketClientSessions[key] = new AgentInfo
                    {
                        DeviceName = key,
                        CodeId = session.CodeId,
                        Width = session.Width,
                        Height = session.Height,
                        StartTime = session.StartTime,
                    };
                    FlashLogger.Info($"AppService agent {key} {session.CodeId} {session.Width}x{session.Height}");
                    break;
                }
            case TcpSocketCompletionNotify.OnDataReceived:
                {
                    if (session.AppTokens?.FirstOrDefault() is string key)
                        DataReceived?.Invoke(key, session.CompletedBuffer);
                    break;
                }
            case TcpSocketCompletionNotify.OnClosed:
            case TcpSocketCompletionNotify.FirstConnectFail:
                {
                    if (session.AppTokens?.FirstOrDefault() is string key)
                    {
                        if (TcpSocketSaeaSessions.TryRemove(new KeyValuePair<string, TcpSocketSaeaSession>(key, session)))
                            WebSocketClientSessions.TryRemove(key, out _);
                    }
                    break;
                }
        }
    }

    public class AgentInfo
    {
        public string DeviceName { get; set; }
        public int CodeId { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public DateTime StartTime { get; set; }
    }
}
