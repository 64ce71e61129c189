// Stand-in for the vendor's API server, written for ValdeTec: the routes the program calls,
// answered from what each request carries and what the server keeps in memory (uploads go to
// a temp folder). Envelope: RequestMessage {token, router, uniCode, params, version} in,
// ReplyMessage {code, message, data} out, with every data value a string. Code 200 is success,
// 401 an unknown token, anything else a failure. Licence routes always answer unpaid.
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Backend;

public sealed partial class BackendServer
{
    public const int CodeSuccess = 200;
    public const int CodeBadRequest = 400;
    public const int CodeTokenError = 401;
    public const int CodeNotFound = 404;
    /// <summary>The code the program shows as "activation code error".</summary>
    public const int CodeKeyRefused = 20011;
    /// <summary>The base.update answer (download, versionNo, updateLog); empty: no update is offered.</summary>
    public Dictionary<string, string> UpdateFields { get; } = new Dictionary<string, string>();

    private sealed class Device
    {
        public string UniCode;
        public string HostName = "";
        public string Email = "";
        public string Account => string.IsNullOrEmpty(Email) ? "device:" + UniCode : "email:" + Email;
    }

    private sealed class Backup
    {
        public int Id;
        public string Account;
        public string Remark;
        public long CreateTime;
    }

    private sealed class ShareSession
    {
        public long Id;
        public string SenderUniCode, SenderEmail, SenderHost, To, ToHost, DeviceIds;
        public long StartTime, KeepTime;
        public int ShareType;
    }

    private sealed class RequestEnvelope
    {
        public string token { get; set; }
        public string router { get; set; }
        public string uniCode { get; set; }
        [JsonPropertyName("params")]
        public Dictionary<string, string> Params { get; set; }
        public string version { get; set; }
    }

    private sealed class ReplyEnvelope
    {
        public int code { get; set; }
        public string message { get; set; }
        public Dictionary<string, string> data { get; set; } = new Dictionary<string, string>();
    }

    private readonly object sync = new object();
    private readonly Dictionary<string, string> tokens = new Dictionary<string, string>();
    private readonly Dictionary<string, Device> devices = new Dictionary<string, Device>();
    private readonly Dictionary<string, string> subscriptions = new Dictionary<string, string>();
    private readonly HashSet<string> agreements = new HashSet<string>();
    private readonly List<Backup> backups = new List<Backup>();
    private readonly Dictionary<long, ShareSession> sessions = new Dictionary<long, ShareSession>();
    private long lastSessionId;
    private int lastBackupId;

    private static readonly string[] BackupParts = { "keyFile", "pubFile", "dbFile" };

