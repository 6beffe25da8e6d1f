/*
 * Toggles an export pop-up from a button and closes it when the window moves, resizes, deactivates
 * or hides. When focus leaves the control, a background worker waits briefly and then closes the
 * pop-up on the UI thread, unless the custom-size box took focus in the meantime, which it signals
 * through the shared _breakHiding flag.
 */
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Velvotro.ViewModels;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;

namespace Velvotro.Controls {
    public partial class ExportersControl {

        public ExportersControl() {
            InitializeComponent();
        }

        private void TopButton_OnClick( object sender, RoutedEventArgs e ) => ExportersPopup.IsOpen = !ExportersPopup.IsOpen;

        public void Hide() => ExportersPopup.IsOpen = false;

        /// <summary>
        /// Set when the custom-size box gets focus and cleared on each focus loss, so only a focus
        /// move into that box cancels the pending close.
        /// </summary>
        private bool _breakHiding;

        private void OnLostFocus( object sender, RoutedEventArgs e ) {
            _breakHiding = false;
            var worker = new BackgroundWorker();
            worker.DoWork += HideSizes;
            worker.RunWorkerAsync();
        }

        private void HideSizes( object sender, DoWorkEventArgs e ) {
            // The pause gives the custom-size box's GotFocus time to set the flag before it is
            // read.
            Thread.Sleep( 10 );
            if (!_breakHiding)
                DispatcherHelper.RunAsync(Hide);
        }


        private void CustomSize_OnGotFocus( object sender, RoutedEventArgs e ) => _breakHiding = true;

        private void OnLoaded( object sender, RoutedEventArgs e ) {
            GetViewModel()?.Loaded.Execute( null );
            var mainWindow = Window.GetWindow( this );
            if (mainWindow == null) return;
            mainWindow.LocationChanged += ( s, e1 ) => ExportersPopup.IsOpen = false;
            mainWindow.SizeChanged += ( s, e1 ) => ExportersPopup.IsOpen = false;
            // This never opens the pop-up; it stays open only if it was already open and the
            // window became visible.
            mainWindow.IsVisibleChanged += ( s, e1 ) => ExportersPopup.IsOpen = ExportersPopup.IsOpen && (bool) e1.NewValue;
            mainWindow.Deactivated += ( s, e1 ) => ExportersPopup.IsOpen = false;
        }

        private ExportersViewModel GetViewModel() => DataContext as ExportersViewModel;

        private void CustomSize_OnKeyDown( object sender, KeyEventArgs e ) {
            if (e.Key != Key.Return) return;
            // Return takes the typed size at once, as leaving the box would.
            ((TextBox) sender).GetBindingExpression( TextBox.TextProperty )?.UpdateSource();
            ExportersPopup.IsOpen = false;
        }

        /// <summary>
        /// Clicking an entry runs SetSize with no parameter, and does nothing when DataContext is
        /// not an ExportersViewModel.
        /// </summary>
        private void UIElement_OnMouseDown( object sender, MouseButtonEventArgs e ) => (DataContext as ExportersViewModel)?.SizeC.SetSize.Execute(null);
    }
}
