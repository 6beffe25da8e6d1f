/*
 * The main window: the platform and category navbar (IconsNavbar), the icon grid with its search,
 * colour choice and stubs (IconsList), the export chooser, the collections and the busy bar. Once
 * loaded it applies the taskbar and always-on-top settings and starts what nothing else starts:
 * the saved licence, the catalogue, the analytics session (ended when the window closes) and the
 * after-launch update check. Selected icons are dragged to a collection in the "icons8svg"
 * format; SVG files dropped on the grid go to the selected collection.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using MahApps.Metro.Controls;
using Velvotro.Core;
using Velvotro.Interfaces;
using Velvotro.ViewModels;

namespace Velvotro.Views
{
    public partial class MainWindow : MetroWindow
    {
        private readonly IAnalyticsService _analyticsService;

        /// <summary>
        /// Where the left button went down on an icon; null when it went down elsewhere.
        /// </summary>
        private Point? _dragStart;

        public MainWindow()
        {
            InitializeComponent();

            _analyticsService = SimpleIoc.Default.GetInstance<IAnalyticsService>();
            // The grid's view model is made first, so it hears the navbar's first category.
            IconsList = new IconsList();
            IconsNavbar = new IconsNavbar();
            DataContext = this;
        }

        public IconsList IconsList { get; }

        public IconsNavbar IconsNavbar { get; }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            var settingsService = SimpleIoc.Default.GetInstance<ISettingsService>();
            ShowInTaskbar = settingsService.ShowInTaskbar;
            Topmost = settingsService.AllwaysOnTop;

            // Exporters report failures from worker threads too, so the box is shown on this
            // window's thread.
            Messenger.Default.Register<ErrorMessage>(this, m => Dispatcher.BeginInvoke(new Action(() =>
                MessageBox.Show(this, m.Message + Environment.NewLine + m.Hint, m.Title, MessageBoxButton.OK, MessageBoxImage.Error))));
            Messenger.Default.Register<RequireLoginMessage>(this, m =>
            {
                var optionsWindow = new OptionsWindow { Owner = this };
                optionsWindow.ShowLogin();
                optionsWindow.ShowDialog();
            });

            _analyticsService.SessionStarted();
            SimpleIoc.Default.GetInstance<ILicenseService>().Initialize();
            SimpleIoc.Default.GetInstance<IIconsService>().Initialize();
            new CheckForUpdatesJob { IsAfterLaunchMode = true }.RunAsync();
        }

        private void OnClosed(object sender, EventArgs e)
        {
            Messenger.Default.Unregister(this);
            _analyticsService.SessionEnded();
        }

        private void OnOptionsClick(object sender, RoutedEventArgs e)
        {
            // The options window applies the taskbar and always-on-top choices to its owner.
            new OptionsWindow { Owner = this }.ShowDialog();
        }

        private void OnAboutClick(object sender, RoutedEventArgs e)
        {
            new AboutWindow { Owner = this }.ShowDialog();
        }

        private void OnIconLoaded(object sender, RoutedEventArgs e)
        {
            // The panel makes containers only for the rows in view, so only shown icons are drawn.
            ((sender as FrameworkElement)?.DataContext as IconItem)?.LoadImage();
        }

        private void OnIconsMouseDown(object sender, MouseButtonEventArgs e)
        {
            var onIcon = ItemsControl.ContainerFromElement(IconsListBox, (DependencyObject)e.OriginalSource) is ListBoxItem;
            _dragStart = onIcon ? e.GetPosition(this) : (Point?)null;
        }

        private void OnIconsMouseMove(object sender, MouseEventArgs e)
        {
            if (_dragStart == null || e.LeftButton != MouseButtonState.Pressed || IconsListBox.SelectedItems.Count == 0)
                return;

            var offset = e.GetPosition(this) - _dragStart.Value;
            if (Math.Abs(offset.X) < SystemParameters.MinimumHorizontalDragDistance
                && Math.Abs(offset.Y) < SystemParameters.MinimumVerticalDragDistance)
                return;

            _dragStart = null;
            var icons = IconsListBox.SelectedItems.Cast<IconItem>().ToArray();
            DragDrop.DoDragDrop(IconsListBox, new DataObject("icons8svg", icons), DragDropEffects.Copy);
        }

        private void OnIconsDrop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                Messenger.Default.Send(new AddUserIconsToCollectionMessage((string[])e.Data.GetData(DataFormats.FileDrop)));
            }
        }

        private void OnNavigate(object sender, RequestNavigateEventArgs e)
        {
            Icons8Core.NavigatePath(e.Uri.AbsoluteUri);
        }

        private void OnBuyClick(object sender, RoutedEventArgs e)
        {
            // The button's tag names the paid feature for analytics.
            new PaidFeatureWindow(IconsList, (string)((FrameworkElement)sender).Tag).ShowDialog();
        }
    }
}
