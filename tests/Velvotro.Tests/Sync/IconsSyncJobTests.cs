/*
 * Runs the icon sync console program against the local test server and inspects the databases it
 * leaves in the test's home folder. The constructor restores list.json from the repository copy
 * before each test, because some tests rewrite it to add or renumber revisions. Each test makes
 * its own home, so database files and SyncSettings never carry over between tests. SetLastLaunch
 * seeds the last-launch time that decides whether a run is skipped. The index files are read back
 * with protobuf and the icon SVGs with LiteDB, and the last test drives SyncManager in-process to
 * read its static state.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using LiteDB;
using Newtonsoft.Json;
using ProtoBuf;
using Velvotro.Repository;
using Velvotro.Sync;
using Xunit;

namespace Velvotro.Tests.Sync
{
  /// <summary>Job 18: `mono Velvotro.Sync.exe` against the stand-in server's list.json and revisions.</summary>
  [Collection("StandInServer")]
  public class IconsSyncJobTests
  {
    private readonly StandInServerFixture _server;
    private readonly string _sync = StandInServerFixture.ProgramPath("Velvotro.Sync", "Velvotro.Sync.exe");

    public IconsSyncJobTests(StandInServerFixture server)
    {
      _server = server;
      // Overwriting replaces whatever an earlier test wrote into the server's shared data folder.
      File.Copy(Path.Combine(StandInServerFixture.Repo, "stubs", "Velvotro.StandInServer", "data", "sync", "4", "list.json"), ListFile, true);
    }

    private string ListFile => _server.DataFile("sync/4/list.json");

    // The repository copies the database of another user folder beside the home: one home per folder.
    private static string NewHome() => Directory.CreateDirectory(Path.Combine(StandInServerFixture.NewHome(), "user")).FullName;

    private static string DbFile(string home, string name) => Path.Combine(home, "AppData", "Local", "Velvotro", "Pichon", "Db", name);

    /// <summary>
    /// Deserializes with protobuf-net, so T must match the type the sync wrote; opening throws if
    /// the program never created the file.
    /// </summary>
    private static T Read<T>(string home, string name)
    {
      using (var stream = File.OpenRead(DbFile(home, name)))
        return Serializer.Deserialize<T>(stream);
    }

    private static void SetLastLaunch(string home, DateTime lastLaunch)
    {
      var file = StandInServerFixture.SettingsFile(home, "SyncSettings");
      Directory.CreateDirectory(Path.GetDirectoryName(file));
      // Only LastLaunch is set; the other SyncSettings members keep the values of the
      // parameterless constructor.
      File.WriteAllText(file, JsonConvert.SerializeObject(new SyncSettings { LastLaunch = lastLaunch }));
    }

    [Fact]
    public void A_fresh_database_gets_every_revision_created_updated_and_deleted_icons_included()
    {
      var home = NewHome();

      StandInServerFixture.RunProgram(_sync, home);

      var index = Read<NewRepositoryData>(home, "FullIconsIndex.ldb");
      var search = Read<IconsSearchIndex>(home, "FullIconsSearchIndex.ldb");
      // Revision 2 is the last one in the served list. Icon 1002 must be missing both here and in
      // the SVG store, so the revisions' deletes have to be applied as well as the creates and
      // updates.
      Assert.Equal(2, index.Revision);
      Assert.Equal(new[] { "1001", "1003", "1004" }, index.IconIndex.Select(i => i.Id).OrderBy(i => i));
      var check = index.IconIndex.Single(i => i.Id == "1001");
      Assert.Equal(PlatformType.IOS, check.Platform);
      Assert.Equal(900, check.Popularity);
      // CategoryNumber and the search index's name, tag and subcategory numbers are positions in
      // shared string tables, so each lookup goes through those arrays.
      Assert.Equal("User Interface", index.Categories[check.CategoryNumber]);
      Assert.Equal(PlatformType.Android_L, index.IconIndex.Single(i => i.Id == "1004").Platform);
      var words = search.TagsAndNames;
      Assert.Equal("check mark", words[search.Index["1001"].Name]);
      Assert.Equal(new[] { "check", "done", "ok" }, search.Index["1001"].Tags.Select(t => words[t]));
      Assert.Equal("Checks", search.SubCategories[search.Index["1001"].SubCategory]);
      // A direct connection opens the LiteDB file in this process only; the sync process has
      // already ended by this point.
      using (var db = new LiteDatabase(new ConnectionString { Filename = DbFile(home, "FullIcons.ldb"), Connection = ConnectionType.Direct }))
      {
        var svgs = db.GetCollection<NewIconData>();
        // The SVG is stored encrypted and is read back through NewIconData.Decrypt; the expected
        // text includes the namespace attributes.
        Assert.Equal("<svg xmlns=\"http://www.w3.org/2000/svg\" xmlns:xlink=\"http://www.w3.org/1999/xlink\" viewBox=\"0 0 24 24\"><path d=\"M3 13l6 6L21 5\"/></svg>",
          NewIconData.Decrypt(svgs.FindById("1001").Svg));
        Assert.Null(svgs.FindById("1002"));
      }
    }

    [Fact]
    public void A_database_at_the_last_revision_is_left_as_it_is()
    {
      var home = NewHome();
      StandInServerFixture.RunProgram(_sync, home);
      // The write time is taken before the second run so that an untouched index can be detected
      // afterwards.
      var saved = File.GetLastWriteTimeUtc(DbFile(home, "FullIconsIndex.ldb"));
      // 19 hours ago is past the 18-hour gap, so the second run goes on to compare revisions
      // instead of skipping.
      SetLastLaunch(home, DateTime.UtcNow.AddHours(-19));

      var output = StandInServerFixture.RunProgram(_sync, home);

      Assert.Contains("Not necessary to update", output);
      Assert.Equal(saved, File.GetLastWriteTimeUtc(DbFile(home, "FullIconsIndex.ldb")));
    }

    [Fact]
    public void A_sync_within_18_hours_of_the_last_one_is_skipped()
    {
      var home = NewHome();
      // 17 hours ago is inside the 18-hour gap, so the run must skip before creating any database
      // and must leave LastLaunch unchanged.
      var lastLaunch = DateTime.UtcNow.AddHours(-17);
      SetLastLaunch(home, lastLaunch);

      var output = StandInServerFixture.RunProgram(_sync, home);

      Assert.Contains("Skip", output);
      Assert.False(File.Exists(DbFile(home, "FullIconsIndex.ldb")));
      Assert.Equal(lastLaunch, JsonConvert.DeserializeObject<SyncSettings>(File.ReadAllText(StandInServerFixture.SettingsFile(home, "SyncSettings"))).LastLaunch);
    }

    [Fact]
    public void An_icon_created_without_a_category_is_saved_and_the_index_loads_again()
    {
      // Writes a third revision as gzipped JSON into the server's data folder; the icon has
      // subcategories but no category.
      using (var writer = new StreamWriter(new GZipStream(File.Create(_server.DataFile("sync/4/3.json.gz")), CompressionMode.Compress)))
        writer.Write("[{\"icon_id\": \"1005\", \"action\": \"create\", \"data\": {\"id\": \"1005\", \"canonical_name\": \"star\", \"platform\": \"ios7\", \"subcategories\": {\"Shapes\": \"Stars\"}, "
          + "\"created\": 1500000400, \"tags\": [\"star\"], \"files\": {\"svg\": \"<svg viewBox=\\\"0 0 24 24\\\"/>\"}, \"popularity\": 100}}]");
      // list.json is edited by text replacement, which relies on the exact spacing of
      // "\"last_revision\": 2" and "\"revisions\": [" in the served file. The new entry points at
      // the local server on port 8700.
      File.WriteAllText(ListFile, File.ReadAllText(ListFile).Replace("\"last_revision\": 2", "\"last_revision\": 3")
        .Replace("\"revisions\": [", "\"revisions\": [{\"id\": 3, \"url\": \"http://127.0.0.1:8700/sync/4/3.json.gz\"},"));
      var home = NewHome();
      StandInServerFixture.RunProgram(_sync, home);
      SetLastLaunch(home, DateTime.UtcNow.AddHours(-19));

      // The second run must load the saved index that holds the icon without a category, report
      // revision 3 and find nothing newer.
      var output = StandInServerFixture.RunProgram(_sync, home);

      Assert.Contains("Last revision on local: 3", output);
      Assert.Contains("Not necessary to update", output);
      Assert.Contains(Read<NewRepositoryData>(home, "FullIconsIndex.ldb").IconIndex, i => i.Id == "1005");
    }

    [Fact]
    public void A_revision_missing_from_the_list_stops_the_sync_and_saves_no_index()
    {
      // Renumbering revision 2 as 3 leaves a gap after revision 1, so the sync cannot fetch
      // revision 2.
      File.WriteAllText(ListFile, File.ReadAllText(ListFile).Replace("\"id\": 2", "\"id\": 3"));
      var home = NewHome();

      var output = StandInServerFixture.RunProgram(_sync, home);

      Assert.Contains("Failure to download revision 2", output);
      Assert.False(File.Exists(DbFile(home, "FullIconsIndex.ldb")));
    }

    [Fact]
    public void A_failed_revision_ends_the_run_and_completes_its_waiters()
    {
      // This is the same gap as the test above, but here the sync runs in this process so that its
      // static state can be read afterwards.
      File.WriteAllText(ListFile, File.ReadAllText(ListFile).Replace("\"id\": 2", "\"id\": 3"));
      // The new home serves only as an empty temporary folder for the three database files.
      var db = StandInServerFixture.NewHome();

      using (var sync = new SyncManager(new NewIconsRepository(Path.Combine(db, "FullIconsIndex.ldb"), Path.Combine(db, "FullIconsSearchIndex.ldb"), Path.Combine(db, "FullIcons.ldb"))))
        sync.Run().Wait();

      // IsRunning and CompletionSource are static and shared by every run in the process, so the
      // failure path must clear the flag and complete the task.
      Assert.False(SyncManager.IsRunning);
      Assert.True(SyncManager.CompletionSource.Task.IsCompleted);
    }
  }
}
