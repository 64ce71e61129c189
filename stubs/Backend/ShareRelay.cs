// Stand-in for the vendor's share relay, written for ValdeTec. Each copy of the program keeps
// one WebSocket open on /switch?ip=&mask=&email=&hostname= and is known by (email, hostname).
// A text frame ToData {to, command, hostname, content} goes to the copy known as (to, hostname)
// as FromData {content, isLan}; isLan is 1 when both copies are on loopback. A frame for a copy
// that is not connected is dropped.
using System.Collections.Concurrent;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;

namespace Backend;

public sealed class ShareRelay
{
    private sealed class Peer
    {
        public WebSocket Socket;
        public IPAddress Address;
        public readonly SemaphoreSlim SendLock = new SemaphoreSlim(1, 1);
    }

    private sealed class ToData
    {
        public string to { get; set; }
        public string command { get; set; }
        public string hostname { get; set; }
        public string content { get; set; }
    }

    private sealed class FromData
    {
        public string content { get; set; }
        public int isLan { get; set; }
    }

    private readonly ConcurrentDictionary<(string Email, string HostName), Peer> peers = new();

    /// <summary>How many copies of the program are connected.</summary>
    public int Count => peers.Count;

    /// <summary>Serves one connected copy until its socket closes; a newer connection under the same name replaces it.</summary>
    internal async Task Run(WebSocket socket, IPAddress address, string email, string hostName, CancellationToken stop)
    {
        var key = (email, hostName);
        var peer = new Peer { Socket = socket, Address = address };
        peers[key] = peer;
        try
        {
            byte[] buffer = new byte[16 * 1024];
            using var message = new MemoryStream();
            while (socket.State == WebSocketState.Open)
            {
                WebSocketReceiveResult result = await socket.ReceiveAsync(buffer, stop);
                if (result.MessageType == WebSocketMessageType.Close)
                {
                    await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", stop);
                    break;
                }
                message.Write(buffer, 0, result.Count);
                if (!result.EndOfMessage)
                    continue;
                if (result.MessageType == WebSocketMessageType.Text)
                    await Forward(peer, Encoding.UTF8.GetString(message.GetBuffer(), 0, (int)message.Length));
                message.SetLength(0);
            }
        }
        finally
        {
            peers.TryRemove(new KeyValuePair<(string, string), Peer>(key, peer));
            socket.Dispose();
        }
    }

    private async Task Forward(Peer from, string text)
    {
        ToData data;
        try
        {
            data = JsonSerializer.Deserialize<ToData>(text);
        }
        catch (JsonException)
        {
            return;
        }
        if (data == null || !peers.TryGetValue((data.to ?? "", data.hostname ?? ""), out Peer target))
            return;
        var reply = new FromData
        {
            content = data.content,
            isLan = IPAddress.IsLoopback(from.Address) && IPAddress.IsLoopback(target.Address) ? 1 : 0
        };
        byte[] bytes = JsonSerializer.SerializeToUtf8Bytes(reply);
        await target.SendLock.WaitAsync();
        try
        {
            await target.Socket.SendAsync(bytes, WebSocketMessageType.Text, true, CancellationToken.None);
        }
        catch (Exception ex) when (ex is WebSocketException || ex is ObjectDisposedException || ex is IOException)
        {
        }
        finally
        {
            target.SendLock.Release();
        }
    }
}
