/*
 * Checks that the settings service writes its options to settings.json in the roaming
 * application-data folder and that a fresh instance reads them back. The constructor runs before
 * each test and deletes the file, so every test starts with no stored settings. NewSettings builds
 * a new service by reflection each time, so every read comes from the file rather than from
 * memory. The tests cover a round trip of every option, a save made before any value is read, and
 * the defaults for a missing or unreadable file.
 */
using System;
using System.IO;
using Velvotro.Interfaces;
using Xunit;

namespace Velvotro.Tests.SettingsStore
{
  /// <summary>Jobs 13 and 19: the options as SettingsService keeps them in settings.json. (Not
  /// namespace Tests.Settings: that would hide the Settings class from the other tests.)</summary>
  public class SettingsServiceTests
  {
    /// <summary>
    /// The folder is under the current user's roaming application data, so these tests write to the
    /// real settings location of whoever runs them.
    /// </summary>
    private static readonly string DataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Velvotro", "Data");
    private static readonly string SettingsFile = Path.Combine(DataFolder, "settings.json");

    public SettingsServiceTests()
    {
      // The folder is created first so that the direct write in the second test succeeds on a
      // clean machine; File.Delete does nothing when the file is absent.
      Directory.CreateDirectory(DataFolder);
      File.Delete(SettingsFile);
    }

    /// <summary>A new instance reads the file again, as the program does at its next start (AppModule creates it with new).</summary>
    private static ISettingsService NewSettings() => (ISettingsService)Activator.CreateInstance(typeof(ISettingsService).Assembly.GetType("Velvotro.SettingsService"), true);

    [Fact]
    public void The_options_are_saved_to_the_settings_file_and_read_at_the_next_start()
    {
      var appId = Guid.NewGuid().ToString();
      var settings = NewSettings();
      settings.AppId = appId;
      settings.AutoRun = true;
      settings.ShowInTaskbar = false;
      settings.AllwaysOnTop = false;
      settings.EnableSynchronization = false;
      settings.SimplifiedSvg = false;
      settings.LastChoosenColor = "#FF1A2B3C";
      settings.RecentColorsJson = "[\"#FF000000\"]";
      settings.Save();

      var restarted = NewSettings();
      Assert.Equal(appId, restarted.AppId);
      Assert.True(restarted.AutoRun);
      Assert.False(restarted.ShowInTaskbar);
      Assert.False(restarted.AllwaysOnTop);
      Assert.False(restarted.EnableSynchronization);
      Assert.False(restarted.SimplifiedSvg);
      Assert.Equal("#FF1A2B3C", restarted.LastChoosenColor);
      Assert.Equal("[\"#FF000000\"]", restarted.RecentColorsJson);
    }

    [Fact]
    public void A_save_before_any_read_keeps_the_file_and_a_colour_can_be_cleared()
    {
      // The values are stored as strings, for example "True" for AutoRun, and the test expects
      // them to read back as a boolean.
      File.WriteAllText(SettingsFile, "{\"AutoRun\":\"True\",\"LastChoosenColor\":\"#FF1A2B3C\"}");
      // An instance that has read nothing saves here, and the stored values must survive: the next
      // instance still sees AutoRun as true.
      NewSettings().Save();

      var settings = NewSettings();
      Assert.True(settings.AutoRun);
      // Setting null clears the colour, and the later check also confirms that AutoRun, saved
      // earlier, is kept.
      settings.LastChoosenColor = null;
      settings.Save();

      var restarted = NewSettings();
      Assert.Null(restarted.LastChoosenColor);
      Assert.True(restarted.AutoRun);
    }

    [Fact]
    public void A_missing_or_broken_file_or_value_gives_the_defaults()
    {
      // Each case must give the defaults. null means no file, because the constructor deleted it.
      // "null" is valid JSON that holds no object. "{ broken" fails to parse. The last case has
      // values that are not booleans.
      foreach (var content in new[] { null, "null", "{ broken", "{\"AutoRun\":\"yes\",\"ShowInTaskbar\":\"nope\"}" })
      {
        // Each later content overwrites the one before, so null has to come first, while the file
        // is still absent.
        if (content != null)
          File.WriteAllText(SettingsFile, content);
        var settings = NewSettings();
        Assert.Null(settings.AppId);
        Assert.False(settings.AutoRun);
        Assert.True(settings.ShowInTaskbar);
        Assert.True(settings.AllwaysOnTop);
        Assert.True(settings.EnableSynchronization);
        Assert.True(settings.SimplifiedSvg);
        Assert.Null(settings.LastChoosenColor);
      }
    }
  }
}
