using System.Reflection;
using System.Threading.Tasks.Dataflow;
using Newtonsoft.Json.Linq;
using ValdeTec.Models;
using ValdeTec.Sqllite;
using ValdeTec.Sqllite.Entities;
using ValdeTec.Sqllite.Model;
using ValdeTec.UIHandle;
using Xunit;

namespace ValdeTec.Tests;

/// <summary>
/// Points the program's database at a temp folder. PublicVar.AppPath is readonly (the program folder),
/// so the paths Session derived from it are what is redirected; Reopen() closes the database so the
/// next use opens it again as a restart would.
/// </summary>
public sealed class LocalDb : IDisposable
{
    public readonly string Dir = Directory.CreateTempSubdirectory("valdetec-db-").FullName;
    private readonly Dictionary<string, object> saved = new();
    private readonly string setting = Newtonsoft.Json.JsonConvert.SerializeObject(PublicVar.Setting);
    private static readonly string[] Paths = { "databasePath", "databasePathTemp", "databasePathUpload", "olddatabasePath", "olddatabasePathTemp", "olddatabasePathUpload" };

    public LocalDb()
    {
        foreach (var name in Paths)
        {
            saved[name] = Member(name).GetValue(null);
            Member(name).SetValue(null, Path.Combine(Dir, name.Replace("old", "").Replace("databasePath", "Data")));
        }
        Reopen();
    }

    public string Data => Session.databasePath;
    public string DataTemp => Path.Combine(Dir, "DataTemp");

    private static FieldInfo Member(string name) =>
        typeof(Session).GetField(name, BindingFlags.NonPublic | BindingFlags.Static)
        ?? typeof(Session).GetField($"<{name}>k__BackingField", BindingFlags.NonPublic | BindingFlags.Static)!;

    public void Reopen()
    {
        Session.Stop().Wait();
        Session.SessionDB = null;
        var temp = Member("_sessionDBTemp");
        (temp.GetValue(null) as SQLite.SQLiteAsyncConnection)?.CloseAsync().Wait();
        temp.SetValue(null, null);
        SQLite.SQLiteAsyncConnection.ResetPool();
    }

    public void Dispose()
    {
        Reopen();
        foreach (var (name, value) in saved)
            Member(name).SetValue(null, value);
        typeof(PublicVar).GetProperty(nameof(PublicVar.Setting))!.SetValue(null, Newtonsoft.Json.JsonConvert.DeserializeObject<Setting>(setting));
        foreach (var key in PublicVar.LastConnectPhoneInfos.Keys.Concat(PublicVar.PhoneGroupInfos.Keys).Where(k => k.StartsWith("t1-")))
        {
            PublicVar.LastConnectPhoneInfos.TryRemove(key, out _);
            PublicVar.PhoneGroupInfos.TryRemove(key, out _);
        }
        try { Directory.Delete(Dir, true); } catch (IOException) { }
    }
}

// UIGrouping/UISpeechcraft(Group) writes (create, rename, delete) first read MainWindow.isLogin, a static
// on a WPF window, and UIWindow's static fields hold WPF types: neither loads on plain .NET, so those
// calls are not made here. Rows they would have written are inserted as setup instead.
[Collection("Program")]
public class LocalDataTests : IClassFixture<LocalDb>
{
    private readonly LocalDb db;

    public LocalDataTests(LocalDb db)
    {
        this.db = db;
        db.Reopen();
        foreach (var f in Directory.GetFiles(db.Dir))
            File.Delete(f);
        // Opened once before anything runs in parallel, as App start-up does with LoadSetting
        // (SessionDB publishes the connection before its tables exist).
        _ = Session.SessionDB;
    }

    private static SQLite.SQLiteAsyncConnection Db => Session.SessionDB;

    /// <summary>A phone connecting for the first time: PhoneControl.ReadPhoneInfo posts its row.</summary>
    private static async Task Connect(string serial, string model, int no)
    {
        PublicVar.UpdatePhoneChangeAction.Post(new Android { onlyMark = serial, markName = model, markNo = no, extend = "1" });
        await Until(async () => await Db.FindAsync<Android>(x => x.onlyMark == serial) != null);
    }

