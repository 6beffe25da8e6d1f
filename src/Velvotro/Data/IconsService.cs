/*
 * Loads icon categories and icons from an icon repository and publishes them through the MvvmLight
 * default messenger. Initialize publishes categories first, then hands icon loading to the thread
 * pool in three ordered stages: the current platform's top icons, every other platform's top
 * icons, then the rest of every platform. Each batch adds to a shared count in Icons8Core and
 * sends a progress message inside a busy indicator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using GalaSoft.MvvmLight.Messaging;

using Velvotro.Core;
using static Velvotro.Core.Icons8Core;
using Velvotro.Interfaces;
using Velvotro.Messages;

using NLog;

namespace Velvotro.Data
{
    public class IconsService : IIconsService
    {
        public DateTime LastSyncDate => DateTime.Now;

        public void Initialize()
        {
            LoadCategories();
            // Categories are sent before icon work is queued, and icon loading then runs off the
            // calling thread.
            ThreadPool.QueueUserWorkItem(s => LoadIcons());
        }

        private void LoadIcons()
        {
            int topPopularity = 200;
            StartBusyIndicator();
            // Icons whose name matches an entry here get Popularity set to 0 in every batch before
            // it is sent.
            string[] stopIconNames = { "Penis" };
            
            var settings = Settings.Load<IconsCategorySettings>();
            var currentPlatform = settings.GetCurrentPlatformType();
            
            // Stage one takes icons 0 to 199 by popularity for the platform held in the saved
            // settings.
            LoadIcons(currentPlatform, 0, topPopularity,
                icons => icons.Where(i => stopIconNames.Contains(i.Name)).Foreach(i => i.Popularity = 0));
            
            // Stage two is queued only after stage one returns, and it queues stage three after
            // its own loop, so the stages never overlap.
            ThreadPool.QueueUserWorkItem(
                s1 =>
                    {
                        // Leaves out the current platform because stage one already loaded its top
                        // 200.
                        var platforms = ((PlatformType[])Enum.GetValues(typeof(PlatformType))).Where(p => p != PlatformType.Unknown && p != currentPlatform && p != PlatformType.CodePages);
                        foreach (var platform in platforms)
                        {
                            LoadIcons(platform, 0, topPopularity,
                                    icons =>
                                    icons.Where(i => stopIconNames.Contains(i.Name))
                                         .Foreach(i => i.Popularity = 0));
                        }

                        ThreadPool.QueueUserWorkItem(s2 =>
                        {
                            // Unlike stage two, this includes the current platform, whose icons
                            // after the first 200 are still unread.
                            var allPlatforms = ((PlatformType[])Enum.GetValues(typeof(PlatformType))).Where(p => p != PlatformType.Unknown && p != PlatformType.CodePages);
                            foreach (var platform in allPlatforms)
                            {
                                // Skip equals topPopularity, so each platform resumes after the
                                // 200 icons it already loaded; the repository decides what take -1
                                // returns.
                                LoadIcons(
                                    platform,
                                    topPopularity,
                                    -1,
                                    icons => icons.Where(i => stopIconNames.Contains(i.Name))
                                                  .Foreach(i => i.Popularity = 0));
                            }
                            
                            CompleteBusyIndicator();
                        });
                    });
        }

        private static void StartBusyIndicator()
        {
            Messenger.Default.Send(
                new BeginBusyMessage(Constants.LoadIconsLabel, Icons8Core.MaxFeatureIcons));
        }

        /// <summary>
        /// Loads one batch and lets preProcessing change the icons in place before sending them. It
        /// then adds to the static IconsCount and reports progress against MaxFeatureIcons. If
        /// anything throws, the error is logged and the count stays unchanged.
        /// </summary>
        private static void LoadIcons(PlatformType platform, int skip = -1, int take = -1, Action<Icon[]> preProcessing = null)
        {
            try
            {
                var repo = new SqLiteIconRepository();
                var icons = repo.GetIconsByPopularity(platform, skip, take);   
                preProcessing?.Invoke(icons);
                Messenger.Default.Send(new SystemIconsLoadedMessage(icons));
                if (platform != PlatformType.Android_L)
                {
                    Icons8Core.IconsCount += icons.Length;
                }
                else
                {
                    // An Android_L batch counts four times its length, so 200 icons add 800 to the
                    // total.
                    Icons8Core.IconsCount += 4 * icons.Length;
                }
                Messenger.Default.Send(
                    new ProgressBusyMessage(Constants.LoadIconsLabel, Icons8Core.IconsCount, Icons8Core.MaxFeatureIcons));
                // Once the total passes 33000, every later batch sends the completion message as
                // well, so it can go out before stage three ends and again after it.
                if (Icons8Core.IconsCount > 33000)
                {
                    CompleteBusyIndicator();
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failure to load package");
            }
        }

        private static void CompleteBusyIndicator()
        {
            Messenger.Default.Send(
                new CompleteBusyMessage(Constants.LoadIconsLabel));            
        }

        /// <summary>
        /// Loads each platform's categories from the Platforms list, then sends that map together
        /// with a merged list of distinct names.
        /// </summary>
        private void LoadCategories()
        {
            var categoriesByPlatform = new Dictionary<PlatformType, string[]>();
            foreach (var platform in Platforms)
            {
                categoriesByPlatform[platform] = LoadCategories(platform);
            }

            var categories = new List<string>();
            categoriesByPlatform.Values.Foreach(v => categories.AddRange(v));

            // GroupBy keeps groups in the order each name first appears, so [A,B] and [B,C] give
            // [A,B,C].
            var allCategories = categories.GroupBy(c => c).Select(g => g.First()).ToArray();
            
            Messenger.Default.Send(new CategoriesLoadedMessage(allCategories, categoriesByPlatform));
        }

        private string[] LoadCategories(PlatformType platform)
        {
            try
            {
                var repo = new SqLiteIconRepository();
                return repo.GetCategories(platform);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failure to load categories");
            }

            // A failing platform gets an empty array, and the other platforms still load.
            return new string[0];
        }

        public void EnableSynchronization(bool on)
        {

        }

        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        public PlatformType[] Platforms { get; } = new[]
                                                   {
                                                       PlatformType.Small,
                                                       PlatformType.Bloomberg,
                                                       PlatformType.IOS,
                                                       PlatformType.FeatureIcons,
                                                       PlatformType.Android_L,
                                                       PlatformType.Windows81,
                                                       PlatformType.Windows
                                                   };

        private void Repack()
        {
            var repo = new SqLiteIconRepository();
            
            var platforms = ((PlatformType[])Enum.GetValues(typeof(PlatformType))).Where(p => p != PlatformType.Unknown && p != PlatformType.CodePages);
            foreach (var platform in platforms)
            {
                var icons = repo.GetIconsByPopularity(platform, -1, -1);
                foreach (var icon in icons)
                {
                    icon.Platform = platform;
                    repo.Save(icon);
                }
            }
        }
    }
}
