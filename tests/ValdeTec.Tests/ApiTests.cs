using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Backend;
using Newtonsoft.Json.Linq;
using SQLite;
using ValdeTec.Api.Sqllite.Entities;
using ValdeTec.Model;
using ValdeTec.Network;
using ValdeTec.Sqllite;
using ValdeTec.Sqllite.Entities;
using ValdeTec.Sqllite.Model;
using ValdeTec.Tools;
using ValdeTec.UIHandle;
using Xunit;

namespace ValdeTec.Tests;

/// <summary>
/// The account API jobs against the backend stand-in on loopback.
/// UILogin.getCurrentLoginInfo, UIUpload.backup/load and UICloud.getSubscribeDeviceList read
/// MainWindow.isLogin, a static on a WPF class that cannot load here, so those jobs are run
/// through the requests those methods make.
/// </summary>
public sealed class ApiFixture : IDisposable
{
    public BackendServer Server { get; } = new BackendServer(0).Start();
    public string Folder { get; } = Directory.CreateTempSubdirectory("valdetec-api-").FullName;
    private readonly string oldCulture = PublicVar.Setting.currentCulture;

    public ApiFixture()
    {
        // Settings are saved to the database: keep it in the temp folder.
        Session.SessionDB = new SQLiteAsyncConnection(Path.Combine(Folder, "Data"), storeDateTimeAsTicks: true);
        Session.SessionDB.CreateTableAsync<SettingModel>().Wait();
        // MainWindow sets the culture at start-up; getUiCloudItem reads it.
        PublicVar.Setting.currentCulture = "English";
    }

    /// <summary>Points the program at the stand-in and signs in as the login window does.</summary>
    public async Task SignIn()
    {
        PublicVar.Setting.apiUrl = Server.ApiUrl;
        var reply = JObject.Parse(await UILogin.Instance.loginEmail("t2@example.test", "secret", false));
        Assert.Equal((int)UIResponseCode.Success, (int)reply["Code"]);
    }

    /// <summary>Uploads the three backup parts as UIUpload.backup does; returns the file id.</summary>
    public async Task<string> Upload(string dbFile)
    {
        string key = Path.Combine(Folder, "adbkey"), pub = Path.Combine(Folder, "adbkey.pub");
        File.WriteAllText(key, "private key");
        File.WriteAllText(pub, "public key");
        var fields = MApiHttpClient.CreateDeviceMapField();
        fields.Add("remark", "t2");
        var files = new Dictionary<string, string> { { "keyFile", key }, { "pubFile", pub }, { "dbFile", dbFile } };
        UIResponse response = await MApiHttpClient.Instance.CommonRequestFile("user.files_backup", fields, files);
        Assert.Equal(UIResponseCode.Success, response.Code);
        return (string)response.Data["fileId"];
    }

    public void Dispose()
    {
        PublicVar.Setting.apiUrl = "";
        PublicVar.Setting.currentCulture = oldCulture;
        MApiHttpClient.Instance.SetTokenNull();
        Session.SessionDB.CloseAsync().Wait();
        Session.SessionDB = null; // the next user opens the program's own database again
        Server.Dispose();
        Directory.Delete(Folder, true);
    }
}

[Collection("Program")]
public class ApiTests : IClassFixture<ApiFixture>
{
    private readonly ApiFixture f;
    public ApiTests(ApiFixture fixture) => f = fixture;

    private static readonly Func<string, string, Action<double>, CancellationToken, Task<bool>> Download =
        typeof(UIUpload).Assembly.GetType("ValdeTec.Api.Tools.DownloadHelper")!.GetMethod("DownloadFileAsync")!
            .CreateDelegate<Func<string, string, Action<double>, CancellationToken, Task<bool>>>();

