using System.Net;
using System.Net.Sockets;
using Backend;
using Google.Protobuf;
using Google.Protobuf.WellKnownTypes;
using Newtonsoft.Json.Linq;
using ValdeTec.Network;
using ValdeTec.Tools;
using ValdeTec.UIHandle;
using Xunit;

namespace ValdeTec.Tests;

/// <summary>
/// The program's link to the backend stand-in's share server. BackUDP is one link a process,
/// started once here; UILogin.getCurrentLoginInfo, which hands the "udp" answer on to it, reads
/// MainWindow, so the same device.register request is made here.
/// </summary>
public sealed class ShareLinkFixture : IDisposable
{
    public BackendServer Server { get; } = new BackendServer(0).Start();

    public ShareLinkFixture()
    {
        PublicVar.Setting.apiUrl = Server.ApiUrl;
        Assert.Equal((int)UIResponseCode.Success, (int)JObject.Parse(UILogin.Instance.loginEmail("sharer@example.test", "secret", false).Result)["Code"]);
        string[] udp = ((string)MApiHttpClient.Instance.CommonRequest("device.register", MApiHttpClient.CreateDeviceMapField()).Result.Data["udp"]).Split(':');
        BackUDP.StartUDPConnect(udp[0], int.Parse(udp[1]));
        var end = DateTime.UtcNow.AddSeconds(15);
        while (!BackUDP.IsStartUdp && DateTime.UtcNow < end)
            Thread.Sleep(50);
    }

    public void Dispose()
    {
        PublicVar.Setting.apiUrl = "";
        MApiHttpClient.Instance.SetTokenNull();
        Server.Dispose();
    }
}

/// <summary>J37: a share is announced to the target machine through the share server; an unknown target is offline.</summary>
[Collection("Program")]
public class ShareLinkTests : IClassFixture<ShareLinkFixture>
{
    private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(15);
    private readonly ShareLinkFixture f;
    public ShareLinkTests(ShareLinkFixture fixture) => f = fixture;

    /// <summary>A second machine as BackUDP is on the wire: [int32 command][StringValue of a JSON BackMessage].</summary>
    private static async Task<(BackUDP.BackCMD, BackUDP.BackMessage)> Exchange(UdpClient machine, BackUDP.BackCMD cmd, BackUDP.BackMessage message)
    {
        if (message != null)
        {
            byte[] body = new StringValue { Value = JsonHelper.ToJson(message) }.ToByteArray();
            await machine.SendAsync(BitConverter.GetBytes((int)cmd).Concat(body).ToArray());
        }
        var result = await machine.ReceiveAsync().WaitAsync(Timeout);
        return ((BackUDP.BackCMD)BitConverter.ToInt32(result.Buffer), JsonHelper.ToObject<BackUDP.BackMessage>(StringValue.Parser.ParseFrom(result.Buffer, 4, result.Buffer.Length - 4).Value));
    }

    [Fact]
    public async Task ShareReachesTheRegisteredTargetAsANoticeAndAnUnknownTargetIsOffline()
    {
        Assert.True(BackUDP.IsStartUdp);
        using var viewer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        viewer.Connect(IPAddress.Loopback, f.Server.Link.Port);
        var (_, registered) = await Exchange(viewer, BackUDP.BackCMD.Register, new BackUDP.BackMessage { guid = "r1", email = "viewer@example.test", hostName = "viewer-pc" });
        Assert.Equal("r1", registered.guid);

        var unknown = await UIShare.Instance.findTarIsOnline("nobody@example.test", "");
        Assert.False(((BackUDP.FindTarIsOnlineModel)unknown.Data).IsOnLine);
        var known = await UIShare.Instance.findTarIsOnline("viewer@example.test", "");
        Assert.True(((BackUDP.FindTarIsOnlineModel)known.Data).IsOnLine);

        // BackWebSocket.StartConnect, which beginShare runs, loads WPF types here: the notice it sends for a share of one phone.
        var shareId = Guid.NewGuid().ToString();
        await BackUDP.NoticeShareed(new BackUDP.NoticeModel { beshareEmail = "viewer@example.test", beshaprHostName = "viewer-pc", deviceRealIdCount = 1, keepTimeSecond = 3600, shareEmail = UILogin.Instance.getMyEmail(), shareHostName = Computer.Instance.HostName, shareId = shareId, shareType = "1" });
        var (cmd, message) = await Exchange(viewer, default, null);
        Assert.Equal(BackUDP.BackCMD.NoticeShareed, cmd);
        var notice = JsonHelper.ToObject<BackUDP.NoticeModel>(message.data);
        Assert.Equal((shareId, 1, 3600L, Computer.Instance.HostName), (notice.shareId, notice.deviceRealIdCount, notice.keepTimeSecond, notice.shareHostName));
    }
}
