using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using AdvancedSharpAdbClient;
using Backend;
using Google.Protobuf;
using Google.Protobuf.WellKnownTypes;
using Newtonsoft.Json.Linq;
using ValdeTec.Api.Decode;
using ValdeTec.Api.Network;
using ValdeTec.Model;
using ValdeTec.Network;
using ValdeTec.Network.UDPSDK;
using ValdeTec.ProtoBuf;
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

/// <summary>A share is announced to the target machine through the share server; an unknown target is offline; a shared phone goes to the peer and is controlled from there.</summary>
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

    /// <summary>A connected peer link pair (as TransportTests sets one up); the second end's frames are collected.</summary>
    private static (IUDPClient, IUDPClient, BlockingCollection<MessageBuffer>) Link()
    {
        int portA = PortHelper.GetUnUsePort(), portB = PortHelper.GetUnUsePort();
        IUDPClient a = UDPFactory.GetUDPClient(), b = UDPFactory.GetUDPClient();
        var listen = Task.Run(() => a.Connect(false, false, true, "127.0.0.1", "127.0.0.1", portA, portB, "idA", "idB"));
        Assert.True(b.Connect(false, true, true, "127.0.0.1", "127.0.0.1", portB, portA, "idB", "idA"));
        Assert.True(listen.Wait(Timeout) && listen.Result);
        var frames = new BlockingCollection<MessageBuffer>();
        b.OnRecieveHandle = frames.Add;
        return (a, b, frames);
    }

    private static MessageBuffer Next(BlockingCollection<MessageBuffer> frames, CMD cmd)
    {
        Assert.True(frames.TryTake(out var frame, Timeout));
        Assert.Equal(cmd, frame.CMD);
        return frame;
    }

    // Sharing side: a shared phone is announced under the id its received phone takes on the other machine, with the
    // stream's last config packet first; then its packets follow (not those of a phone the share does not carry), and a
    // script's end goes back under that id. (ShareService.Recieve, which runs the peer's script, loads WPF types here.)
    [Fact]
    public async Task SharedPhoneIsAnnouncedStreamedAndReportsItsScriptEnd()
    {
        var (link, peer, frames) = Link();
        var service = new ShareService(0, link, Guid.NewGuid().ToString(), "viewer@example.test", "viewer-pc", "", false, false, "");
        var shared = new PhoneControl(new DeviceData { Serial = "SHARE1", Model = "Pixel 7" }, ConnectType.USB, false);
        var other = new PhoneControl(new DeviceData { Serial = "OTHER1" }, ConnectType.USB, false);
        UIMasterControl.RealDeviceId["SHARE1"] = "SHARE1";
        UIMasterControl.RealDeviceId["OTHER1"] = "OTHER1";
        try
        {
            shared.AddVideo(new VideoStreamData { Sort = 0, PresentationTimeUs = -1, Data = new byte[] { 0, 0, 0, 1, 0x67 } });
            shared.AddVideo(new VideoStreamData { Sort = 1, PresentationTimeUs = 1000, Data = new byte[] { 0, 0, 0, 1, 0x41 } });
            try
            {
                await service.BeginShareDevices(false, 3600, "1", "SHARE1", "");
            }
            catch (FileNotFoundException)
            {
                // APIAdapter.ShareSuccess (the sharer's own card) loads WPF types here; the peer has been told by then.
            }
            var announced = NewDeviceConnect.Parser.ParseFrom(Next(frames, CMD.NewDeviceConnect).Buffer);
            Assert.Equal(("SHARE1feifeishare", "SHARE1", "Pixel 7", service.ShareId), (announced.Deviceid, announced.Orideviceid, announced.DeviceName, announced.ShareId));
            var config = ScreencapMes.Parser.ParseFrom(Next(frames, CMD.ScreencapMes).Buffer);
            Assert.Equal(("SHARE1feifeishare", -1L, 0x67), (config.Deviceid, config.PresentationTimeUs, (int)config.PData[4]));
            Assert.Equal("SHARE1feifeishare", BeShareSuccessNotice.Parser.ParseFrom(Next(frames, CMD.BeShareSuccessNotice).Buffer).SuccessDeviceIds);

            other.AddVideo(new VideoStreamData { Sort = 7, PresentationTimeUs = 1500, Data = new byte[] { 1 } });
            shared.AddVideo(new VideoStreamData { Sort = 2, PresentationTimeUs = 2000, Data = new byte[] { 0, 0, 0, 1, 0x41, 9 } });
            var packet = ScreencapMes.Parser.ParseFrom(Next(frames, CMD.ScreencapMes).Buffer);
            Assert.Equal(("SHARE1feifeishare", 2L, 2000L, 6), (packet.Deviceid, packet.Sort, packet.PresentationTimeUs, packet.PData.Length));

            // The call Recieve makes for the peer's executeAutoJs: an empty batch script ends at once.
            shared.ExecuteAutoJs("run.bat", Array.Empty<byte>(), false, "t1");
            var end = BatEnd.Parser.ParseFrom(Next(frames, CMD.BatEnd).Buffer);
            Assert.Equal(("SHARE1feifeishare", "run.bat", "t1"), (end.Deviceid, end.FilePath, end.TaskId));
        }
        finally
        {
            shared.EndShare();
            service.Stop();
            peer.Stop();
            foreach (var id in new[] { "SHARE1", "OTHER1" })
            {
                UIMasterControl.devicePhoneDic.TryRemove(id, out _);
                UIMasterControl.RealDeviceId.TryRemove(id, out _);
            }
        }
    }

    // Sharing side: phones taken out of a share leave every cloud session of it that holds them, also the one after a
    // session that is saved again.
    [Fact]
    public async Task RemovedPhonesLeaveEverySessionOfTheirShare()
    {
        var (link, peer, _) = Link();
        var service = new ShareService(0, link, Guid.NewGuid().ToString(), "viewer@example.test", "viewer-pc", "", false, false, "");
        var ids = new[] { "RM1", "RM2", "RM3", "RM4" };
        var phones = ids.Select(id => new PhoneControl(new DeviceData { Serial = id }, ConnectType.USB, false)).ToList();
        foreach (var id in ids)
            UIMasterControl.RealDeviceId[id] = id;
        try
        {
            foreach (var pair in new[] { "RM1,RM2", "RM3,RM4" })
            {
                try
                {
                    await service.BeginShareDevices(false, 3600, "1", pair, "");
                }
                catch (FileNotFoundException)
                {
                    // APIAdapter.ShareSuccess loads WPF types here; the session is recorded by then.
                }
            }
            var sessionIds = service.backSessionInfos.Select(x => x.sessionId).ToList();
            Assert.Equal(UIResponse.SuccessStr, await UIShare.Instance.removeShareDevices(new List<string> { "RM1", "RM3" }, true));
            var cloud = (await ShareService.RefeashLassSession()).send.Where(x => sessionIds.Contains(x.sessionId));
            Assert.Equal(new[] { "RM2", "RM4" }, cloud.Select(x => x.deviceIds).OrderBy(x => x));
        }
        finally
        {
            phones.ForEach(x => x.EndShare());
            service.Stop();
            peer.Stop();
            foreach (var id in ids)
            {
                UIMasterControl.devicePhoneDic.TryRemove(id, out _);
                UIMasterControl.RealDeviceId.TryRemove(id, out _);
            }
        }
    }

    // Receiving side: a tap and typed text (with Enter) on a received phone go to its share, named as the sharer knows it.
    [Fact]
    public void ReceivedPhoneTapsAndTextGoToItsShare()
    {
        var (link, peer, frames) = Link();
        var service = new ShareService(0, link, Guid.NewGuid().ToString(), "sharer@example.test", "sharer-pc", "", false, false, "");
        // What PhoneControl.StartBeShare sets from the sharer's NewDeviceConnect.
        var received = new PhoneControl(new DeviceData { Serial = "R1feifeishare" }, ConnectType.USB, true) { shareId = service.ShareId, shareOrideviceid = "R1" };
        var ids = new List<string> { received.deviceId };
        try
        {
            UIMasterControl.Instance.bathPointerEvent2(ids, PointerEventType.DOWN, 0.5f, 0.25f, 0.5f, 0.25f, true);
            var tap = bathPointerEvent2.Parser.ParseFrom(Next(frames, CMD.bathPointerEvent2).Buffer);
            Assert.Equal(("R1", (int)PointerEventType.DOWN, 0.5f, 0.25f), (tap.DeviceIdStr, tap.Mask, tap.X, tap.Y));

            UIMasterControl.SendText("hi", ids, true);
            var text = SendControlCommand.Parser.ParseFrom(Next(frames, CMD.SendControlCommand).Buffer);
            Assert.Equal("R1", text.Deviceids);
            // Set clipboard and paste (type 9, paste flag, length 2, "hi"), then Enter (keycode 66) down and up.
            var expected = new byte[] { 9, 0, 0, 0, 0, 0, 0, 0, 0, 1, 0, 0, 0, 2, (byte)'h', (byte)'i' }
                .Concat(new byte[] { 0, 0, 0, 0, 0, 66, 0, 0, 0, 0, 0, 0, 0, 0, 0, 1, 0, 0, 0, 66, 0, 0, 0, 0, 0, 0, 0, 0 }).ToArray();
            Assert.Equal(expected, text.Data.ToByteArray());
        }
        finally
        {
            service.Stop();
            peer.Stop();
            UIMasterControl.devicePhoneDic.TryRemove(received.deviceId, out _);
        }
    }
}
