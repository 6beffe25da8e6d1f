using System;
using System.IO;
using Xunit;

namespace Velvotro.Tests.UpdateCheck
{
  public class SettingsTests
  {
    [Fact]
    public void Load_gives_the_defaults_when_the_file_is_missing_or_broken()
    {
      var path = Settings.GetFilePath<CheckForUpdatesSettings>();

      File.Delete(path);
      var missing = Settings.Load<CheckForUpdatesSettings>();
      Assert.Equal(DateTime.MinValue, missing.LastCheck);
      Assert.True(missing.Enabled);

      // The defaults are written back on a thread of their own; let that write land first.
      Assert.True(System.Threading.SpinWait.SpinUntil(() => ReadOrNull(path)?.Contains("Enabled") == true, 5000));
      File.WriteAllText(path, "{ not json");
      var broken = Settings.Load<CheckForUpdatesSettings>();
      Assert.Equal(DateTime.MinValue, broken.LastCheck);
      Assert.True(broken.Enabled);
    }

    private static string ReadOrNull(string path)
    {
      try { return File.ReadAllText(path); } catch (IOException) { return null; }
    }

    [Fact]
    public void A_check_is_due_only_when_enabled_and_the_interval_has_passed()
    {
      var settings = new CheckForUpdatesSettings { Enabled = true, LastCheck = DateTime.UtcNow.AddDays(-8) };
      Assert.True(settings.IsNeedToCheckAfterLaunch());
      Assert.False(settings.IsNeedToCheckBySchedule());

      settings.LastCheck = DateTime.MinValue;
      settings.Enabled = false;
      Assert.False(settings.IsNeedToCheckBySchedule());
    }
  }
}
