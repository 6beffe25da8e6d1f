/*
 * Rebuilds the user's icon database, seeds it with icons and a saved current platform, then runs
 * the icons service's Initialize and inspects what it sends. The Initialize helper listens for
 * three message kinds under one receiver and keeps only the busy messages labelled for icon
 * loading. It waits up to a minute for the CompleteBusyMessage and unregisters everything in a
 * finally block. The first test checks the order of categories, icon batches and progress. The
 * second removes the database and expects the catalogue shipped with the program to be copied in.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Data.Sqlite;
using Velvotro.Core;
using Velvotro.Data;
using Velvotro.Interfaces;
using Velvotro.Messages;
using Xunit;

namespace Velvotro.Tests.Catalogue
{
  public class IconsServiceTests
  {
    private static string IconsDbPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "AppData", "Roaming", "Velvotro", "Db", "icons.db");

    private static Icon NewIcon(int id, PlatformType platform, string category, long popularity) =>
      new Icon { Id = id.ToString(), OriginId = id, Name = "icon " + id, Platform = platform, Category = category, Popularity = popularity, Svg = "<svg id=\"" + id + "\"/>" };

    /// <summary>Starts the icons service and collects what it sends until the icons are loaded.</summary>
    private static List<object> Initialize()
    {
      // The count is static, so it is zeroed to keep an earlier Initialize in the same process
      // from carrying over into this run.
      Icons8Core.IconsCount = 0;
      var messages = new List<object>();
      var done = new ManualResetEventSlim();
      // One receiver object for all three registrations lets the single Unregister in the finally
      // block remove them together.
      var receiver = new object();
      // Messages can arrive on the service's own threads, so every add to the shared list is done
      // under a lock.
      Messenger.Default.Register<CategoriesLoadedMessage>(receiver, m => { lock (messages) messages.Add(m); });
      Messenger.Default.Register<SystemIconsLoadedMessage>(receiver, m => { lock (messages) messages.Add(m); });
      // The true argument also delivers subclasses, so BeginBusyMessage, ProgressBusyMessage and
      // CompleteBusyMessage all reach this handler.
      Messenger.Default.Register<BusyMessage>(receiver, true, m =>
      {
        if (m.ProgressLabel != Icons8Core.Constants.LoadIconsLabel) return;
        lock (messages) messages.Add(m);
        if (m is CompleteBusyMessage) done.Set();
      });
      try
      {
        new IconsService().Initialize();
        // If CompleteBusyMessage never comes, the test fails after one minute instead of hanging.
        Assert.True(done.Wait(TimeSpan.FromMinutes(1)), "no CompleteBusyMessage");
      }
      finally
      {
        Messenger.Default.Unregister(receiver);
      }

      return messages;
    }

    [Fact]
    public void Initialize_sends_the_categories_then_the_icons_by_platform_and_popularity_in_three_passes()
    {
      // The user's own empty catalogue, so the shipped one is not copied in.
      SqliteConnection.ClearAllPools();
      // Pooled connections are cleared first so the file can be overwritten. A zero-byte file
      // counts as an existing catalogue, so nothing shipped is copied over it.
      Directory.CreateDirectory(Path.GetDirectoryName(IconsDbPath));
      File.WriteAllBytes(IconsDbPath, new byte[0]);
      var repository = new SqLiteIconRepository();
      // 203 iOS icons: the top 200 come in the second pass (iOS is not the current platform), the
      // other 3 in the third.
      for (int i = 1; i <= 203; i++)
        repository.Save(NewIcon(i, PlatformType.IOS, i % 2 == 0 ? "Arrows" : "Weather", i));
      repository.Save(NewIcon(301, PlatformType.Windows, "Media", 5));
      repository.Save(NewIcon(302, PlatformType.Windows, "Arrows", 9));
      repository.Save(NewIcon(303, PlatformType.Color, "Food", 1));
      // Windows becomes the current platform, so its icons go first.
      File.WriteAllText(Settings.GetFilePath<IconsCategorySettings>(), "{\"CurrentPlatform\":\"Windows\",\"CurrentCategory\":\"All\"}");
      var messages = Initialize();

      // The categories come before any busy message.
      var categories = Assert.IsType<CategoriesLoadedMessage>(messages[0]);
      Assert.Equal(new[] { "Arrows", "Weather" }, categories.CategoriesByPlatform[PlatformType.IOS].OrderBy(c => c));
      Assert.Equal(new[] { "Arrows", "Media" }, categories.CategoriesByPlatform[PlatformType.Windows].OrderBy(c => c));
      // A platform with no icons is listed with an empty set, while Color is left out entirely.
      // Food, which only Color uses, is also absent from AllCategories.
      Assert.Empty(categories.CategoriesByPlatform[PlatformType.Small]);
      Assert.False(categories.CategoriesByPlatform.ContainsKey(PlatformType.Color));
      Assert.Equal(new[] { "Arrows", "Media", "Weather" }, categories.AllCategories.OrderBy(c => c));

      Assert.IsType<BeginBusyMessage>(messages[1]);
      // Batches with empty arrays are dropped. The four left are: Windows by popularity (302 at 9
      // before 301 at 5), the 200 most popular iOS icons (203 down to 4), the lone Color icon, and
      // then the last three iOS icons, 3, 2, 1.
      var loaded = messages.OfType<SystemIconsLoadedMessage>().Where(m => m.Icons.Length > 0).Select(m => m.Icons).ToList();
      Assert.Equal(new[] { "302", "301" }, loaded[0].Select(i => i.Id));
      Assert.Equal(Enumerable.Range(4, 200).Reverse().Select(i => i.ToString()), loaded[1].Select(i => i.Id));
      Assert.Equal(new[] { "303" }, loaded[2].Select(i => i.Id));
      Assert.Equal(new[] { "3", "2", "1" }, loaded[3].Select(i => i.Id));
      Assert.Equal(4, loaded.Count);
      // The top iOS icon arrives with its SVG already filled in.
      Assert.Equal("<svg id=\"203\"/>", loaded[1][0].Svg);

      var progress = messages.OfType<ProgressBusyMessage>().Select(m => m.CurrentValue).ToList();
      // 206 is every seeded icon: 203 iOS, 2 Windows and 1 Color. The next check requires progress
      // never to go back.
      Assert.Equal(206, progress.Last());
      Assert.Equal(progress.OrderBy(p => p), progress);
      Assert.IsType<CompleteBusyMessage>(messages.Last());
    }

    [Fact]
    public void A_user_without_a_catalogue_starts_from_the_one_shipped_beside_the_programs()
    {
      // Pooled connections are closed so the database file can be deleted while earlier tests may
      // still hold it open.
      SqliteConnection.ClearAllPools();
      File.Delete(IconsDbPath);

      var icons = Initialize().OfType<SystemIconsLoadedMessage>().SelectMany(m => m.Icons).ToList();
      Assert.Equal(8, icons.Count);
      Assert.Contains(icons, i => i.Name == "Up Arrow" && i.Platform == PlatformType.IOS);
    }
  }
}
