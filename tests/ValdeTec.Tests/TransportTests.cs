using System.Buffers.Binary;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using AdvancedSharpAdbClient;
using ValdeTec.Api.Network;
using ValdeTec.Network;
using ValdeTec.Network.IOCP;
using ValdeTec.Network.UDPSDK;
using ValdeTec.ProtoBuf;
using ValdeTec.Tools;
using ValdeTec.UIHandle;
using Xunit;

namespace ValdeTec.Tests;

/// <summary>
/// The program's links: the phone agent's TCP server, the peer link and the share relay,
/// the adb server path. Everything stays on loopback; no STUN or UPnP is started.
/// In the "Program" collection: the relay client, the share tables and the adb port are static.
/// </summary>
[Collection("Program")]
public class TransportTests
{
    private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(15);

    private static byte[] Frame(byte[] body)
    {
        var packet = new byte[4 + body.Length];
        BinaryPrimitives.WriteInt32BigEndian(packet, body.Length);
        body.CopyTo(packet, 4);
        return packet;
    }

    /// <summary>An agent as the phone app is: one byte, then the 76-byte hello sent in two parts (50 + 26).</summary>
    private static async Task<TcpClient> ConnectAgent(int port, string name, int codeId, int width, int height)
    {
        var agent = new TcpClient { NoDelay = true };
        await agent.ConnectAsync("127.0.0.1", port);
        var hello = new byte[76];
        Encoding.UTF8.GetBytes(name).CopyTo(hello, 0);
        BinaryPrimitives.WriteInt32BigEndian(hello.AsSpan(64), codeId);
        BinaryPrimitives.WriteInt32BigEndian(hello.AsSpan(68), width);
        BinaryPrimitives.WriteInt32BigEndian(hello.AsSpan(72), height);
        var stream = agent.GetStream();
        await stream.WriteAsync(new byte[] { 1 });
        await stream.WriteAsync(hello.AsMemory(0, 50));
        await Task.Delay(100);
        await stream.WriteAsync(hello.AsMemory(50));
        return agent;
    }

    private static async Task Until(Func<bool> condition)
    {
        var end = DateTime.UtcNow + Timeout;
        while (!condition())
        {
            Assert.True(DateTime.UtcNow < end, "timed out");
            await Task.Delay(50);
        }
    }

    // The agent is known by its hello name (UTF-8) and size, its packet is delivered whole
    // (even when it arrives in parts), and a packet sent to it arrives framed.
    [Fact]
    public async Task AgentIsSeenWithItsHelloAndPacketsCrossBothWays()
    {
        var service = new AppService();
        service.Start();
        try
        {
            var received = new TaskCompletionSource<(string, byte[])>(TaskCreationOptions.RunContinuationsAsynchronously);
            service.DataReceived += (serial, body) => received.TrySetResult((serial, body));
            using var agent = await ConnectAgent(service.Port, "R58M-手机1", 7, 1080, 2400);
            var stream = agent.GetStream();
            var packet = Frame(Encoding.UTF8.GetBytes("{\"cmd\":\"clipboard\",\"text\":\"hello\"}"));
            await stream.WriteAsync(packet.AsMemory(0, 10));
            await Task.Delay(100);
            await stream.WriteAsync(packet.AsMemory(10));

            var (serial, data) = await received.Task.WaitAsync(Timeout);
            Assert.Equal("R58M-手机1", serial);
            Assert.Equal(packet[4..], data);
            Assert.True(service.TcpSocketSaeaSessions.ContainsKey("R58M-手机1"));
            var info = service.WebSocketClientSessions["R58M-手机1"];
            Assert.Equal((7, 1080, 2400), (info.CodeId, info.Width, info.Height));

            var reply = Encoding.UTF8.GetBytes("ok");
            Assert.True(service.Send("R58M-手机1", reply));
            var back = new byte[4 + reply.Length];
            await stream.ReadExactlyAsync(back).AsTask().WaitAsync(Timeout);
            Assert.Equal(Frame(reply), back);
            Assert.False(service.Send("not-connected", reply));
        }
        finally
        {
            service.Stop();
        }
    }

