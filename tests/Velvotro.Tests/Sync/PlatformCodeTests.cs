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
      Assert.Equal(
        new[] { PlatformType.IOS, PlatformType.Windows10, PlatformType.Windows, PlatformType.Android_L, PlatformType.Android, PlatformType.Color, PlatformType.Office, PlatformType.Unknown, PlatformType.Unknown },
        new[] { "ios7", "win10", "win8", "androidL", "android", "color", "office", "ios8", null }.Select(code => code.ParsePlatformCode()).ToArray());
    }
  }
}
