/*
 * Turns each wheel notch into a series of vertical scroll steps, one every ScrollTimeout
 * milliseconds, each divided by DecelerationRate until it reaches StopSpeed.
 */
using System.Threading.Tasks;

namespace Velvotro.Virtualizing
{
    public class VirtualizingWrapPanelWithFlowScrolling : VirtualizingWrapPanel
    {
        public double StartSpeed { get; set; } = 40;
        public double DecelerationRate { get; set; } = 1.2;
        public double StopSpeed { get; set; } = 2;
        public int ScrollTimeout { get; set; } = 10;

        public override async void MouseWheelUp()
        {
            // With the defaults the steps run -40, -33.3, -27.8 and so on to about -2.16, which
            // makes seventeen calls.
            for (double d = -StartSpeed; d < -StopSpeed; d /= DecelerationRate)
            {
                // The delay comes before each step, so the first move lands after ScrollTimeout
                // milliseconds.
                await Task.Delay(ScrollTimeout);
                ScrollVertical(d);
            }
        }

        public override async void MouseWheelDown()
        {
            for (double d = StartSpeed; d > StopSpeed; d /= DecelerationRate)
            {
                await Task.Delay(ScrollTimeout);
                ScrollVertical(d);
            }
        }
    }
}
