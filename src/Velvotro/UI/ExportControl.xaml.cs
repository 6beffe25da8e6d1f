/*
 * Turns clicks on format and size items, wired through the markup's style event setters, into
 * messages sent through Post. The view model it creates becomes the DataContext for the bindings,
 * and it is loaded once the control is loaded. Pricing requests from both buy controls go to the
 * view model. Selecting a locked size moves the buy-size panel just below the clicked item.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Velvotro.Core;
using Velvotro.Interfaces;
using Velvotro.SizeSlider;
using Velvotro.SvgViews;

namespace Velvotro.UI
{
    /// <summary>
    /// Interaction logic for ExportControl.xaml
    /// </summary>
    public partial class ExportControl
    {
        #region Fields

        public ExportViewModel ViewModel { get; private set; }

        #endregion

        public ExportControl()
        {
            InitializeComponent();
            DataContext = ViewModel = new ExportViewModel();
        }

        #region Methods

        private void FormatChangedCommand(object sender, MouseButtonEventArgs e)
        {
            // Hard casts, so a sender whose DataContext is not a FormatItemViewModel throws
            // instead of being ignored.
            var vm = (FormatItemViewModel) ((FrameworkElement) sender).DataContext;

            Post.Send(new FormatChangedMessage(vm.Format));
        }

        private void UserControl_Loaded(object sender, System.EventArgs e)
        {
            this.ViewModel.Load();
        }

        private void NeedToSeePricing()
        {
            ViewModel.SeePricing();
        }

        private void SizeChangedCommand(object sender, MouseButtonEventArgs e)
        {
            var vm = ((FrameworkElement) sender).DataContext as ISizeItem;

            // Clicks on items whose DataContext is not an ISizeItem are ignored.
            if (!(vm is ISizeItem))
            {
                return;
            }

            Post.Send(new SizeChangedMessage(vm.Size) { IsCustom = vm is CustomSizeItemViewModel });

            if (vm.IsSelected && vm.IsLocked)
            {
                Grid grid = (Grid) sender;
                
                // BuySizeGrid spans every row from the top, so a top margin equal to the item's
                // offset in ControlGrid places it there; an item at Y=40 with height 24 gives a
                // margin of 67.
                Point position = grid.TranslatePoint(new Point(0, 0), ControlGrid);
                var top = position.Y + grid.ActualHeight + 3;
                
                BuySizeGrid.Margin = new Thickness(0, top, 0, 0);
            }
        }

        private void UserControl_Initialized(object sender, System.EventArgs e)
        {
            BuyFormat.NeedToSeePricing += NeedToSeePricing;
            BuySize.NeedToSeePricing += NeedToSeePricing;
        }

        private void MoreSizesTextBlock_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ViewModel.OpenSizes();
        }

        #endregion
    }
}
