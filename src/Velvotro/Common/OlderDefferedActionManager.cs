/*
 * Runs an action once after a delay without blocking the caller, by sleeping on a BackgroundWorker
 * thread and then running the action from the completion event.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Velvotro.Common
{
    public class DefferedActionManager
    {
        public static void Run(int delayMilliseconds, Action action, [CallerFilePath] string instanceKey = null)
        {
            var bw = new BackgroundWorker();
            bw.DoWork += (o, args) => { Thread.Sleep(delayMilliseconds); };
            // The completion event is raised through the synchronization context the worker was
            // started from, so when Run is called on a UI thread the action runs there; a null
            // action only waits.
            bw.RunWorkerCompleted += (o, args) => { action?.Invoke(); };
            bw.RunWorkerAsync();
        }
    }
}
