using System.Linq;
using Velvotro.Utils;
using Velvotro.ViewModels;
using Xunit;

namespace Velvotro.Tests.DesktopApp
{
  /// <summary>Rules of the desktop app's screens that run without WPF.</summary>
  public class AppRulesTests
  {
    /// <summary>Job 11: the sign-in and registration forms send only an email address.</summary>
    [Theory]
    [InlineData("user@example.com", true)]
    [InlineData("user@example", false)]
    [InlineData("user name@example.com", false)]
    [InlineData("@example.com", false)]
    public void SignInFormsTakeOnlyAnEmailAddress(string email, bool sent)
    {
      Assert.Equal(sent, EmailValidation.BuildRegex().IsMatch(email));
    }

    /// <summary>Job 4: the navbar lists each platform once under its display name; a first start
    /// selects "All", the platform the icon grid does not filter by.</summary>
    [Fact]
    public void NavbarShowsPlatformsByTheirDisplayNames()
    {
      Assert.Equal("iOS 10", new Platform(PlatformType.IOS).ToString());
      Assert.Equal("Personal", new Platform(PlatformType.My).ToString());
      var titles = new IconsNavbar().Platforms.Select(p => p.Title).ToList();
      Assert.Equal(titles.Distinct(), titles);
      var first = new Platform(IconsCategorySettings.DefaultPlatformType);
      Assert.Equal("All", first.Title);
      Assert.Equal(PlatformType.Undefined, first.PlatformType);
    }
  }
}