    /// <summary>The ActionBlock writes in the background: waits up to 15 s for its row.</summary>
    private static async Task Until(Func<Task<bool>> done)
    {
        var deadline = DateTime.UtcNow.AddSeconds(15);
        while (!await done())
        {
            Assert.True(DateTime.UtcNow < deadline, "the row was not written in 15 s");
            await Task.Delay(20);
        }
    }

    private static async Task<List<string>> GroupNamesInOrder() =>
        (await UIGrouping.Instance.getDeviceGroup()).OrderBy(x => x.index).Select(x => x.groupName).ToList();

    [Fact]
    public async Task GroupOrderAndMembersAreStoredAndReadBackAtStart()
    {
        foreach (var (name, index) in new[] { ("A", 0), ("B", 1), ("C", 2) })
            await Db.InsertAsync(new DeviceGroup { groupName = name, index = index, androidIds = name == "A" ? "t1-g-x,t1-g-y" : "" });
        var ids = (await UIGrouping.Instance.getDeviceGroup()).ToDictionary(x => x.groupName, x => x.id);

        // MainWindow's drop handler passes both group lists; an id found in both takes the second list's index.
        await UIGrouping.Instance.updateIndex(
            new List<GroupItem> { new() { Id = ids["C"], Index = 1 }, new() { Id = ids["A"], Index = 2 }, new() { Id = ids["B"], Index = 0 } },
            new List<GroupItem> { new() { Id = ids["B"], Index = 3 } });

        db.Reopen();
        Assert.Equal(new[] { "C", "A", "B" }, await GroupNamesInOrder());
        await PublicVar.LoadDeviceInfos();
        Assert.Contains(ids["A"], PublicVar.PhoneGroupInfos["t1-g-y"]);
    }

    [Fact]
    public async Task RenumberedPhoneIsStoredAndLoadedAtStart()
    {
        await Connect("t1-serial-a", "Pixel", 1);

        var res = await UILogin.Instance.editPhoneInfo("t1-serial-a", "Desk", 7);

        Assert.Equal(UIResponseCode.Success, res.Code);
        var json = JObject.Parse(await UILogin.Instance.getPhoneInfo("t1-serial-a"));
        Assert.Equal("Desk", (string)json["Data"]!["markName"]!);
        Assert.Equal(7, (int)json["Data"]!["markNo"]!);
        // After a restart App loads the table into LastConnectPhoneInfos, which new connections read.
        PublicVar.LastConnectPhoneInfos.TryRemove("t1-serial-a", out _);
        db.Reopen();
        await PublicVar.LoadDeviceInfos();
        Assert.Equal(("Desk", 7), (PublicVar.LastConnectPhoneInfos["t1-serial-a"].markName, PublicVar.LastConnectPhoneInfos["t1-serial-a"].markNo));
    }

    [Fact] // The thumbnail note (DevicePage remark box): stored, kept through a rename, read back at start.
    public async Task RemarkIsStoredKeptThroughARenameAndLoadedAtStart()
    {
        await Connect("t1-serial-r", "Pixel", 4);
        PublicVar.SetLastConnectPhoneInfo("t1-serial-r", "Pixel", 4, "1");

        await UIMasterControl.Instance.setDeviceRemark("t1-serial-r", "shelf 2");
        await Until(async () => (await Db.FindAsync<Android>(x => x.onlyMark == "t1-serial-r"))?.remark != null);
        await UILogin.Instance.editPhoneInfo("t1-serial-r", "Desk", 8);

        Assert.Equal("shelf 2", UIMasterControl.Instance.getDeviceRemark("t1-serial-r"));
        PublicVar.LastConnectPhoneInfos.TryRemove("t1-serial-r", out _);
        db.Reopen();
        await PublicVar.LoadDeviceInfos();
        Assert.Equal(("Desk", "shelf 2"), (PublicVar.LastConnectPhoneInfos["t1-serial-r"].markName, UIMasterControl.Instance.getDeviceRemark("t1-serial-r")));
    }