    [Fact] // Signing in hands out the token that later requests carry.
    public async Task SignInSetsTheTokenLaterRequestsCarry()
    {
        PublicVar.Setting.apiUrl = f.Server.ApiUrl;
        MApiHttpClient.Instance.SetTokenNull();
        Assert.Equal(UIResponseCode.TokenError, (await UILogin.Instance.getUpdateInfo()).Code);

        await f.SignIn();
        UIResponse update = await UILogin.Instance.getUpdateInfo();
        Assert.True(MApiHttpClient.NetworkSuccess);
        Assert.Equal(BackendServer.CodeNotFound, update.ServiceCode); // known token, no update offered
    }

    [Fact] // A server that cannot be reached gives the failure response.
    public async Task AnUnreachableServerGivesTheFailureResponse()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int closedPort = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        PublicVar.Setting.apiUrl = "http://127.0.0.1:" + closedPort;

        var reply = JObject.Parse(await UILogin.Instance.loginEmail("t2@example.test", "secret", false));
        Assert.Equal((int)UIResponseCode.Failed, (int)reply["Code"]);
        Assert.False(MApiHttpClient.NetworkSuccess);
    }

    [Fact] // Every key is refused and the abilities answer keeps every limit on.
    public async Task KeysAreRefusedAndTheLimitsStayOn()
    {
        PublicVar.Setting.apiUrl = f.Server.ApiUrl;
        MApiHttpClient.Instance.SetTokenNull();
        await Record.ExceptionAsync(() => MApiHttpClient.Instance.CheckAbility());
        Assert.False(MApiHttpClient.isBackHeartSuccess); // not signed in: refused, nothing changed

        await f.SignIn();
        UIResponse check = await UILogin.Instance.checkDevice("AAAA-BBBB-CCCC");
        UIResponse active = await UILogin.Instance.activeDevice("AAAA-BBBB-CCCC", "t2@example.test", "1234");
        Assert.Equal((UIResponseCode.Failed, BackendServer.CodeKeyRefused), (check.Code, check.ServiceCode));
        Assert.Equal((UIResponseCode.Failed, BackendServer.CodeKeyRefused), (active.Code, active.ServiceCode));

        // The flags are cleared here, in the test's own call, only to see the unpaid answer set
        // them again. CheckAbility then fails at APIAdapter.LimitChange (MainWindow.isLimit, WPF).
        PublicVar.limit_files_backup = PublicVar.limit_script_tt = PublicVar.limit_script_rcs = PublicVar.limit_script_whatsapp = false;
        await Record.ExceptionAsync(() => MApiHttpClient.Instance.CheckAbility());
        Assert.True(MApiHttpClient.isBackHeartSuccess);
        Assert.True(PublicVar.limit_files_backup && PublicVar.limit_script_tt && PublicVar.limit_script_rcs && PublicVar.limit_script_whatsapp);
    }

    [Fact] // A subscription is added, listed and deleted through the server (sync mode).
    public async Task CloudSubscriptionIsAddedListedAndDeleted()
    {
        await f.SignIn();
        await UICloud.Instance.setIsSync(true);
        try
        {
            Assert.All(await UICloud.Instance.getUiCloudItem(), x => Assert.True(x.isNull));
            const string address = "http://127.0.0.1:9/sub/farm?server=127.0.0.1:5555&remark=one";
            UIResponse added = await UICloud.Instance.createCloudSubscribe(address, "farm", 0, "");
            Assert.Equal(UIResponseCode.Success, added.Code);

            var listed = await UICloud.Instance.getUiCloudItem();
            Assert.Equal((address, "farm"), (listed[0].address, listed[0].remark));
            Assert.Equal(10, listed.Count);

            var deleted = JObject.Parse(await UICloud.Instance.deleteCloudSubscribe(((CloudSubscribe)added.Data).id));
            Assert.Equal((int)UIResponseCode.Success, (int)deleted["Code"]);
            Assert.All(await UICloud.Instance.getUiCloudItem(), x => Assert.True(x.isNull));
        }
        finally
        {
            await UICloud.Instance.setIsSync(false);
        }
    }

    [Fact] // The parse answer fills SubscribeInfo as getSubscribeDeviceList reads it; a bad address is refused.
    public async Task ASubscriptionAddressIsParsedOrRefused()
    {
        await f.SignIn();
        async Task<UIResponse> Parse(string url)
        {
            var fields = MApiHttpClient.CreateDeviceMapField();
            fields.Add("url", url);
            return await MApiHttpClient.Instance.CommonRequest("cloud.parse_url", fields);
        }

        UIResponse ok = await Parse("http://127.0.0.1:9/sub/farm?server=127.0.0.1:5555&id=7&remark=one&provider=P");
        SubscribeInfo info = JsonHelper.ToObject<SubscribeInfo>((string)ok.Data["result"]);
        Assert.Equal("farm", info.info.name);
        Assert.Equal((7, "127.0.0.1:5555", "one"), (info.list[0].id, info.list[0].server, info.list[0].remark));
        Assert.Equal("P", info.provider.name);

        Assert.Equal(UIResponseCode.Failed, (await Parse("not an address")).Code);

        // Each listed phone is named by its auth address's device, or by its id where that is no address.
        var deviceId = typeof(UICloud).GetMethod("getAuthDeviceId", BindingFlags.NonPublic | BindingFlags.Static)!;
        Assert.Equal("9", deviceId.Invoke(null, new object[] { new ListItem { id = 7, authUrl = "http://127.0.0.1:9/open?device=9" } }));
        Assert.Equal("7", deviceId.Invoke(null, new object[] { new ListItem { id = 7, authUrl = "open?device=9" } }));
    }

    [Fact] // The database goes up as UIUpload.backup sends it and comes back as load fetches it.
    public async Task BackupUploadsTheDatabaseAndRestoreBringsItBack()
    {
        await f.SignIn();
        string db = Path.Combine(f.Folder, "backup.db");
        var conn = new SQLiteAsyncConnection(db);
        await conn.CreateTableAsync<Android>();
        await conn.InsertAsync(new Android { onlyMark = "SER1", markName = "phone one", markNo = 3 });
        await conn.CloseAsync();
        string id = await f.Upload(db);

        var fields = MApiHttpClient.CreateDeviceMapField();
        fields.Add("fileId", id);
        UIResponse restore = await MApiHttpClient.Instance.CommonRequest("user.files_restore", fields);
        var paths = JsonHelper.ToObject<UIUpload.backUpModel>((string)restore.Data["result"]);
        string back = Path.Combine(f.Folder, "DataUpload");
        Assert.True(await Download(paths.dbPath, back, null, default));

        var restored = new SQLiteAsyncConnection(back);
        Android row = await restored.FindAsync<Android>(x => x.onlyMark == "SER1");
        await restored.CloseAsync();
        Assert.Equal(("phone one", 3), (row.markName, row.markNo));
    }

    [Fact] // The offered update file is downloaded with its progress.
    public async Task AnUpdateFileIsDownloadedWithItsProgress()
    {
        await f.SignIn();
        byte[] payload = new byte[300_000];
        new Random(42).NextBytes(payload);
        string source = Path.Combine(f.Folder, "setup.bin");
        File.WriteAllBytes(source, payload);
        f.Server.UpdateFields["download"] = f.Server.ApiUrl + "/files/" + await f.Upload(source) + "/dbFile";
        f.Server.UpdateFields["versionNo"] = "9.9.9";

        UIResponse update = await UILogin.Instance.getUpdateInfo();
        f.Server.UpdateFields.Clear();
        var progress = new List<double>();
        string target = Path.Combine(f.Folder, "setup.exe");
        Assert.True(await Download((string)update.Data["download"], target, progress.Add, default));

        Assert.Equal(payload, File.ReadAllBytes(target));
        Assert.True(progress.Count > 1);
        Assert.Equal(progress.OrderBy(x => x), progress);
        Assert.Equal(100, progress[^1]);
        Assert.False(await Download(f.Server.ApiUrl + "/files/999/dbFile", target, null, default)); // missing file
    }
}
