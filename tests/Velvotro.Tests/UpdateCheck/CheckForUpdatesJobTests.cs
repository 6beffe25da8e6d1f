/*
 * Runs the update checker console program with a job name against the local test server, which
 * serves whatever version list ServeVersions wrote. Each test uses a new home, so the
 * CheckForUpdatesSettings file is absent unless the test writes it. LastCheck reads that file back
 * to see whether the run stamped the time of the check. The program's output shows whether an
 * update notice appeared, and the server's recorded analytics posts show what the job reported.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Xunit;

namespace Velvotro.Tests.UpdateCheck
{
  /// <summary>Job 15: `mono Velvotro.UpdateChecker.exe check_version` against the stand-in server.</summary>
  [Collection("StandInServer")]
  public class CheckForUpdatesJobTests
  {
    /// <summary>
    /// These strings must match the program's output text exactly, wording included.
    /// </summary>
    private const string NeedToUpdate = "New updates is available";
    private const string NoUpdates = "You are using the latest version";

    private readonly StandInServerFixture _server;
    private readonly string _checker = StandInServerFixture.ProgramPath("Velvotro.UpdateChecker", "Velvotro.UpdateChecker.exe");

    public CheckForUpdatesJobTests(StandInServerFixture server)
    {
      _server = server;
    }

    private void ServeVersions(string list)
    {
      // The file is shared by every test in the collection, so each test writes the list it needs
      // before running.
      File.WriteAllText(_server.DataFile("download/App_for_Windows/info/list.txt"), list);
    }

    private static DateTime LastCheck(string home)
    {
      var json = File.ReadAllText(StandInServerFixture.SettingsFile(home, "CheckForUpdatesSettings"));
      return JsonConvert.DeserializeObject<CheckForUpdatesSettings>(json).LastCheck;
    }

    [Fact]
    public void A_newer_version_shows_the_update_notification_and_stamps_the_last_check()
    {
      ServeVersions("5.7.1.8 03.14.2017 10:00\nbroken row\n5.7.2.0 06.01.2017 12:00\n");
      var home = StandInServerFixture.NewHome();
      // The post count is taken first so that the assertion looks only at posts made by this run,
      // since the server is shared across the collection.
      var posts = _server.Server.AnalyticsPosts.Length;

      var output = StandInServerFixture.RunProgram(_checker, home, "check_version");

      Assert.Contains(NeedToUpdate, output);
      // A five-minute window allows for the run time and still proves the stamp is fresh.
      Assert.True(DateTime.UtcNow - LastCheck(home) < TimeSpan.FromMinutes(5));
      // The check's reason is tracked on the analytics server.
      Assert.Contains(_server.Server.AnalyticsPosts.Skip(posts), p => p.Path == "/api/analytics/track" && p.Form["event"] == "job"
        && p.Form["userId"] == "anonymous" && p.Form["properties"] == "{\"check_for_updates\":\"schedule\"}");
    }

    [Fact]
    public void No_newer_version_shows_nothing_in_schedule_mode_and_stamps_the_last_check()
    {
      // Neither listed version is newer, and schedule mode stays silent rather than printing the
      // up-to-date message.
      ServeVersions("5.7.1.8 03.14.2017 10:00\n5.6.9.9 01.02.2017 12:00\n");
      var home = StandInServerFixture.NewHome();

      var output = StandInServerFixture.RunProgram(_checker, home, "check_version");

      Assert.DoesNotContain(NeedToUpdate, output);
      Assert.DoesNotContain(NoUpdates, output);
      Assert.True(DateTime.UtcNow - LastCheck(home) < TimeSpan.FromMinutes(5));
    }

    [Fact]
    public void A_check_that_is_not_due_is_skipped()
    {
      ServeVersions("5.8.0.0 06.01.2017 12:00\n");
      var home = StandInServerFixture.NewHome();
      var settingsFile = StandInServerFixture.SettingsFile(home, "CheckForUpdatesSettings");
      Directory.CreateDirectory(Path.GetDirectoryName(settingsFile));
      var lastCheck = DateTime.UtcNow.AddDays(-13);
      // An anonymous object writes just the two members that CheckForUpdatesSettings reads.
      File.WriteAllText(settingsFile, JsonConvert.SerializeObject(new { LastCheck = lastCheck, Enabled = true }));

      var output = StandInServerFixture.RunProgram(_checker, home, "check_version");

      Assert.DoesNotContain(NeedToUpdate, output);
      Assert.Equal(lastCheck, LastCheck(home));
    }

    [Fact]
    public void No_job_name_or_an_unknown_one_does_no_work()
    {
      ServeVersions("5.8.0.0 06.01.2017 12:00\n");
      var home = StandInServerFixture.NewHome();

      // Neither a missing job name nor the unknown name "check" may run a check or create the
      // settings file.
      Assert.DoesNotContain(NeedToUpdate, StandInServerFixture.RunProgram(_checker, home));
      Assert.DoesNotContain(NeedToUpdate, StandInServerFixture.RunProgram(_checker, home, "check"));
      Assert.False(File.Exists(StandInServerFixture.SettingsFile(home, "CheckForUpdatesSettings")));
    }
  }
}
