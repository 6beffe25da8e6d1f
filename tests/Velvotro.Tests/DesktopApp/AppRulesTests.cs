using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using GalaSoft.MvvmLight.Messaging;
using Velvotro.Core;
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

    /// <summary>Job 4: a saved platform that is not listed at start (the user's own icons join
    /// the list only once they load) starts the navbar on "All".</summary>
    [Fact]
    public void NavbarStartsOnAllWhenTheSavedPlatformIsNotListed()
    {
      File.WriteAllText(Settings.GetFilePath<IconsCategorySettings>(), "{\"CurrentPlatform\":\"My\",\"CurrentCategory\":\"All\"}");
      var navbar = new IconsNavbar();
      Messenger.Default.Unregister(navbar);
      Assert.Equal("All", navbar.SelectedPlatform.Title);
    }

    /// <summary>A collection tile's background actions (sharing, turning tooltips off) that fail are
    /// logged, and the app goes on.</summary>
    [Fact]
    public void A_failing_background_action_is_logged()
    {
      var logged = new List<string>();
      var output = Icons8Core.Log.Out;
      Icons8Core.Log.Out = message => { lock (logged) logged.Add(message); };
      try
      {
        Icons8Core.Async("Share collection", collection => throw new InvalidOperationException(), "collection");
        Icons8Core.Async("Disable tooltips", () => throw new InvalidOperationException());
        Assert.True(SpinWait.SpinUntil(() => { lock (logged) return logged.Contains("Failure to: Share collection") && logged.Contains("Failure to: Disable tooltips"); }, 5000));
      }
      finally
      {
        Icons8Core.Log.Out = output;
      }
    }
  }
}
