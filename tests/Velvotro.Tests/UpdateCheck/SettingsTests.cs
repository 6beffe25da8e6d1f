/*
 * Exercises the Settings base class. Load falls back to SetDefaults when the file is missing or
 * broken. Save writes on a background thread, so the tests poll with SpinWait, and a burst of
 * saves must end with the last value on disk. A failed write is reported through
 * Icons8Core.Log.Out, which the test swaps in and later restores. The last test checks the two due
 * rules of CheckForUpdatesSettings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Velvotro.Core;
using Xunit;

namespace Velvotro.Tests.UpdateCheck
{
  public class SettingsTests
  {
    [Fact]
    public void Load_gives_the_defaults_when_the_file_is_missing_or_broken()
    {
      // GetFilePath derives the file from the settings type, so each subclass below gets a file of
      // its own.
      var path = Settings.GetFilePath<CheckForUpdatesSettings>();

      File.Delete(path);
      var missing = Settings.Load<CheckForUpdatesSettings>();
      // LastCheck at MinValue stands for a check that has never run.
      Assert.Equal(DateTime.MinValue, missing.LastCheck);
      Assert.True(missing.Enabled);

      // The defaults are written back on a thread of their own; let that write land first.
      Assert.True(System.Threading.SpinWait.SpinUntil(() => ReadOrNull(path)?.Contains("Enabled") == true, 5000));
      // This is written only after the background write of the defaults has landed, so that write
      // cannot replace the broken content.
      File.WriteAllText(path, "{ not json");
      var broken = Settings.Load<CheckForUpdatesSettings>();
      Assert.Equal(DateTime.MinValue, broken.LastCheck);
      Assert.True(broken.Enabled);
    }

    private static string ReadOrNull(string path)
    {
      // The background write may still hold the file, and an IOException then counts as "not
      // written yet".
      try { return File.ReadAllText(path); } catch (IOException) { return null; }
    }

    public class CountSettings : Settings
    {
      public int Count { get; set; }

      public override void SetDefaults() => Count = 0;
    }

    /// <summary>
    /// This empty subclass exists only to get a separate file path, which the test blocks with a
    /// directory.
    /// </summary>
    public class UnwritableSettings : CountSettings
    {
    }

    [Fact]
    public void Quick_saves_leave_the_last_one_in_the_file_and_a_failed_write_is_logged()
    {
      var path = Settings.GetFilePath<CountSettings>();
      var settings = new CountSettings();
      for (var count = 1; count <= 100; count++)
      {
        settings.Count = count;
        settings.Save();
      }
      // Load reads under the write lock; a plain read could make a write fail.
      Assert.True(SpinWait.SpinUntil(() => File.Exists(path) && Settings.Load<CountSettings>().Count == 100, 5000));
      // The value must stay at 100 for half a second, which shows that no delayed, earlier write
      // replaces the last one.
      Assert.False(SpinWait.SpinUntil(() => Settings.Load<CountSettings>().Count != 100, 500));

      // A folder where the file should be makes the write fail on its own thread.
      var unwritable = Settings.GetFilePath<UnwritableSettings>();
      // A directory at the file's path makes the background write fail.
      Directory.CreateDirectory(unwritable);
      var logged = new List<string>();
      var output = Icons8Core.Log.Out;
      Icons8Core.Log.Out = message => { lock (logged) logged.Add(message); };
      try
      {
        new UnwritableSettings().Save();
        // The log message is matched exactly, including the full path.
        Assert.True(SpinWait.SpinUntil(() => { lock (logged) return logged.Contains("Failure to save settings " + unwritable); }, 5000));
      }
      finally
      {
        Icons8Core.Log.Out = output;
        // Removing the directory frees the path again for later runs.
        Directory.Delete(unwritable);
      }
    }

    [Fact]
    public void A_check_is_due_only_when_enabled_and_the_interval_has_passed()
    {
      // Eight days ago is due after launch but not due by schedule, so the two rules use different
      // intervals.
      var settings = new CheckForUpdatesSettings { Enabled = true, LastCheck = DateTime.UtcNow.AddDays(-8) };
      Assert.True(settings.IsNeedToCheckAfterLaunch());
      Assert.False(settings.IsNeedToCheckBySchedule());

      // When the check is disabled nothing is due, even with a check that has never run.
      settings.LastCheck = DateTime.MinValue;
      settings.Enabled = false;
      Assert.False(settings.IsNeedToCheckBySchedule());
    }
  }
}
