// Stand-in for the vendor's backend UDP link (the share server that the program's BackUDP speaks
// to), written for ValdeTec, on loopback. A datagram is [int32 command, little-endian][protobuf
// StringValue holding a JSON message {guid, email, hostName, data}]. Register keeps the sender's
// endpoint under (email, hostName); a machine not heard from for 30 s is offline. Every request
// is answered with its own command and guid; NoticeShareed and FindTarIsOnlineAndConnect are also
// forwarded to the target machine under a new guid. No STUN server is named.
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using Google.Protobuf;
using Google.Protobuf.WellKnownTypes;

namespace Backend;

public sealed class ShareLink : IDisposable
{
    private enum Command { Register = 1, NoticeShareed = 2, FindTarIsOnline = 3, FindTarIsOnlineList = 4, FindTarIsOnlineAndConnect = 5 }

    private sealed class Message
    {
        public string guid { get; set; }
        public string email { get; set; }
        public string hostName { get; set; }
        public string data { get; set; }
    }

    private sealed record Machine(IPEndPoint EndPoint, DateTime LastSeen);

    private static readonly TimeSpan OnlineFor = TimeSpan.FromSeconds(30);
    private readonly UdpClient socket = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
    private readonly ConcurrentDictionary<(string Email, string HostName), Machine> machines = new();

    public int Port => ((IPEndPoint)socket.Client.LocalEndPoint).Port;

    public ShareLink Start()
    {
        _ = Receive();
        return this;
    }

    public void Dispose() => socket.Dispose();

    private async Task Receive()
    {
        while (true)
        {
            UdpReceiveResult result;
            try
            {
                result = await socket.ReceiveAsync();
            }
            catch (SocketException)
            {
                // A machine that has gone answers with "port unreachable"; keep listening.
                continue;
            }
            catch (ObjectDisposedException)
            {
                return;
            }
            try
            {
                Handle(result.Buffer, result.RemoteEndPoint);
            }
            catch (Exception ex) when (ex is InvalidProtocolBufferException || ex is JsonException)
            {
            }
        }
    }

    private void Handle(byte[] buffer, IPEndPoint from)
    {
        if (buffer.Length < 4)
            return;
        var command = (Command)BitConverter.ToInt32(buffer, 0);
        var message = JsonSerializer.Deserialize<Message>(StringValue.Parser.ParseFrom(buffer, 4, buffer.Length - 4).Value);
        if (message == null)
            return;
        string email = message.email ?? "", hostName = message.hostName ?? "";
        var online = machines.Where(x => DateTime.UtcNow - x.Value.LastSeen < OnlineFor).ToList();
        // The target: the machine of that e-mail under that host name, or its latest one when no host name is given.
        var target = online.Where(x => x.Key.Email == email && (hostName == "" || x.Key.HostName == hostName)).OrderByDescending(x => x.Value.LastSeen).FirstOrDefault().Value;
        string answer = "";
        switch (command)
        {
            case Command.Register:
                machines[(email, hostName)] = new Machine(from, DateTime.UtcNow);
                answer = JsonSerializer.Serialize(new { stun = Array.Empty<string>(), stun5780 = Array.Empty<string>() });
                break;
            case Command.FindTarIsOnline:
                answer = Online(target);
                break;
            case Command.FindTarIsOnlineList:
                // The asking machine's account: its other machines.
                answer = JsonSerializer.Serialize(online.Where(x => x.Key.Email == email && x.Key.HostName != hostName).Select(x => new { hostname = x.Key.HostName, isHome = "0" }));
                break;
            case Command.NoticeShareed:
                if (target != null)
                    Send(target.EndPoint, command, Guid.NewGuid().ToString(), email, hostName, message.data);
                break;
            case Command.FindTarIsOnlineAndConnect:
                // The target is told which machine asks.
                var asker = online.FirstOrDefault(x => x.Value.EndPoint.Equals(from)).Key;
                if (target != null && asker.Email != null)
                    Send(target.EndPoint, command, Guid.NewGuid().ToString(), asker.Email, asker.HostName, "");
                answer = Online(target);
                break;
            default:
                return;
        }
        Send(from, command, message.guid, email, hostName, answer);
    }

    /// <summary>The program's FindTarIsOnlineModel; where the machine is is not known here.</summary>
    private static string Online(Machine machine) =>
        JsonSerializer.Serialize(new { IsOnLine = machine != null, IsHome = false, ip = machine?.EndPoint.Address.ToString(), isCheckIsHome = false });

    private void Send(IPEndPoint to, Command command, string guid, string email, string hostName, string data)
    {
        byte[] body = new StringValue { Value = JsonSerializer.Serialize(new Message { guid = guid, email = email, hostName = hostName, data = data }) }.ToByteArray();
        byte[] datagram = new byte[4 + body.Length];
        BitConverter.GetBytes((int)command).CopyTo(datagram, 0);
        body.CopyTo(datagram, 4);
        try
        {
            socket.Send(datagram, datagram.Length, to);
        }
        catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException)
        {
        }
    }
}
