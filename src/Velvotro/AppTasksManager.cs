/*
 * Builds the fixed list of background jobs, a file cleanup task and an icon sync task, each given
 * its own time spans.
 */
using System;
using Velvotro.AppTasks;

namespace Velvotro
{
    public class AppTasksManager
    {
        public AppTask[] Tasks { get; }


        public AppTasksManager()
        {
            Tasks = new AppTask[]
            {
                new DeleteUnusedFilesTask(TimeSpan.FromSeconds(30)),
                new RunIconsSyncTask(TimeSpan.FromMinutes(5), TimeSpan.FromHours(12))
            };
        }
    }
}
