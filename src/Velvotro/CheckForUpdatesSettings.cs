/*
 * Holds the check state: a check is due when the time since LastCheck exceeds the 14-day schedule
 * or the 7-day launch interval, and never while Enabled is false.
 */
using System;
using Velvotro.Core;


namespace Velvotro
{
	public class CheckForUpdatesSettings : Settings
	{
		public DateTime LastCheck { get; set; }
		public bool Enabled { get; set; }

		public static TimeSpan ScheduleInterval { get { return TimeSpan.FromDays(14); } }
		public static TimeSpan LaunchInterval { get { return TimeSpan.FromDays(7); } }


		public override void SetDefaults()
		{
			// MinValue makes the first check due under either interval.
			LastCheck = DateTime.MinValue;
			Enabled = true;
		}


		public bool IsNeedToCheckAfterLaunch()
		{
			return IsNeedToCheck(LaunchInterval);
		}


		public bool IsNeedToCheckBySchedule()
		{
			return IsNeedToCheck(ScheduleInterval);
		}


		public bool IsNeedToCheck(TimeSpan interval)
		{
			if (!Enabled)
				return false;

			return Icons8Core.GetNow() - LastCheck > interval;
		}
	}
}
