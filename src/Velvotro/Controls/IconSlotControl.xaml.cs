/*
 * One flag picks which of two stacked ellipses shows, and the setter always shows exactly one of
 * them.
 */
namespace Velvotro.Controls
{
    using System.Windows;
    using System.Windows.Controls;

    public partial class IconSlotControl : UserControl
    {
        public IconSlotControl()
        {
            this.InitializeComponent();
        }

        public bool IsLoading
        {
            get
            {
                // The state is read back from the blink ellipse's visibility rather than from a
                // stored field.
                return CircleBlink.Visibility == Visibility.Visible;
            }
            set
            {
                if (value)
                {
                    // Hidden, not Collapsed, keeps each ellipse's layout space, so the slot's size
                    // does not change when the look switches.
                    CircleStatic.Visibility = Visibility.Hidden;
                    CircleBlink.Visibility = Visibility.Visible;
                }
                else
                {
                    CircleStatic.Visibility = Visibility.Visible;
                    CircleBlink.Visibility = Visibility.Hidden;
                }
            }
        }
    }
}
