/*
 * Base of the app's background tasks. The constructor starts a timer with the given state, due
 * time and period, and each tick runs Execution with that state; a failure is logged through the
 * task's Log and the schedule goes on.
 */
using System;
using System.Threading;
using NLog;

namespace Velvotro.AppTasks {
    public abstract class AppTask {
        private readonly Timer _timer;

        protected Logger Log { get; }

        public abstract string Name { get; }

        protected AppTask(object state, TimeSpan dueTime, TimeSpan period) {
            Log = LogManager.GetLogger(GetType().Name);
            _timer = new Timer(Run, state, dueTime, period);
        }

        public abstract void Execution(object parameter);

        private void Run(object state) {
            try {
                Log.Debug("Run " + Name);
                Execution(state);
            } catch(Exception ex) {
                Log.Error(ex, "Failed to run " + Name);
            }
        }
    }
}
