/*
 * Decides whether an update check is due (forced, by the 14-day schedule, or after launch with the
 * 7-day interval), then downloads the version list and compares each entry with the running
 * version. Run only logs failures. GetVersions turns network or parse failures into an empty
 * array, which then takes the no-updates path.
 */
using System;
using System.Net;
using System.Linq;
using System.IO;
using Velvotro.Core;

namespace Velvotro
{
	using Velvotro.Notifications.Notifications;


	public class CheckForUpdatesJob : Job
	{
		public bool ForceCheck { get; set; }
		public bool IsShowNoUpdatesNotification { get; set; }
		public bool IsAfterLaunchMode { get; set; }


		public override void Run()
		{
			try
			{
				Icons8Core.Log.Debug("Check of updates is started");
				OnRun();
			}
			catch (Exception exception)
			{
				Icons8Core.Log.Error(exception, "Failure to check of updates");
			}
		}


		void OnRun()
		{
			var settings = Settings.Load<CheckForUpdatesSettings>();

			// Stays true only while no trigger applies, and each trigger clears it, so true at the
			// end means skip. Only the first matching reason is tracked, in the order force,
			// schedule, launch.
			var skipCheck = true;

			if (ForceCheck)
			{
				Icons8Core.Log.Track("job", "check_for_updates", "force");
				skipCheck = false;
			}

			if (skipCheck && settings.IsNeedToCheckBySchedule())
			{
				Icons8Core.Log.Track("job", "check_for_updates", "schedule");
				skipCheck = false;
			}

			if (skipCheck && IsAfterLaunchMode && settings.IsNeedToCheckAfterLaunch())
			{
				Icons8Core.Log.Track("job", "check_for_updates", "launch");
				skipCheck = false;
			}

			if (skipCheck)
			{
				Icons8Core.Log.Debug("Check of updates is skipped");
				return;
			}

			var softwareVersions = GetVersions();

			if (softwareVersions == null || softwareVersions.Length == 0)
			{
				Icons8Core.Log.Warning("No found updates by check");

				if (IsShowNoUpdatesNotification)
				{
					new CheckForUpdates_NoUpdatesNotification().Show();
				}

				return;
			}

			var currentVersion = SoftwareVersion.Parse(Icons8Assembly.Version);

			var updateVersions = softwareVersions
				.Where(v => currentVersion.IsLessThan(v, 5))
				.ToArray();

			// LastCheck is stamped once the list is received, so the intervals start again
			// whether or not it holds a newer version.
			settings.LastCheck = Icons8Core.GetNow();
			settings.Save();

			if (updateVersions.Length > 0)
			{
				Icons8Core.Log.Debug(string.Format("Finded new {0} updates", updateVersions.Length));
				new CheckForUpdates_NeedToUpdateNotification().Show();
			}
			else if (IsShowNoUpdatesNotification)
			{
				new CheckForUpdates_NoUpdatesNotification().Show();
			}
		}


		public static SoftwareVersion[] GetVersions()
		{
			try
			{
				return OnGetVersions();
			}
			catch (Exception exception)
			{
				Icons8Core.Log.Error(exception, "Failure to check for updates");
				return new SoftwareVersion[0];
			}
		}


		static SoftwareVersion[] OnGetVersions()
		{
			var request = WebRequest.Create(Icons8Core.Urls.VersionsList);
			var responseStr = string.Empty;

			using (var reader = new StreamReader(request.GetResponse().GetResponseStream()))
			{
				responseStr = reader.ReadToEnd();
			}

			return SoftwareVersion.ParseArray(responseStr);
		}
	}
}
