/*
 * Checks that background tasks start on their own timers and keep running. One test puts an old
 * cache file in the per-user application-data folder and waits for the delete task to remove it.
 * The other uses a task whose every run throws, and waits for three runs. Both poll with SpinWait
 * for up to ten seconds. Neither calls the task directly, so the task must start itself from its
 * constructor.
 */
using System;
using System.IO;
using System.Threading;
using Velvotro.AppTasks;
using Xunit;

namespace Velvotro.Tests.AppTasks
{
  /// <summary>Job 17: the app's background tasks run on their timers.</summary>
  public class AppTaskTests
  {
    [Fact]
    public void DeleteUnusedFilesTask_deletes_the_old_cache_files_once_it_is_due()
    {
      var cache = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Velvotro", "db", "all.cache");
      Directory.CreateDirectory(Path.GetDirectoryName(cache));
      File.WriteAllText(cache, "old");

      var task = new DeleteUnusedFilesTask(TimeSpan.FromMilliseconds(100));

      Assert.True(SpinWait.SpinUntil(() => !File.Exists(cache), 10000));
      // Keeps the task object reachable for the whole wait, so the garbage collector cannot
      // reclaim it while the file check is still polling.
      GC.KeepAlive(task);
    }

    private class FailingTask : AppTask
    {
      public int Runs;
      public object Parameter;

      /// <summary>
      /// The test reads Parameter back as "state", so the first argument is what each run receives.
      /// The 20 ms last argument sets how often the task runs again.
      /// </summary>
      public FailingTask() : base("state", TimeSpan.Zero, TimeSpan.FromMilliseconds(20))
      {
      }

      public override string Name => "Failing";

      public override void Execution(object parameter)
      {
        Parameter = parameter;
        Interlocked.Increment(ref Runs);
        throw new InvalidOperationException();
      }
    }

    [Fact]
    public void A_task_runs_again_each_period_with_its_state_even_after_a_failed_run()
    {
      var task = new FailingTask();

      Assert.True(SpinWait.SpinUntil(() => task.Runs >= 3, 10000));
      Assert.Equal("state", task.Parameter);
    }
  }
}