    [Fact]
    public async Task BatchRenameKeepsNumbersAndSkipsUnknownPhones()
    {
        await Connect("t1-serial-b", "Pixel", 2);
        await Connect("t1-serial-c", "Moto", 3);

        var res = await UILogin.Instance.editBathPhoneName(new List<string> { "t1-serial-b", "t1-never-seen", "t1-serial-c" }, "Shop");

        Assert.Equal(UIResponseCode.Success, res.Code);
        var rows = (await Db.Table<Android>().ToListAsync()).ToDictionary(x => x.onlyMark);
        Assert.Equal(("Shop", 2), (rows["t1-serial-b"].markName, rows["t1-serial-b"].markNo));
        Assert.Equal(("Shop", 3), (rows["t1-serial-c"].markName, rows["t1-serial-c"].markNo));
        Assert.False(rows.ContainsKey("t1-never-seen"));
    }

    [Fact]
    public async Task RenumberingAPhoneWithNoRowFailsAndStoresNothing()
    {
        var res = await UILogin.Instance.editPhoneInfo("t1-never-connected", "X", 9);

        Assert.Equal(UIResponseCode.Failed, res.Code);
        Assert.Null(await Db.FindAsync<Android>(x => x.onlyMark == "t1-never-connected"));
        Assert.False(PublicVar.LastConnectPhoneInfos.ContainsKey("t1-never-connected"));
    }

    // UIWindow.setSetting sets the field on PublicVar.Setting and calls PublicVar.SaveSetting
    // (= SaveSettingNow, not awaited); UIWindow cannot load here, so the test does the same two steps.
    [Fact]
    public async Task ChangedSettingIsSavedAndLoadedAtStart()
    {
        PublicVar.Setting.refresh_rate = "3";
        PublicVar.Setting.image_save_path = Path.Combine(db.Dir, "shots");
        await PublicVar.SaveSettingNow();
        PublicVar.Setting.refresh_rate = "0";

        db.Reopen();
        await PublicVar.LoadSetting();

        Assert.Equal("3", PublicVar.Setting.refresh_rate);
        Assert.Equal(Path.Combine(db.Dir, "shots"), PublicVar.Setting.image_save_path);
        Assert.Single(await Db.Table<SettingModel>().ToListAsync());
    }

    // Restore: UIUpload downloads the backed-up database to Session.databasePathUpload; the next
    // open keeps the current file as <time>.data and takes the downloaded one.
    [Fact]
    public async Task DownloadedDatabaseReplacesTheCurrentOneAtNextOpen()
    {
        await Db.InsertAsync(new DeviceGroup { groupName = "restored", androidIds = "" });
        File.Copy(db.Data, Session.databasePathUpload);
        var group = (await UIGrouping.Instance.getDeviceGroup()).Single();
        group.groupName = "local";
        await Db.UpdateAsync(group);
        db.Reopen();

        Assert.Equal(new[] { "restored" }, await GroupNamesInOrder());
        Assert.False(File.Exists(Session.databasePathUpload));
        Assert.Single(Directory.GetFiles(db.Dir, "*.data"));
    }

    [Fact]
    public async Task BackUpCopiesTheTablesToDataTempWhichReplacesDataAtNextOpen()
    {
        await Db.InsertAsync(new DeviceGroup { groupName = "G1", index = 0, androidIds = "t1-serial-d" });
        await Db.InsertAsync(new Speechcraft { text = "hello", hotkey = "F5" });
        await Db.InsertAsync(new SettingModel { id = 1, value = "{\"refresh_rate\":\"2\"}" });
        PublicVar.InsertJsTaskAction.Post(new JsTask { name = "run.js", fileName = "run.js", createTime = DateTime.Now, deviceCount = 2, isIng = true });
        await Until(async () => await Db.Table<JsTask>().CountAsync() == 1);

        await Session.BackUp();

        Assert.True(File.Exists(db.DataTemp));
        db.Reopen();
        Assert.Equal(new[] { "G1" }, await GroupNamesInOrder());
        Assert.False(File.Exists(db.DataTemp));
        Assert.Equal("F5", (await UISpeechcraft.Instance.getSpeechcraft()).Single().hotkey);
        Assert.Equal("run.js", (await Db.Table<JsTask>().ToListAsync()).Single().name);
        await PublicVar.LoadSetting();
        Assert.Equal("2", PublicVar.Setting.refresh_rate);
    }
}
