/*
 * The first argument picks a job, which runs synchronously, and missing arguments or an unknown
 * name end without any work.
 */
using System.Linq;
using Velvotro;
using Velvotro.Core;

class Program
{
	static void Main(string[] args)
	{
		Icons8Core.Log.Debug("Launch");

		if (args == null || args.Length == 0)
			return;

		var job = SwitchJob(args.First());

		if (job != null)
		{
			job.Run();
		}

		Icons8Core.Log.Debug("Done");
	}


	static Job SwitchJob(string jobName)
	{
		switch (jobName)
		{
			case "check_version":
				return new CheckForUpdatesJob();

			default:
				Icons8Core.Log.Out("Job not found");
				return null;
		}
	}
}
