/*
 * Defines busy messages that share a read-only progress label. The begin message adds a maximum,
 * the progress message adds current and maximum values, and the complete message carries only the
 * label.
 */
namespace Velvotro.Messages
{
    public abstract class BusyMessage
    {
        public string ProgressLabel { get; private set; }

        /// <summary>
        /// The constructor is protected, so only the derived message types can be created, and the
        /// label can only be set here.
        /// </summary>
        protected BusyMessage(string progressLabel)
        {
            this.ProgressLabel = progressLabel;
        }
    }

    public class BeginBusyMessage : BusyMessage
    {
        public int MaxValue { get; set; }

        public BeginBusyMessage(string progressLabel, int maxValue) : base(progressLabel)
        {
            this.MaxValue = maxValue;
        }
    }

    public class ProgressBusyMessage : BusyMessage
    {
        public int CurrentValue { get; set; }
        public int MaxValue { get; set; }

        /// <summary>
        /// Both values are stored as given, with no check that the current value stays within the
        /// maximum.
        /// </summary>
        public ProgressBusyMessage(string progressLabel, int currentValue, int maxValue) : base(progressLabel)
        {
            this.CurrentValue = currentValue;
            this.MaxValue = maxValue;
        }
    }

    public class CompleteBusyMessage : BusyMessage
    {
        public CompleteBusyMessage(string progressLabel)
            : base(progressLabel)
        {
        }
    }

}