    private byte[] HandleApi(string contentType, byte[] body, IPAddress remote)
    {
        ReplyEnvelope reply;
        try
        {
            List<Part> parts = null;
            string json;
            if (contentType != null && contentType.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase))
            {
                parts = ParseMultipart(contentType, body);
                json = Encoding.UTF8.GetString(parts.FirstOrDefault(p => p.Name == "data" && p.FileName == null)?.Data ?? Array.Empty<byte>());
            }
            else
            {
                json = Encoding.UTF8.GetString(body);
            }
            var request = JsonSerializer.Deserialize<RequestEnvelope>(json);
            reply = string.IsNullOrEmpty(request?.router) ? Fail(CodeBadRequest, "no router") : Answer(request, parts, remote);
        }
        catch (JsonException ex)
        {
            reply = Fail(CodeBadRequest, "bad envelope: " + ex.Message);
        }
        return JsonSerializer.SerializeToUtf8Bytes(reply);
    }

    private static ReplyEnvelope Ok(params (string Key, string Value)[] data)
    {
        var reply = new ReplyEnvelope { code = CodeSuccess, message = "success" };
        foreach (var (key, value) in data)
            reply.data[key] = value ?? "";
        return reply;
    }

    private static ReplyEnvelope Fail(int code, string message) => new ReplyEnvelope { code = code, message = message };

    private ReplyEnvelope Answer(RequestEnvelope request, List<Part> parts, IPAddress remote)
    {
        var p = request.Params ?? new Dictionary<string, string>();
        string Param(string name) => p.GetValueOrDefault(name) ?? "";
        lock (sync)
        {
            switch (request.router)
            {
                case "device.register":
                case "user.login_email":
                case "user.login":
                    return SignIn(request, p, remote);
                case "base.public_ip":
                    return Ok(("ip", remote.ToString()));
            }
            if (!tokens.TryGetValue(request.token ?? "", out string uniCode))
                return Fail(CodeTokenError, "token invalid");
            Device device = devices[uniCode];
            if (!string.IsNullOrEmpty(Param("hostname")))
                device.HostName = Param("hostname");

            switch (request.router)
            {
                // Licence routes: unpaid, every key refused.
                case "device.ability":
                    return Ok(("limit_script_tt", "1"), ("limit_script_rcs", "1"), ("limit_files_backup", "1"), ("limit_script_whatsapp", "1"),
                        ("isLimit", "1"), ("isVip", "0"), ("isExpire", "0"), ("expireHours", "0"), ("isbeenTrialKey", "0"), ("isMustUpdate", "0"),
                        ("latest", UpdateFields.GetValueOrDefault("versionNo") ?? ""));
                case "device.bindInfo":
                    return Ok(("order", JsonSerializer.Serialize(new
                    {
                        isNewShowType = false, amountUnit = "", activeTime = "", bindDevice = device.HostName, bindEmail = device.Email,
                        endTime = "", isUsing = "0", isMember = false, isTrial = false, maxcountFree = 0,
                        currentDeviceCount = devices.Values.Count(d => d.Account == device.Account),
                        monthPrice = 0, seasonPrice = 0, yearPrice = 0
                    })));
                case "device.activate":
                case "device.query_cdkey":
                    return Fail(CodeKeyRefused, "activation code refused");
                case "order.inactive_device":
                    return Fail(CodeBadRequest, "no licence is bound to this device");

                case "base.update":
                    return UpdateFields.Count == 0 ? Fail(CodeNotFound, "no update") : Ok(UpdateFields.Select(x => (x.Key, x.Value)).ToArray());
                case "cloud.mall_url":
                    return Fail(CodeNotFound, "no mall");
                case "cloud.parse_url":
                    return ParseSubscription(Param("url"));
                case "subs.pull":
                    return Ok(("result", subscriptions.GetValueOrDefault(device.Account) ?? "[]"));
                case "subs.sync":
                    try
                    {
                        using var list = JsonDocument.Parse(Param("json"));
                        if (list.RootElement.ValueKind != JsonValueKind.Array)
                            return Fail(CodeBadRequest, "json is not a list");
                    }
                    catch (JsonException)
                    {
                        return Fail(CodeBadRequest, "json is not a list");
                    }
                    subscriptions[device.Account] = Param("json");
                    return Ok();

                case "user.files_backup":
                    return StoreBackup(device, Param("remark"), parts);
                case "user.files_list":
                    return Ok(("result", JsonSerializer.Serialize(backups.Where(b => b.Account == device.Account)
                        .Select(b => new { id = b.Id, remark = b.Remark, createTime = b.CreateTime }))));
                case "user.files_restore":
                    {
                        int.TryParse(Param("fileId"), out int id);
                        Backup backup = backups.FirstOrDefault(b => b.Id == id && b.Account == device.Account);
                        if (backup == null)
                            return Fail(CodeNotFound, "no such backup");
                        string baseUrl = ApiUrl + "/files/" + id + "/";
                        return Ok(("result", JsonSerializer.Serialize(new { keyPath = baseUrl + "keyFile", pubPath = baseUrl + "pubFile", dbPath = baseUrl + "dbFile" })));
                    }

                case "share.get_passport":
                    return Ok(("url", RelayUrl));
                case "share.agreement":
                    if (Param("action") == "agree")
                        agreements.Add(device.Account);
                    return Ok(("result", agreements.Contains(device.Account) ? "true" : "false"));
                case "share.record_session":
                    return RecordSession(device, p);
                case "share.invalid_session":
                    {
                        long.TryParse(Param("sessionId"), out long id);
                        if (!sessions.TryGetValue(id, out ShareSession session)
                            || !(session.SenderUniCode == device.UniCode || (session.To == device.Email && session.ToHost == device.HostName)))
                            return Fail(CodeNotFound, "no such session");
                        sessions.Remove(id);
                        return Ok();
                    }
                case "share.last_session":
                    return Ok(("result", JsonSerializer.Serialize(new
                    {
                        send = sessions.Values.Where(s => s.SenderUniCode == device.UniCode).Select(s => new
                        {
                            sessionId = s.Id, deviceIds = s.DeviceIds, recver = s.To, recverHost = s.ToHost,
                            startTime = s.StartTime, expTime = s.StartTime + s.KeepTime, shareType = s.ShareType
                        }),
                        recv = sessions.Values.Where(s => !string.IsNullOrEmpty(device.Email) && s.To == device.Email && s.ToHost == device.HostName).Select(s => new
                        {
                            sessionId = s.Id, sender = s.SenderEmail, senderHost = s.SenderHost,
                            startTime = s.StartTime, expTime = s.StartTime + s.KeepTime, shareType = s.ShareType, deviceIds = s.DeviceIds
                        })
                    })));
            }
            return Fail(CodeNotFound, "unknown router " + request.router);
        }
    }

    /// <summary>device.register and the sign-ins: any device and any account are let in and handed a new token.</summary>
    private ReplyEnvelope SignIn(RequestEnvelope request, Dictionary<string, string> p, IPAddress remote)
    {
        if (string.IsNullOrEmpty(request.uniCode))
            return Fail(CodeBadRequest, "uniCode missing");
        if (!devices.TryGetValue(request.uniCode, out Device device))
            devices[request.uniCode] = device = new Device { UniCode = request.uniCode };
        if (!string.IsNullOrEmpty(p.GetValueOrDefault("hostname")))
            device.HostName = p["hostname"];
        if (request.router == "user.login_email")
        {
            if (string.IsNullOrEmpty(p.GetValueOrDefault("email")))
                return Fail(CodeBadRequest, "email missing");
            device.Email = p["email"];
        }
        else if (request.router == "user.login" && string.IsNullOrEmpty(p.GetValueOrDefault("phone")))
        {
            return Fail(CodeBadRequest, "phone missing");
        }
        string token = Guid.NewGuid().ToString("N");
        tokens[token] = device.UniCode;
        var reply = Ok(("accessToken", token), ("email", device.Email));
        if (request.router == "device.register")
        {
            reply.data["expireDate"] = DateTime.Now.AddDays(1).ToString("yyyy-MM-dd HH:mm:ss");
            reply.data["lastIp"] = remote.ToString();
            reply.data["udp"] = "127.0.0.1:" + Link.Port;
        }
        return reply;
    }

    /// <summary>
    /// Reads a subscription address: an absolute URL whose query names each cloud phone by a
    /// "server=host:port" (repeatable), with optional matching "id" and "remark" values in the
    /// same order, and "name" (else the last path segment), "expTime", "provider", "providerEn",
    /// "contact". Anything else, and a server not on loopback, is refused. Every phone's open
    /// address is this server's GET /cloud/open, which answers unpaid.
    /// </summary>
    private ReplyEnvelope ParseSubscription(string url)
    {
        if (!Uri.TryCreate(url, UriKind.Absolute, out Uri uri))
            return Fail(CodeBadRequest, "cannot parse subscription address");
        var query = ParseQueryAll(uri.Query);
        List<string> Values(string name) => query.Where(x => x.Key == name).Select(x => x.Value).ToList();
        string First(string name) => Values(name).FirstOrDefault();
        List<string> servers = Values("server"), ids = Values("id"), remarks = Values("remark");
        if (servers.Count == 0)
            return Fail(CodeBadRequest, "subscription address names no server");
        var list = new List<object>();
        for (int i = 0; i < servers.Count; i++)
        {
            int colon = servers[i].LastIndexOf(':');
            if (colon <= 0 || !int.TryParse(servers[i][(colon + 1)..], out int port) || port <= 0 || port > 65535)
                return Fail(CodeBadRequest, "server is not host:port: " + servers[i]);
            string host = servers[i][..colon].Trim('[', ']');
            if (host != "localhost" && !(IPAddress.TryParse(host, out IPAddress address) && IPAddress.IsLoopback(address)))
                return Fail(CodeBadRequest, "this stand-in hands out loopback cloud phones only: " + servers[i]);
            int id = i + 1;
            if (i < ids.Count && !int.TryParse(ids[i], out id))
                return Fail(CodeBadRequest, "id is not a number: " + ids[i]);
            list.Add(new { id, server = servers[i], authUrl = ApiUrl + "/cloud/open?device=" + Uri.EscapeDataString(servers[i]), remark = i < remarks.Count ? remarks[i] : "" });
        }
        DateTime expTime = default;
        if (First("expTime") != null && !DateTime.TryParse(First("expTime"), out expTime))
            return Fail(CodeBadRequest, "expTime is not a date");
        string name = First("name") ?? Uri.UnescapeDataString(uri.Segments.Last().Trim('/'));
        object provider = First("provider") == null && First("providerEn") == null && First("contact") == null ? null
            : new { name = First("provider") ?? "", nameEn = First("providerEn") ?? "", contact = First("contact") ?? "" };
        return Ok(("result", JsonSerializer.Serialize(new { info = new { name = string.IsNullOrEmpty(name) ? uri.Host : name, expTime }, list, provider })));
    }

    private ReplyEnvelope StoreBackup(Device device, string remark, List<Part> parts)
    {
        if (parts == null || BackupParts.Any(name => !parts.Any(p => p.Name == name && p.FileName != null)))
            return Fail(CodeBadRequest, "keyFile, pubFile and dbFile are needed");
        int id = ++lastBackupId;
        string folder = Path.Combine(UploadFolder, id.ToString());
        Directory.CreateDirectory(folder);
        foreach (string name in BackupParts)
            File.WriteAllBytes(Path.Combine(folder, name), parts.First(p => p.Name == name).Data);
        backups.Add(new Backup { Id = id, Account = device.Account, Remark = remark, CreateTime = DateTimeOffset.UtcNow.ToUnixTimeSeconds() });
        return Ok(("fileId", id.ToString()));
    }

    /// <summary>GET /files/{id}/{part} to the stored file, or null.</summary>
    private string FindDownload(string path)
    {
        string[] segments = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
        if (segments.Length != 3 || !int.TryParse(segments[1], out int id) || !BackupParts.Contains(segments[2]))
            return null;
        lock (sync)
        {
            if (!backups.Any(b => b.Id == id))
                return null;
        }
        string file = Path.Combine(UploadFolder, id.ToString(), segments[2]);
        return File.Exists(file) ? file : null;
    }

    /// <summary>A known sessionId of the same sender is updated, anything else gets a new id.</summary>
    private ReplyEnvelope RecordSession(Device device, Dictionary<string, string> p)
    {
        string Param(string name) => p.GetValueOrDefault(name) ?? "";
        long.TryParse(Param("sessionId"), out long id);
        if (!sessions.TryGetValue(id, out ShareSession session) || session.SenderUniCode != device.UniCode)
        {
            session = new ShareSession { Id = ++lastSessionId, SenderUniCode = device.UniCode };
            sessions[session.Id] = session;
        }
        long.TryParse(Param("startTime"), out session.StartTime);
        long.TryParse(Param("keepTime"), out session.KeepTime);
        int.TryParse(Param("shareType"), out session.ShareType);
        session.SenderEmail = device.Email;
        session.SenderHost = device.HostName;
        session.To = Param("to");
        session.ToHost = Param("toHostname");
        session.DeviceIds = Param("deviceIds");
        return Ok(("sessionId", session.Id.ToString()));
    }
}
