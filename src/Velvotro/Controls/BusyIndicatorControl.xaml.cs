/*
 * Shows a progress bar for one labelled operation at a time, driven by begin, progress and
 * complete messages from the MVVM Light messenger. Each message handler runs on the UI thread. It
 * first closes any run that has lasted longer than the maximum. It then acts only when the
 * message's label matches the active run or when no run is active. The active run is the current
 * label plus its start time, and a null label means idle. Completion fills the bar and clears that
 * state, then hides the control after a short delay unless a new run has started meanwhile.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Velvotro.Messages;

namespace Velvotro.Controls
{
    /// <summary>
    /// Interaction logic for BusyIndicatorControl.xaml
    /// </summary>
    public partial class BusyIndicatorControl : UserControl
    {
        /// <summary>
        /// Label of the active run; null means idle, so a run started with a null label also counts
        /// as idle.
        /// </summary>
        private string _currentProgressLabel;

        private DateTime _currentProgressStart;

        /// <summary>
        /// A run older than this (45 seconds) is closed by CheckOverdue when the next message is
        /// handled.
        /// </summary>
        private readonly TimeSpan _maxDuration;

        public BusyIndicatorControl()
        {
            InitializeComponent();

            _maxDuration = TimeSpan.FromSeconds(45);

            _currentProgressLabel = null;
            _currentProgressStart = DateTime.MinValue;
        }

        private void OnLoaded(object sender, EventArgs e)
        {
            try
            {
                // Any ArgumentException thrown while registering is swallowed, so loading carries
                // on.
                Messenger.Default.Register<BeginBusyMessage>(this, BeginBusy);
                Messenger.Default.Register<ProgressBusyMessage>(this, ProgressBusy);
                Messenger.Default.Register<CompleteBusyMessage>(this, CompleteBusy);
            }
            catch (ArgumentException)
            {

            }
        }

        private void OnUnloaded(object sender, EventArgs e)
        {
            Messenger.Default.Unregister<BeginBusyMessage>(this);
            Messenger.Default.Unregister<ProgressBusyMessage>(this);
            Messenger.Default.Unregister<CompleteBusyMessage>(this);
        }

        private void CompleteBusy(CompleteBusyMessage message)
        {
            // Messages may arrive on any thread, so RunAsync queues the handler on the UI thread;
            // this needs DispatcherHelper to have been initialized there.
            DispatcherHelper.RunAsync(() => OnCompleteBusy(message));
        }

        private void OnCompleteBusy(CompleteBusyMessage message)
        {
            CheckOverdue();

            // A completion for a label other than the active run's is ignored.
            if (IsProgressNow && _currentProgressLabel == message.ProgressLabel)
            {
                Complete();
            }
        }

        private void ProgressBusy(ProgressBusyMessage message)
        {
            DispatcherHelper.RunAsync(() => OnProgressBusy(message));
        }

        private void OnProgressBusy(ProgressBusyMessage message)
        {
            CheckOverdue();

            if (IsProgressNow && _currentProgressLabel == message.ProgressLabel)
            {
                ProgressBar.Value = message.CurrentValue;
            }
            else if (!IsProgressNow)
            {
                // A progress message starts a run only when idle, and it starts at value 0 rather
                // than at the message's current value; a progress message for another label while
                // a run is active is dropped.
                Start(message.ProgressLabel, message.MaxValue);
            }
        }

        private void BeginBusy(BeginBusyMessage message)
        {
            DispatcherHelper.RunAsync(() => OnBeginBusy(message));
        }

        private void OnBeginBusy(BeginBusyMessage message)
        {
            CheckOverdue();

            // Starts when idle, or restarts the same label, which resets the value and the start
            // time; a begin for another label is ignored while a run is active.
            if (!IsProgressNow || (IsProgressNow && _currentProgressLabel == message.ProgressLabel))
            {
                Start(message.ProgressLabel, message.MaxValue);
            }
        }

        private void CheckOverdue()
        {
            // Example: a run started at time t and a message handled 50 seconds later gives a
            // Duration of 50 s, which is over 45 s, so the run is completed first.
            if (IsProgressNow && IsDurationOverdue)
            {
                Complete();
            }
        }

        private void Complete()
        {
            ProgressBar.Value = ProgressBar.Maximum;
            _currentProgressLabel = null;
            _currentProgressStart = DateTime.MinValue;

            // The delay runs on a background worker so the UI thread is not blocked, and the
            // visibility change is sent back through Dispatcher.Invoke. The run is over at once,
            // so a begin within those 400 ms starts its own run, which the worker leaves shown.
            var worker = new System.ComponentModel.BackgroundWorker();

            worker.DoWork += delegate
            {
                System.Threading.Thread.Sleep(400);

                Dispatcher.Invoke(() => { if (!IsProgressNow) Visibility = Visibility.Hidden; });
            };

            worker.RunWorkerAsync();
        }

        private void Start(string progressLabel, int maxValue)
        {
            ProgressBar.Value = 0;
            ProgressBar.Maximum = maxValue;
            Visibility = Visibility.Visible;

            _currentProgressLabel = progressLabel;
            _currentProgressStart = DateTime.Now;
        }

        public TimeSpan Duration
        {
            // Measured from the start time, which is DateTime.MinValue when idle and gives a huge
            // value; this is why CheckOverdue tests IsProgressNow first.
            get { return DateTime.Now - _currentProgressStart; }
        }

        public bool IsDurationOverdue
        {
            get { return Duration > _maxDuration; }
        }

        public bool IsProgressNow
        {
            get { return _currentProgressLabel != null; }
        }
    }
}
