// Stand-in for the vendored Mono.Nat library (namespace ValdeTec.Mono.Nat), which is not served.
// Only the members ValdeTec.Network.UPnPClient uses. Discovery sends nothing until StartDiscovery
// is called; it then sends an SSDP M-SEARCH for an Internet Gateway Device and raises DeviceFound
// for each router that answers. A router is driven with the plain UPnP IGD SOAP actions. NAT-PMP
// is not implemented.
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml.Linq;

namespace ValdeTec.Mono.Nat;

/// <summary>
/// Once StartDiscovery runs, a background task finds UPnP Internet Gateway routers by sending an
/// SSDP M-SEARCH and collecting answers for up to 10 s, then sending again, until StopDiscovery
/// cancels it. Each new LOCATION is fetched only once. Its first WANIPConnection or
/// WANPPPConnection service becomes a device, which is raised through DeviceFound. Port mappings
/// and the external address then go as SOAP posts to that service's control URL, with the local
/// address routed toward the router as the internal client.
/// </summary>
public enum Protocol { Tcp, Udp }

public enum NatProtocol { Upnp }

public class Mapping
{
    public Mapping(Protocol protocol, int privatePort, int publicPort, int lifetime = 0, string description = "")
    {
        Protocol = protocol;
        PrivatePort = privatePort;
        PublicPort = publicPort;
        Lifetime = lifetime;
        Description = description ?? "";
    }

    public Protocol Protocol { get; }
    public int PrivatePort { get; }
    public int PublicPort { get; }
    public int Lifetime { get; }
    public string Description { get; }
}

public class DeviceEventArgs : EventArgs
{
    public DeviceEventArgs(INatDevice device) { Device = device; }
    public INatDevice Device { get; }
}

public interface INatDevice
{
    Task<Mapping> CreatePortMapAsync(Mapping mapping);
    Task<Mapping> DeletePortMapAsync(Mapping mapping);
    Task<Mapping[]> GetAllMappingsAsync();
    Task<IPAddress> GetExternalIPAsync();
    Task<Mapping> GetSpecificMappingAsync(Protocol protocol, int publicPort);
}

public static class NatUtility
{
    public static event EventHandler<DeviceEventArgs> DeviceFound;

    private static readonly object Sync = new();
    private static CancellationTokenSource _cts;

    /// <summary>Starts searching for UPnP routers (the only protocol there is).</summary>
    public static void StartDiscovery(params NatProtocol[] protocols)
    {
        // This stub ignores the protocols argument and searches only UPnP, unlike Mono.Nat, which
        // also searches NAT-PMP when that is asked for.
        lock (Sync)
        {
            if (_cts != null) return;
            _cts = new CancellationTokenSource();
            var token = _cts.Token;
            Task.Run(() => SearchUpnp(token));
        }
    }

    public static void StopDiscovery()
    {
        lock (Sync)
        {
            _cts?.Cancel();
            _cts = null;
        }
    }

    private static async Task SearchUpnp(CancellationToken token)
    {
        const string search = "M-SEARCH * HTTP/1.1\r\nHOST: 239.255.255.250:1900\r\nMAN: \"ssdp:discover\"\r\nMX: 3\r\n" +
                              "ST: urn:schemas-upnp-org:device:InternetGatewayDevice:1\r\n\r\n";
        var seen = new HashSet<string>();
        try
        {
            using var udp = new UdpClient(AddressFamily.InterNetwork);
            var bytes = Encoding.ASCII.GetBytes(search);
            var group = new IPEndPoint(IPAddress.Parse("239.255.255.250"), 1900);
            while (!token.IsCancellationRequested)
            {
                await udp.SendAsync(bytes, bytes.Length, group);
                var until = DateTime.UtcNow.AddSeconds(10);
                while (DateTime.UtcNow < until && !token.IsCancellationRequested)
                {
                    UdpReceiveResult answer;
                    try
                    {
                        using var wait = CancellationTokenSource.CreateLinkedTokenSource(token);
                        wait.CancelAfter(until - DateTime.UtcNow);
                        answer = await udp.ReceiveAsync(wait.Token);
                    }
                    catch (OperationCanceledException) { break; }
                    var location = Header(Encoding.ASCII.GetString(answer.Buffer), "LOCATION");
                    if (location == null || !seen.Add(location)) continue;
                    var device = await UpnpNatDevice.FromDescription(new Uri(location), answer.RemoteEndPoint);
                    if (device != null) DeviceFound?.Invoke(null, new DeviceEventArgs(device));
                }
            }
        }
        catch (Exception)
        {
            // No network or no multicast: nothing is found.
        }
    }

    private static string Header(string response, string name)
    {
        foreach (var line in response.Split("\r\n"))
        {
            int colon = line.IndexOf(':');
            if (colon > 0 && line[..colon].Trim().Equals(name, StringComparison.OrdinalIgnoreCase))
                return line[(colon + 1)..].Trim();
        }
        return null;
    }
}

