// Stand-in for the vendor's API server (and host of its share relay and UDP link), written for ValdeTec.
// A minimal HTTP/1.1 server on 127.0.0.1 over TcpListener: POST /api takes the program's
// RequestMessage envelope (JSON body, or multipart with the envelope in the "data" part),
// GET /files/{id}/{part} serves uploaded backup files, GET /cloud/open answers that the cloud
// phone is not paid, and GET /switch upgrades to the relay.
using System.Collections.Concurrent;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;

namespace Backend;

public sealed partial class BackendServer : IDisposable
{
    private readonly TcpListener listener;
    private readonly ConcurrentDictionary<TcpClient, bool> connections = new();
    private readonly CancellationTokenSource stopping = new();

    public ShareRelay Relay { get; } = new ShareRelay();
    /// <summary>The backend UDP link; device.register names it as "udp".</summary>
    public ShareLink Link { get; } = new ShareLink();
    /// <summary>The port listened on; the chosen one when 0 was asked for.</summary>
    public int Port { get; private set; }
    /// <summary>The API base address (the program posts to ApiUrl + "/api").</summary>
    public string ApiUrl => "http://127.0.0.1:" + Port;
    public string RelayUrl => "ws://127.0.0.1:" + Port + "/switch";
    /// <summary>Uploaded backup files live here until Dispose.</summary>
    public string UploadFolder { get; } = Path.Combine(Path.GetTempPath(), "valdetec-backend-" + Guid.NewGuid().ToString("N"));

    public BackendServer(int port = 0)
    {
        listener = new TcpListener(IPAddress.Loopback, port);
    }

    public BackendServer Start()
    {
        listener.Start();
        Port = ((IPEndPoint)listener.LocalEndpoint).Port;
        _ = AcceptLoop();
        Link.Start();
        return this;
    }

    public void Dispose()
    {
        stopping.Cancel();
        listener.Stop();
        Link.Dispose();
        foreach (var client in connections.Keys)
        {
            client.Close();
        }
        try
        {
            if (Directory.Exists(UploadFolder))
                Directory.Delete(UploadFolder, true);
        }
        catch (IOException)
        {
        }
    }

    private async Task AcceptLoop()
    {
        while (!stopping.IsCancellationRequested)
        {
            TcpClient client;
            try
            {
                client = await listener.AcceptTcpClientAsync(stopping.Token);
            }
            catch (Exception) when (stopping.IsCancellationRequested)
            {
                return;
            }
            catch (SocketException)
            {
                continue;
            }
            connections[client] = true;
            _ = Task.Run(async () =>
            {
                try
                {
                    await Serve(client);
                }
                catch (Exception ex) when (ex is IOException || ex is SocketException || ex is ObjectDisposedException || ex is WebSocketException || ex is OperationCanceledException)
                {
                }
                finally
                {
                    connections.TryRemove(client, out _);
                    client.Close();
                }
            });
        }
    }