    // An empty packet (length 0) is a whole packet too; the agent stays and its next packet arrives.
    [Fact]
    public async Task EmptyPacketKeepsTheAgentSession()
    {
        var service = new AppService();
        service.Start();
        try
        {
            var bodies = new List<byte[]>();
            service.DataReceived += (serial, body) => { lock (bodies) bodies.Add(body); };
            using var agent = await ConnectAgent(service.Port, "empty", 2, 720, 1280);
            var body = Encoding.UTF8.GetBytes("{\"cmd\":\"ping\"}");
            await agent.GetStream().WriteAsync(Frame(Array.Empty<byte>()).Concat(Frame(body)).ToArray());

            await Until(() => { lock (bodies) return bodies.Count == 2; });
            Assert.Empty(bodies[0]);
            Assert.Equal(body, bodies[1]);
            Assert.True(service.TcpSocketSaeaSessions.ContainsKey("empty"));
        }
        finally
        {
            service.Stop();
        }
    }

    // Error path: a length over 10 MB closes the session and the agent is forgotten.
    [Fact]
    public async Task OversizeLengthClosesTheAgentSession()
    {
        var service = new AppService();
        service.Start();
        try
        {
            using var agent = await ConnectAgent(service.Port, "oversize", 1, 720, 1280);
            await Until(() => service.TcpSocketSaeaSessions.ContainsKey("oversize"));
            var head = new byte[4];
            BinaryPrimitives.WriteInt32BigEndian(head, 10485761);
            await agent.GetStream().WriteAsync(head);

            int read;
            try
            {
                read = await agent.GetStream().ReadAsync(new byte[1]).AsTask().WaitAsync(Timeout);
            }
            catch (IOException)
            {
                read = 0;
            }
            Assert.Equal(0, read);
            await Until(() => !service.TcpSocketSaeaSessions.ContainsKey("oversize"));
            Assert.False(service.WebSocketClientSessions.ContainsKey("oversize"));
        }
        finally
        {
            service.Stop();
        }
    }

    // Two peer links from UDPFactory, set up as BackWebSocket's LAN attempt does (one side
    // listens on its port, the other connects to it), carry a CMD-framed protobuf message both
    // ways. (ShareService.Recieve, which takes the frames in the program, loads WPF types on this
    // machine, so the frames are read here by OnRecieveHandle itself.)
    [Fact]
    public async Task PeerLinksCarryCmdFramedProtobufMessages()
    {
        int portA = PortHelper.GetUnUsePort(), portB = PortHelper.GetUnUsePort();
        IUDPClient a = UDPFactory.GetUDPClient(), b = UDPFactory.GetUDPClient();
        var listen = Task.Run(() => a.Connect(false, false, true, "127.0.0.1", "127.0.0.1", portA, portB, "idA", "idB"));
        var connect = Task.Run(() => b.Connect(false, true, true, "127.0.0.1", "127.0.0.1", portB, portA, "idB", "idA"));
        try
        {
            Assert.True(await connect.WaitAsync(Timeout));
            Assert.True(await listen.WaitAsync(Timeout));
            Assert.True(a.GetIsRun() && b.GetIsRun());

            var atA = new TaskCompletionSource<MessageBuffer>(TaskCreationOptions.RunContinuationsAsynchronously);
            var atB = new TaskCompletionSource<MessageBuffer>(TaskCreationOptions.RunContinuationsAsynchronously);
            a.OnRecieveHandle = m => atA.TrySetResult(m);
            b.OnRecieveHandle = m => atB.TrySetResult(m);
            b.Write(CMD.BasisOperate, new BasisOperate { DeviceIdStr = "R58M1,R58M2", Type = 3 });
            a.WriteNow(CMD.CurrentAppInfoRespon, new CurrentAppInfoRespon { Guid = "g1", Context = "[]" });

            var toA = await atA.Task.WaitAsync(Timeout);
            Assert.Equal(CMD.BasisOperate, toA.CMD);
            var operate = BasisOperate.Parser.ParseFrom(toA.Buffer);
            Assert.Equal(("R58M1,R58M2", 3), (operate.DeviceIdStr, operate.Type));
            var toB = await atB.Task.WaitAsync(Timeout);
            Assert.Equal(CMD.CurrentAppInfoRespon, toB.CMD);
            Assert.Equal("g1", CurrentAppInfoRespon.Parser.ParseFrom(toB.Buffer).Guid);
        }
        finally
        {
            a.Stop();
            b.Stop();
        }
        Assert.False(a.GetIsRun());
    }

