/*
 * Describes a long task's progress with three message kinds: one to begin with a maximum, one per
 * step with current and maximum values, and one to finish. ProgressLabel is the only field all
 * three share, so it is what ties one task's messages together.
 */
namespace Velvotro.Messages
{
  public abstract class BusyMessage
  {
    public string ProgressLabel { get; private set; }

    protected BusyMessage(string progressLabel)
    {
      ProgressLabel = progressLabel;
    }
  }

  public class BeginBusyMessage : BusyMessage
  {
    public int MaxValue { get; set; }

    public BeginBusyMessage(string progressLabel, int maxValue) : base(progressLabel)
    {
      MaxValue = maxValue;
    }
  }

  public class ProgressBusyMessage : BusyMessage
  {
    public int CurrentValue { get; set; }

    public int MaxValue { get; set; }

    public ProgressBusyMessage(string progressLabel, int currentValue, int maxValue) : base(progressLabel)
    {
      CurrentValue = currentValue;
      MaxValue = maxValue;
    }
  }

  public class CompleteBusyMessage : BusyMessage
  {

    public CompleteBusyMessage(string progressLabel) : base(progressLabel)
    {
    }
  }

}
