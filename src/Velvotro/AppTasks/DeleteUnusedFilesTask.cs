/*
 * Deletes two outdated data files from a per-user folder and from the 32-bit program files folder.
 * The constructor hands the delay and Timeout.InfiniteTimeSpan to AppTask, and Execution calls
 * Delete four times; each failure is caught separately, so later deletions still run.
 */
using System;
using System.IO;
using System.Threading;
using NLog;

namespace Velvotro.AppTasks {
    public class DeleteUnusedFilesTask : AppTask {
        public override string Name {
            get {
                return "Delete unused files";
            }
        }

        public DeleteUnusedFilesTask(TimeSpan waiting) : base(null, waiting, Timeout.InfiniteTimeSpan) {
        }


        /// <summary>
        /// parameter is ignored. The same two file names are cleared from both locations.
        /// </summary>
        public override void Execution(object parameter) {

            DeleteFromAppDataDB("all.cache");
            DeleteFromAppDataDB("default.cblite");

            DeleteFromProgramFiles("all.cache");
            DeleteFromProgramFiles("default.cblite");
        }

        private void DeleteFromAppDataDB(string fileName) {
            this.Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Velvotro", "db", fileName));
        }

        private void DeleteFromProgramFiles(string fileName) {
            // ProgramFilesX86 resolves to the 32-bit program files folder on 64-bit Windows and to
            // the normal one on 32-bit Windows.
            this.Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "Velvotro", "Resources", "Database", fileName));
        }

        private void Delete(string path) {
            try {
                // A missing file is skipped without logging. Errors such as access denied are
                // logged and not rethrown.
                if(File.Exists(path)) {
                    Log.Debug("Deletion " + path);
                    File.Delete(path);
                }
            } catch(Exception ex) {
                Log.Error(ex, "Failed to delete " + path);
            }
        }
    }
}
