/*
 * Checks the mapping from the revisions' platform codes to PlatformType, and that cloning an icon
 * gives the copy a new id while the source keeps its own.
 */
using System.Linq;
using Velvotro.Core.Extensions;
using Xunit;

namespace Velvotro.Tests.Sync
{
  public class PlatformCodeTests
  {
    [Fact]
    public void The_revisions_platform_codes_name_their_platforms_and_others_are_unknown()
    {
      // The two arrays pair by position. Both "ios8" and a null code map to Unknown, so the
      // extension handles codes it does not list, and a null receiver, without throwing.
      Assert.Equal(
        new[] { PlatformType.IOS, PlatformType.Windows10, PlatformType.Windows, PlatformType.Android_L, PlatformType.Android, PlatformType.Color, PlatformType.Office, PlatformType.Unknown, PlatformType.Unknown },
        new[] { "ios7", "win10", "win8", "androidL", "android", "color", "office", "ios8", null }.Select(code => code.ParsePlatformCode()).ToArray());
    }

    [Fact]
    public void A_cloned_icon_takes_the_new_id_and_the_original_keeps_its_own()
    {
      // Clone("2") is checked for three things: the new id, the platform it keeps, and an original
      // left unchanged.
      var icon = new Velvotro.Core.Model.Icon { Id = "1", Platform = PlatformType.IOS };
      var clone = icon.Clone("2");
      Assert.Equal("1", icon.Id);
      Assert.Equal("2", clone.Id);
      Assert.Equal(PlatformType.IOS, clone.Platform);
    }
  }
}