    // The share notices go through the relay stand-in. SwitchWebSocket is one static client,
    // so the program's own client is one end and a plain WebSocket speaking the program's
    // ToData/FromData types is the other. GetWSURL keeps an address under 120 s old, so the
    // address the passport call would give is set directly (no MApiHttpClient state needed).
    [Fact]
    public async Task ShareNoticesCrossTheRelayBothWays()
    {
        using var backend = new Backend.BackendServer(0).Start();
        SwitchWebSocket.WSURL = backend.RelayUrl + "?ip=127.0.0.1&mask=255.0.0.0";
        using var peer = new ClientWebSocket();
        await peer.ConnectAsync(new Uri(backend.RelayUrl + "?ip=127.0.0.1&mask=&email=peer@example.test&hostname=peer-host"), default);
        var shareId = Guid.NewGuid().ToString();
        var session = new BackWebSocket(shareId);
        try
        {
            Assert.True(await SwitchWebSocket.Start());
            await Until(() => backend.Relay.Count == 2);

            // The sharer stops: the notice reaches this copy's session for that share, which ends.
            var stop = new SwitchWebSocket.ToData
            {
                to = UILogin.Instance.getMyEmail() ?? "",
                hostname = Computer.Instance.HostName,
                command = SwitchWebSocket.MyFromDataContentType.sendStop.ToString(),
                content = JsonHelper.ToJson(new SwitchWebSocket.MyFromDataContent { myFromDataContentType = SwitchWebSocket.MyFromDataContentType.sendStop, shareId = shareId }),
            };
            await peer.SendAsync(Encoding.UTF8.GetBytes(JsonHelper.ToJson(stop)), WebSocketMessageType.Text, true, default);
            await Until(() => !BackWebSocket.BackWebSocketDic.ContainsKey(shareId));

            // This copy accepts a share, addressed as SendNoticeConfimAndP2P does.
            Assert.True(await SwitchWebSocket.SendData(JsonHelper.ToJson(new SwitchWebSocket.ToData
            {
                to = "peer@example.test",
                hostname = "peer-host",
                command = SwitchWebSocket.MyFromDataContentType.noticeConfirmRequest.ToString(),
                content = JsonHelper.ToJson(new SwitchWebSocket.MyFromDataContent { myFromDataContentType = SwitchWebSocket.MyFromDataContentType.noticeConfirmRequest, shareId = shareId, beshareIPV4Port = 4321 }),
            })));
            var buffer = new byte[16 * 1024];
            var result = await peer.ReceiveAsync(buffer, default).WaitAsync(Timeout);
            var from = JsonHelper.ToObject<SwitchWebSocket.FromData>(Encoding.UTF8.GetString(buffer, 0, result.Count));
            Assert.Equal(1, from.isLan);
            var content = JsonHelper.ToObject<SwitchWebSocket.MyFromDataContent>(from.content);
            Assert.Equal(SwitchWebSocket.MyFromDataContentType.noticeConfirmRequest, content.myFromDataContentType);
            Assert.Equal((shareId, 4321), (content.shareId, content.beshareIPV4Port));
        }
        finally
        {
            session.Stop();
            await SwitchWebSocket.Stop();
        }
    }

    // An adb server started as StartADBTask starts it, on its own port, lists no devices
    // through ADBFactory, and a connect to a closed port comes back as a refusal, which the
    // program (beginScanner, changeOtg) does not count as "connected".
    [Fact]
    public void AdbServerListsDevicesAndReportsARefusedConnect()
    {
        int oldPort = AdbClient.AdbServerPort;
        int port = PortHelper.GetUnUsePort();
        AdbClient.AdbServerPort = port;
        try
        {
            // MainWindow.ADBPath (tools\adb.exe) does not exist here: the adb on PATH is used.
            new AdbServer().StartServer(AdbClient.AdbServerPort, Path.Combine(Path.GetTempPath(), "tools", "adb.exe"), restartServerIfNewer: true, false);
            Assert.Empty(ADBFactory.GetAdbClient().GetDevices());

            string reply = ADBFactory.ConnectDevice($"127.0.0.1:{PortHelper.GetUnUsePort()}");
            Assert.DoesNotContain("connected", reply);
            Assert.Contains("refused", reply, StringComparison.OrdinalIgnoreCase);
        }
        finally
        {
            try
            {
                ADBFactory.GetAdbClient().KillAdb();
            }
            catch (Exception)
            {
            }
            ADBFactory.RemoveAdbClient(port);
            AdbClient.AdbServerPort = oldPort;
        }
    }
}
