using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json.Linq;
using Velvotro.Interfaces;
using Velvotro.License;
using Velvotro.Tests.License;
using Xunit;
using AnalyticsPost = Velvotro.StandInServer.StandInServer.AnalyticsPost;

namespace Velvotro.Tests.Analytics
{
  /// <summary>Job 16: the analytics service (as AppModule creates it) posting to the stand-in server.</summary>
  [Collection("StandInServer")]
  public class AnalyticsServiceTests : IDisposable
  {
    private readonly StandInServer.StandInServer _server;
    /// <summary>
    /// The server keeps the posts of every test, so matching on this per-instance id keeps other
    /// tests' posts out of Posts.
    /// </summary>
    private readonly string _appId = Guid.NewGuid().ToString();
    private readonly IAnalyticsService _analytics;

    public AnalyticsServiceTests(StandInServerFixture fixture)
    {
      _server = fixture.Server;
      // The check and the registration on the shared SimpleIoc.Default happen under one lock, so
      // two constructors can't both find it unregistered.
      lock (SimpleIoc.Default)
      {
        if (!SimpleIoc.Default.IsRegistered<ISettingsService>())
          SimpleIoc.Default.Register(() => LicenseServiceTests.AppService<ISettingsService>("Velvotro.SettingsService"));
      }
      // App.OnStartup gives the app its id before anything is tracked.
      SimpleIoc.Default.GetInstance<ISettingsService>().AppId = _appId;
      _analytics = LicenseServiceTests.AppService<IAnalyticsService>("Velvotro.AnalyticsService");
    }

    /// <summary>
    /// Identity posts are read from their traits field and events from their properties field;
    /// whichever is present is parsed as JSON.
    /// </summary>
    private static JObject Fields(AnalyticsPost post) => JObject.Parse(post.Form["properties"] ?? post.Form["traits"]);

    /// <summary>
    /// The posts whose properties or traits hold this value, once <paramref name="until"/> holds
    /// for them (by default: once one of them was answered 200).
    /// </summary>
    private AnalyticsPost[] Posts(string field, string value, Func<AnalyticsPost[], bool> until = null)
    {
      var waited = Stopwatch.StartNew();
      while (true)
      {
        var posts = _server.AnalyticsPosts.Where(p => p.Form["anonymousId"] == _appId && (string)Fields(p)[field] == value).ToArray();
        // By default, a post failed three times and then answered 200 is returned once its fourth,
        // successful try has arrived.
        if (until != null ? until(posts) : posts.Any(p => !p.Failed))
          return posts;
        // After 15 seconds with no match, the test fails and names the field and value.
        Assert.True(waited.Elapsed < TimeSpan.FromSeconds(15), field + " " + value + ": not posted");
        Thread.Sleep(20);
      }
    }

    [Fact]
    public void Events_and_the_identity_are_posted_with_the_licence_that_was_applied()
    {
      var query = Guid.NewGuid().ToString();
      var email = Guid.NewGuid().ToString("N") + "@example.com";
      _analytics.Searched(query, 3);
      Messenger.Default.Send(new LicenseAppliedMessage(new UserLicenseInfo { UserId = 42, UserEmail = email, UserName = "Ann", ProductCodeName = "pro", Expires = new DateTime(2030, 1, 1, 0, 0, 0, DateTimeKind.Utc) }));
      _analytics.SendIdentity();
      _analytics.DownloadedIcon("svg", 64, PlatformType.IOS, email);

      var searched = Posts("query", query).Single();
      Assert.Equal("/api/analytics/track", searched.Path);
      Assert.Equal("AUTH_ID_PLACEHOLDER", searched.Headers["AUTH-ID"]);
      Assert.Equal("Searched", searched.Form["event"]);
      Assert.Equal("anonymous", searched.Form["userId"]);
      // sentAt is in Unix seconds and must fall within the last minute, or at most one second
      // ahead.
      Assert.InRange(double.Parse(searched.Form["sentAt"], CultureInfo.InvariantCulture), DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 60, DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 1);
      Assert.Equal("3", (string)Fields(searched)["results_count"]);
      Assert.Equal("false", (string)Fields(searched)["is_logged_in"]);
      Assert.Equal("win", (string)Fields(searched)["channel"]);

      var identity = Posts("email", email).Single();
      Assert.Equal("/api/analytics/identify", identity.Path);
      Assert.Equal("42", identity.Form["userId"]);
      Assert.Equal("pro", (string)Fields(identity)["license_name"]);
      // 1893456000 is the Unix time in seconds of the Expires given to the licence, 2030-01-01
      // 00:00 UTC.
      Assert.Equal("1893456000", (string)Fields(identity)["license_expire_date"]);
      Assert.Equal("Ann", (string)Fields(identity)["name"]);

      // The email given as DownloadedIcon's last argument is looked for under download_type.
      var downloaded = Posts("download_type", email).Single();
      Assert.Equal("Downloaded an icon", downloaded.Form["event"]);
      Assert.Equal("42", downloaded.Form["userId"]);
      Assert.Equal("true", (string)Fields(downloaded)["is_logged_in"]);
      Assert.Equal("ios7", (string)Fields(downloaded)["platform"]);
      Assert.Equal("64", (string)Fields(downloaded)["size"]);
    }

    [Fact]
    public void A_post_the_server_fails_is_tried_again_four_tries_in_all()
    {
      string retried = Guid.NewGuid().ToString(), dropped = Guid.NewGuid().ToString(), next = Guid.NewGuid().ToString();
      // Three failures followed by one success make four posts, with only the last answered 200.
      _server.FailAnalytics("Searched", 3);
      _analytics.Searched(retried, 1);
      Assert.Equal(new[] { true, true, true, false }, Posts("query", retried).Select(p => p.Failed));

      // Four failures use up every try, so the event is never answered 200.
      _server.FailAnalytics("Searched", 4);
      _analytics.Searched(dropped, 1);
      // The default condition would wait for a 200 that never comes, so this waits for four tries
      // instead.
      Posts("query", dropped, posts => posts.Length >= 4);
      _analytics.Searched(next, 1);
      Assert.Single(Posts("query", next));
      // The queue is first in, first out: a fifth try of the dropped event would have come first.
      Assert.Equal(new[] { true, true, true, true }, Posts("query", dropped, _ => true).Select(p => p.Failed));
    }

    public void Dispose()
    {
      // Each test instance disposes the service it created.
      _analytics.Dispose();
    }
  }
}
