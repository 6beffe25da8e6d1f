/*
 * Console entry point that routes core logging to Log.Debug and then runs a SyncManager to
 * completion, at most once per 18 hours, gated by a last-launch time kept in SyncSettings.
 */
using System;
using Velvotro.Core;

namespace Velvotro.Sync
{
    public class Program
    {
        static void Main(string[] args)
        {
            Icons8Core.Log.Out = Log.Debug;
            Log.Debug("Launch");
            if (IsRun())
            {
                Log.Debug("Run");
                using (var syncManager = new SyncManager())
                    syncManager.Run().Wait();
            }
            else
                Log.Debug("Skip");
            Log.Debug("Done");
        }

        private static bool IsRun()
        {
            var settings = Settings.Load<SyncSettings>();
            if ((DateTime.UtcNow - settings.LastLaunch).TotalHours < 18)
                return false;
            // The time is saved before the sync runs, so a failed sync still blocks retries; a
            // launch 10 hours after the last one is skipped.
            settings.LastLaunch = DateTime.UtcNow;
            settings.Save();
            return true;
        }
    }
}
