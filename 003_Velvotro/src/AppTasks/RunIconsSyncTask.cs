/*
 * Runs the icon-database sync (011's SyncManager) in the app's process: first after the waiting
 * time, then once each period.
 */
using System;
using Velvotro.Sync;

namespace Velvotro.AppTasks {
    public class RunIconsSyncTask : AppTask {
        public override string Name {
            get {
                return "Run icons sync";
            }
        }

        public RunIconsSyncTask(TimeSpan waiting, TimeSpan period) : base(null, waiting, period) {
        }

        public override void Execution(object parameter) {
            using(var syncManager = new SyncManager()) {
                syncManager.Run().Wait();
            }
        }
    }
}
