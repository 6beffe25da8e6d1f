using System;
using System.Collections.Generic;
using System.Threading;
using GalaSoft.MvvmLight.Ioc;
using Velvotro.AppTasks;
using Velvotro.Core;
using Velvotro.Interfaces;
using Velvotro.Tests.License;
using Xunit;

namespace Velvotro.Tests.Screens
{
  /// <summary>Job 13: the options' sync switch (saved through ISettingsService) reaches the icon-database sync task of job 17.</summary>
  [Collection("Icons8Core.Log")]
  public class SyncOptionTests
  {
    [Fact]
    public void The_icon_database_sync_task_skips_its_run_while_sync_is_off_in_the_options()
    {
      LicenseServiceTests.RegisterServices();
      var settings = SimpleIoc.Default.GetInstance<ISettingsService>();
      var logged = new List<string>();
      var output = Icons8Core.Log.Out;
      settings.EnableSynchronization = false;
      Icons8Core.Log.Out = message => { lock (logged) logged.Add(message); };
      try
      {
        new RunIconsSyncTask(Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan).Execution(null);
      }
      finally
      {
        Icons8Core.Log.Out = output;
        settings.EnableSynchronization = true;
      }
      Assert.DoesNotContain("Start of database sync", logged);
    }
  }
}
