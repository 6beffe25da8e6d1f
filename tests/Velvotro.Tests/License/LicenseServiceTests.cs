/*
 * Tests the licence service built the way the program's module builds it, against the shared
 * account server. Each test deletes the saved licence file, clears the licence held by the core
 * class, and gets an uncached service. The tests cover registering, a wrong password, signing out,
 * restoring a saved licence after a restart, and the export limits for signed-out and free users.
 * The Inbox helper, also used by other test classes, gathers one message type from any thread and
 * hands the messages out in arrival order.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json.Linq;
using Velvotro.Core;
using Velvotro.Interfaces;
using Velvotro.License;
using Xunit;

namespace Velvotro.Tests.License
{
  /// <summary>
  /// The licence service as the program registers it (LicenseModule, with the settings and
  /// analytics services that AppModule registers), against the stand-in account server.
  /// </summary>
  [Collection("StandInServer")]
  public class LicenseServiceTests
  {
    /// <summary>
    /// The licence saved under the per-user application-data folder. It is the same file the
    /// service writes and a restart reads.
    /// </summary>
    private static readonly string LicenseFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Velvotro", "Data", "license.json");

    private readonly ILicenseService _service;

    public LicenseServiceTests(StandInServerFixture server)
    {
      RegisterServices();
      // Deleting the file and clearing the held licence leaves no sign-in from an earlier test.
      File.Delete(LicenseFile);
      Icons8Core.SetLicense(null);
      _service = NewService();
    }

    /// <summary>Registers the licence service as LicenseModule does, with the settings and analytics services.</summary>
    internal static void RegisterServices()
    {
      // Test classes outside the shared collection may call this at the same time. The lock makes
      // each check and its registration one step, so each service is registered once.
      lock (SimpleIoc.Default)
      {
        if (!SimpleIoc.Default.IsRegistered<ISettingsService>())
          SimpleIoc.Default.Register(() => AppService<ISettingsService>("Velvotro.SettingsService"));
        if (!SimpleIoc.Default.IsRegistered<IAnalyticsService>())
          SimpleIoc.Default.Register(() => AppService<IAnalyticsService>("Velvotro.AnalyticsService"));
        // Only the licence service is checked here, because the module's Configure is what
        // registers it.
        if (!SimpleIoc.Default.IsRegistered<ILicenseService>())
          new LicenseModule().Configure();
      }
    }

    /// <summary>The app's services are internal to its assembly; AppModule creates them with new.</summary>
    internal static T AppService<T>(string name) => (T)Activator.CreateInstance(typeof(T).Assembly.GetType(name), true);

    /// <summary>
    /// Returns a new instance on every call instead of the cached one, so a second call acts like
    /// the service after a program restart.
    /// </summary>
    private static ILicenseService NewService() => SimpleIoc.Default.GetInstanceWithoutCaching<ILicenseService>();

    /// <summary>Registers a new account, which signs it in, and returns the licence applied.</summary>
    private LicenseAppliedMessage SignUp(string email)
    {
      using (var applied = new Inbox<LicenseAppliedMessage>())
      {
        _service.SendRegisterRequest("", email, "secret");
        return applied.Next();
      }
    }

    private static string NewEmail() => Guid.NewGuid().ToString("N") + "@example.com";

    [Fact]
    public void Register_signs_in_a_free_user_and_saves_the_licence()
    {
      var email = NewEmail();
      var applied = SignUp(email);

      Assert.Equal(email, applied.LicenseInfo.UserEmail);
      // No product name marks a free licence. Saved is false because this licence came from the
      // server, not from the file.
      Assert.Null(applied.LicenseInfo.ProductName);
      Assert.False(applied.Saved);
      Assert.True(Icons8Core.IsAuthentificated);
      Assert.True(Icons8Core.LicenseIsFree);
      // Registering saves the file, and its Hash is the hash the service now uses.
      Assert.Equal(_service.LicenseHash, (string)JObject.Parse(File.ReadAllText(LicenseFile))["Hash"]);
    }

    [Fact]
    public void A_wrong_password_gives_the_failure_message_and_no_licence()
    {
      var email = NewEmail();
      SignUp(email);
      _service.Logout();

      // The inbox is opened before the login so the failure message is not missed.
      using (var failed = new Inbox<LicenseResponceProcessingFailedMessage>())
      {
        _service.SendLoginRequest(email, "wrong");
        Assert.Contains("Wrong email or password", failed.Next().Message);
      }
      // The earlier Logout removed the file, and the failed login writes none.
      Assert.Null(_service.UserLicenseInfo);
      Assert.False(File.Exists(LicenseFile));
    }

    [Fact]
    public void Sign_out_removes_the_licence()
    {
      SignUp(NewEmail());

      // Signing out is reported as an applied licence with no info.
      using (var applied = new Inbox<LicenseAppliedMessage>())
      {
        _service.Logout();
        Assert.Null(applied.Next().LicenseInfo);
      }
      Assert.False(File.Exists(LicenseFile));
      Assert.False(Icons8Core.IsAuthentificated);
    }

    [Fact]
    public void A_restart_restores_the_saved_licence_and_refreshes_it_by_hash()
    {
      var email = NewEmail();
      SignUp(email);
      // The account's name changed on the server since the licence was saved.
      var saved = JObject.Parse(File.ReadAllText(LicenseFile));
      saved["UserInfo"]["Name"] = "old name";
      File.WriteAllText(LicenseFile, saved.ToString());
      // With the held licence cleared, the new service starts as a restarted program would.
      Icons8Core.SetLicense(null);

      var restarted = NewService();
      using (var applied = new Inbox<LicenseAppliedMessage>())
      {
        restarted.Initialize();
        // The first message comes from the file: it is marked Saved and still has the edited name.
        var restored = applied.Next();
        Assert.True(restored.Saved);
        Assert.Equal("old name", restored.LicenseInfo.UserName);
        Assert.True(Icons8Core.IsAuthentificated);

        // The second comes from the server by hash, with the account's name, which is the part of
        // the email before the @.
        var refreshed = applied.Next();
        Assert.Equal(email, refreshed.LicenseInfo.UserEmail);
        Assert.Equal(email.Split('@')[0], refreshed.LicenseInfo.UserName);
      }
    }

    [Fact]
    public void Signed_out_and_free_users_get_small_png_and_ico_and_free_categories_only()
    {
      var icon = new Icon { Platform = PlatformType.IOS, Category = "Animals" };
      var freeIcon = new Icon { Platform = PlatformType.IOS, Category = "Logos" };

      // Signed out, a 16 px ICO is allowed, and the user's own icons export in any format and
      // size.
      Assert.True(_service.CanUseExportType(FormatType.Ico, 16));
      Assert.True(_service.IsIconExportable(new Icon { Platform = PlatformType.My }, FormatType.Svg, 512));
      SignUp(NewEmail());

      // A fresh instance gives the same answers as the one that signed in, so the limits do not
      // depend on which instance did the sign-in.
      foreach (var service in new[] { NewService(), _service })
      {
        // PNG stops at 127 px, since 128 is refused. SVG and XAML are refused for free users.
        Assert.True(service.CanUseExportType(FormatType.Png, 127));
        Assert.False(service.CanUseExportType(FormatType.Png, 128));
        Assert.False(service.CanUseExportType(FormatType.Ico, 256));
        Assert.False(service.CanUseExportType(FormatType.Svg, 16));
        Assert.False(service.CanUseExportType(FormatType.Xaml, 16));
        // Animals icons get only small PNG. Logos icons also get SVG, but still not 128 px PNG.
        Assert.True(service.IsIconExportable(icon, FormatType.Png, 64));
        Assert.False(service.IsIconExportable(icon, FormatType.Png, 256));
        Assert.False(service.IsIconExportable(icon, FormatType.Svg, 64));
        Assert.True(service.IsIconExportable(freeIcon, FormatType.Svg, 64));
        Assert.False(service.IsIconExportable(freeIcon, FormatType.Png, 128));
      }
    }

    /// <summary>Collects the messages of one type that the service sends, from any thread.</summary>
    internal sealed class Inbox<T> : IDisposable
    {
      /// <summary>
      /// A blocking collection lets Next wait for a message sent on any thread and take messages
      /// first in, first out.
      /// </summary>
      private readonly BlockingCollection<T> _messages = new BlockingCollection<T>();

      public Inbox()
      {
        // The true argument makes the messenger keep a strong reference to the delegate. Otherwise
        // the method-group delegate could be dropped by its weak references while a test waits.
        Messenger.Default.Register<T>(this, _messages.Add, true);
      }

      public T Next()
      {
        // Each call takes the next message or fails after ten seconds, naming the message type
        // that never came.
        Assert.True(_messages.TryTake(out var message, 10000), typeof(T).Name + " was not sent");
        return message;
      }

      public void Dispose()
      {
        // Unregistering stops later messages of this type from piling into an inbox nobody reads.
        Messenger.Default.Unregister<T>(this);
      }
    }
  }
}