    /// <summary>Answers requests on one connection until it closes or is upgraded to a WebSocket.</summary>
    private async Task Serve(TcpClient client)
    {
        NetworkStream stream = client.GetStream();
        IPAddress remote = ((IPEndPoint)client.Client.RemoteEndPoint).Address;
        while (true)
        {
            string head = await ReadHead(stream);
            if (head == null)
                return;
            string[] lines = head.Split("\r\n");
            string[] first = lines[0].Split(' ');
            if (first.Length < 3)
                return;
            var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string line in lines.Skip(1))
            {
                int colon = line.IndexOf(':');
                if (colon > 0)
                    headers[line[..colon].Trim()] = line[(colon + 1)..].Trim();
            }
            string method = first[0];
            string target = first[1];
            string path = target.Split('?')[0];
            var query = ParseQuery(target.Contains('?') ? target[(target.IndexOf('?') + 1)..] : "");

            if (method == "GET" && path == "/switch")
            {
                if (!headers.TryGetValue("Sec-WebSocket-Key", out string key))
                {
                    await Write(stream, 400, "text/plain", Encoding.UTF8.GetBytes("websocket only"), true);
                    return;
                }
                string accept = Convert.ToBase64String(SHA1.HashData(Encoding.ASCII.GetBytes(key + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
                await stream.WriteAsync(Encoding.ASCII.GetBytes(
                    "HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: " + accept + "\r\n\r\n"));
                var socket = WebSocket.CreateFromStream(stream, new WebSocketCreationOptions { IsServer = true, KeepAliveInterval = TimeSpan.FromSeconds(30) });
                await Relay.Run(socket, remote, query.GetValueOrDefault("email") ?? "", query.GetValueOrDefault("hostname") ?? "", stopping.Token);
                return;
            }

            if (headers.ContainsKey("Transfer-Encoding"))
            {
                await Write(stream, 411, "text/plain", Encoding.UTF8.GetBytes("Content-Length required"), true);
                return;
            }
            headers.TryGetValue("Content-Length", out string lengthText);
            long.TryParse(lengthText, out long length);
            if (length > 0 && headers.TryGetValue("Expect", out string expect) && expect.Equals("100-continue", StringComparison.OrdinalIgnoreCase))
                await stream.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n"));
            byte[] body = new byte[length];
            await stream.ReadExactlyAsync(body);
            bool close = headers.TryGetValue("Connection", out string connection) && connection.Equals("close", StringComparison.OrdinalIgnoreCase);

            if (method == "POST" && path == "/api")
            {
                headers.TryGetValue("Content-Type", out string contentType);
                byte[] reply = HandleApi(contentType, body, remote);
                await Write(stream, 200, "application/json; charset=utf-8", reply, close);
            }
            else if (method == "GET" && path.StartsWith("/files/"))
            {
                string file = FindDownload(path);
                if (file == null)
                    await Write(stream, 404, "text/plain", Encoding.UTF8.GetBytes("no such file"), close);
                else
                    await Write(stream, 200, "application/octet-stream", await File.ReadAllBytesAsync(file), close);
            }
            else if (method == "GET" && path == "/cloud/open")
            {
                await Write(stream, 200, "application/json; charset=utf-8", Encoding.UTF8.GetBytes("{\"status\":1,\"msg\":\"cloud phone not paid\"}"), close);
            }
            else
            {
                await Write(stream, 404, "text/plain", Encoding.UTF8.GetBytes("not found"), close);
            }
            if (close)
                return;
        }
    }

    /// <summary>Reads up to the blank line after the headers, byte by byte, so nothing past them is consumed.</summary>
    private static async Task<string> ReadHead(NetworkStream stream)
    {
        var head = new List<byte>();
        byte[] one = new byte[1];
        while (head.Count < 4 || head[^4] != '\r' || head[^3] != '\n' || head[^2] != '\r' || head[^1] != '\n')
        {
            if (await stream.ReadAsync(one) == 0)
                return null;
            head.Add(one[0]);
        }
        return Encoding.ASCII.GetString(head.ToArray(), 0, head.Count - 4);
    }

    private static async Task Write(NetworkStream stream, int status, string contentType, byte[] body, bool close)
    {
        string reason = status switch { 200 => "OK", 400 => "Bad Request", 404 => "Not Found", 411 => "Length Required", _ => "Error" };
        string head = $"HTTP/1.1 {status} {reason}\r\nContent-Type: {contentType}\r\nContent-Length: {body.Length}\r\nConnection: {(close ? "close" : "keep-alive")}\r\n\r\n";
        await stream.WriteAsync(Encoding.ASCII.GetBytes(head));
        await stream.WriteAsync(body);
    }

    /// <summary>
    /// name=value pairs; '+' stays as it is, since the program puts values in unencoded. The
    /// first value of a repeated name wins here; see ParseQueryAll for every value.
    /// </summary>
    internal static Dictionary<string, string> ParseQuery(string query)
    {
        var result = new Dictionary<string, string>();
        foreach (var pair in ParseQueryAll(query))
            result.TryAdd(pair.Key, pair.Value);
        return result;
    }

    internal static List<KeyValuePair<string, string>> ParseQueryAll(string query)
    {
        var result = new List<KeyValuePair<string, string>>();
        foreach (string part in query.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            int eq = part.IndexOf('=');
            string name = eq < 0 ? part : part[..eq];
            string value = eq < 0 ? "" : part[(eq + 1)..];
            result.Add(new KeyValuePair<string, string>(Uri.UnescapeDataString(name), Uri.UnescapeDataString(value)));
        }
        return result;
    }

    /// <summary>One part of a multipart/form-data body.</summary>
    internal sealed record Part(string Name, string FileName, byte[] Data);

    internal static List<Part> ParseMultipart(string contentType, byte[] body)
    {
        var parts = new List<Part>();
        var type = MediaTypeHeaderValue.Parse(contentType);
        string boundary = type.Parameters.FirstOrDefault(p => p.Name.Equals("boundary", StringComparison.OrdinalIgnoreCase))?.Value?.Trim('"');
        if (string.IsNullOrEmpty(boundary))
            return parts;
        byte[] delimiter = Encoding.ASCII.GetBytes("--" + boundary);
        byte[] headEnd = Encoding.ASCII.GetBytes("\r\n\r\n");
        int pos = body.AsSpan().IndexOf(delimiter);
        while (pos >= 0)
        {
            int start = pos + delimiter.Length;
            if (start + 2 > body.Length || body[start] == '-')
                break;
            start += 2;
            int end = body.AsSpan(start).IndexOf(headEnd);
            if (end < 0)
                break;
            string partHead = Encoding.UTF8.GetString(body, start, end);
            int dataStart = start + end + 4;
            int next = body.AsSpan(dataStart).IndexOf(delimiter);
            if (next < 0)
                break;
            string name = null, fileName = null;
            foreach (string line in partHead.Split("\r\n"))
            {
                if (line.StartsWith("Content-Disposition:", StringComparison.OrdinalIgnoreCase)
                    && ContentDispositionHeaderValue.TryParse(line["Content-Disposition:".Length..].Trim(), out var disposition))
                {
                    name = disposition.Name?.Trim('"');
                    fileName = disposition.FileName?.Trim('"');
                }
            }
            // The part's data ends at the CRLF before the next delimiter.
            parts.Add(new Part(name, fileName, body.AsSpan(dataStart, Math.Max(0, next - 2)).ToArray()));
            pos = dataStart + next;
        }
        return parts;
    }
}