/// <summary>A router found through SSDP, driven by the WANIPConnection/WANPPPConnection SOAP actions.</summary>
internal class UpnpNatDevice : INatDevice
{
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(10) };
    private readonly Uri _control;
    private readonly string _service;
    private readonly IPEndPoint _endpoint;

    private UpnpNatDevice(Uri control, string service, IPEndPoint endpoint)
    {
        _control = control;
        _service = service;
        _endpoint = endpoint;
    }

    public static async Task<UpnpNatDevice> FromDescription(Uri location, IPEndPoint endpoint)
    {
        try
        {
            var doc = XDocument.Parse(await Http.GetStringAsync(location));
            foreach (var svc in doc.Descendants().Where(e => e.Name.LocalName == "service"))
            {
                var type = svc.Elements().FirstOrDefault(e => e.Name.LocalName == "serviceType")?.Value ?? "";
                var url = svc.Elements().FirstOrDefault(e => e.Name.LocalName == "controlURL")?.Value;
                if (url != null && (type.Contains("WANIPConnection") || type.Contains("WANPPPConnection")))
                    return new UpnpNatDevice(new Uri(location, url), type, endpoint);
            }
        }
        catch (Exception)
        {
        }
        return null;
    }

    private async Task<XElement> Soap(string action, params (string name, string value)[] args)
    {
        var body = new StringBuilder();
        body.Append("<?xml version=\"1.0\"?><s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\" ")
            .Append("s:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\"><s:Body>")
            .Append($"<u:{action} xmlns:u=\"{_service}\">");
        foreach (var (name, value) in args)
            body.Append($"<{name}>{System.Security.SecurityElement.Escape(value)}</{name}>");
        body.Append($"</u:{action}></s:Body></s:Envelope>");
        using var request = new HttpRequestMessage(HttpMethod.Post, _control)
        {
            Content = new StringContent(body.ToString(), Encoding.UTF8, "text/xml")
        };
        request.Headers.TryAddWithoutValidation("SOAPACTION", $"\"{_service}#{action}\"");
        using var response = await Http.SendAsync(request);
        var text = await response.Content.ReadAsStringAsync();
        if (!response.IsSuccessStatusCode)
            throw new InvalidOperationException($"UPnP {action} failed: {(int)response.StatusCode} {text}");
        return XDocument.Parse(text).Descendants().First(e => e.Name.LocalName == action + "Response");
    }

    private static string Value(XElement e, string name) => e.Elements().FirstOrDefault(x => x.Name.LocalName == name)?.Value;

    private static string Proto(Protocol p) => p == Protocol.Udp ? "UDP" : "TCP";

    public async Task<Mapping> CreatePortMapAsync(Mapping mapping)
    {
        var local = LocalAddressTowards(_endpoint.Address);
        await Soap("AddPortMapping", ("NewRemoteHost", ""), ("NewExternalPort", mapping.PublicPort.ToString()),
            ("NewProtocol", Proto(mapping.Protocol)), ("NewInternalPort", mapping.PrivatePort.ToString()),
            ("NewInternalClient", local.ToString()), ("NewEnabled", "1"),
            ("NewPortMappingDescription", mapping.Description), ("NewLeaseDuration", mapping.Lifetime.ToString()));
        return mapping;
    }

    public async Task<Mapping> DeletePortMapAsync(Mapping mapping)
    {
        await Soap("DeletePortMapping", ("NewRemoteHost", ""), ("NewExternalPort", mapping.PublicPort.ToString()),
            ("NewProtocol", Proto(mapping.Protocol)));
        return mapping;
    }

    public async Task<Mapping[]> GetAllMappingsAsync()
    {
        var list = new List<Mapping>();
        // The router answers an error past the last index.
        for (int i = 0; i < 1000; i++)
        {
            XElement r;
            try { r = await Soap("GetGenericPortMappingEntry", ("NewPortMappingIndex", i.ToString())); }
            catch (InvalidOperationException) { break; }
            list.Add(ToMapping(r, Value(r, "NewProtocol"), Value(r, "NewExternalPort")));
        }
        return list.ToArray();
    }

    public async Task<IPAddress> GetExternalIPAsync()
    {
        var r = await Soap("GetExternalIPAddress");
        return IPAddress.Parse(Value(r, "NewExternalIPAddress"));
    }

    public async Task<Mapping> GetSpecificMappingAsync(Protocol protocol, int publicPort)
    {
        var r = await Soap("GetSpecificPortMappingEntry", ("NewRemoteHost", ""), ("NewExternalPort", publicPort.ToString()),
            ("NewProtocol", Proto(protocol)));
        return ToMapping(r, Proto(protocol), publicPort.ToString());
    }

    private static Mapping ToMapping(XElement r, string protocol, string publicPort)
    {
        int.TryParse(Value(r, "NewInternalPort"), out var priv);
        int.TryParse(publicPort, out var pub);
        int.TryParse(Value(r, "NewLeaseDuration"), out var lease);
        var proto = string.Equals(protocol, "UDP", StringComparison.OrdinalIgnoreCase) ? Protocol.Udp : Protocol.Tcp;
        return new Mapping(proto, priv, pub, lease, Value(r, "NewPortMappingDescription") ?? "");
    }

    /// <summary>The local address the system routes towards the router (a connected UDP socket sends nothing).</summary>
    private static IPAddress LocalAddressTowards(IPAddress router)
    {
        using var s = new Socket(router.AddressFamily, SocketType.Dgram, ProtocolType.Udp);
        s.Connect(router, 1900);
        return ((IPEndPoint)s.LocalEndPoint).Address;
    }
}
