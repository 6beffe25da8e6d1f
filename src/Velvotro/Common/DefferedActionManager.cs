/*
 * Runs an action once a delay has passed without blocking the caller: a BackgroundWorker sleeps on
 * a pool thread, and the action runs when that work completes.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Velvotro.Common
{
	public class DefferedActionManager
	{
		public static void Run (int delayMilliseconds, Action action, [CallerFilePath]string instanceKey = null)
		{
			var backgroundWorker = new BackgroundWorker ();
			backgroundWorker.DoWork += (object o, DoWorkEventArgs args) => {
				Thread.Sleep (delayMilliseconds);
			};

			// RunWorkerCompleted is raised on the context captured by RunWorkerAsync, so a call
			// made from a UI thread runs the action back on that thread.
			backgroundWorker.RunWorkerCompleted += (object o, RunWorkerCompletedEventArgs args) => {
				action?.Invoke ();
			};

			backgroundWorker.RunWorkerAsync ();
		}
	}
}
