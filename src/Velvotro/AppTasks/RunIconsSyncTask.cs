/*
 * Runs the icon-database sync (Velvotro.Sync.SyncManager) in the app's process: first after the waiting
 * time, then once each period, while synchronization is on in the options.
 */
using System;
using GalaSoft.MvvmLight.Ioc;
using Velvotro.Interfaces;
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
            if (!SimpleIoc.Default.GetInstance<ISettingsService>().EnableSynchronization)
                return;
            using(var syncManager = new SyncManager()) {
                syncManager.Run().Wait();
            }
        }
    }
}
