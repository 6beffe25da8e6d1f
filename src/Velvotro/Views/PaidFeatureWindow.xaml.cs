/*
 * Displays a dialog telling the user that a feature needs a paid plan. A signed-in user whose
 * license exists gets subscription wording and the number of new icons. Otherwise the title names
 * the export format the user tried to use. On load the dialog aligns with the main window and
 * reports the attempt to analytics. The pricing button opens the matching shop page and closes the
 * dialog with a true result.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Ioc;
using Velvotro.Interfaces;
using Velvotro.License;
using Velvotro.ViewModels;
using Application = System.Windows.Application;

namespace Velvotro.Views
{
    /// <summary>
    /// Interaction logic for PaidFeatureWindow.xaml
    /// </summary>
    public partial class PaidFeatureWindow
    {
        private readonly IAnalyticsService _analyticsService;
        private readonly string _function;
        private readonly UserLicenseInfo _licenseInfo;

        /// <summary>
        /// The function argument is only passed to analytics in OnPaidFeatureWindowLoaded.
        /// </summary>
        public PaidFeatureWindow(IconsList iconsList, string function)
        {
            InitializeComponent();

            _function = function;
            _analyticsService = SimpleIoc.Default.GetInstance<IAnalyticsService>();
            Owner = Application.Current.MainWindow;
            
            var _licenseService = SimpleIoc.Default.GetInstance<ILicenseService>();
            _licenseInfo = _licenseService.UserLicenseInfo;
            // Storing _licenseInfo also decides which page OnSeePricingClick opens.
            if (_licenseInfo != null)
            {
                TitleTextBlock.Text = "Subscribe to the new icons";
                // A count of zero or less shows "plenty of" instead of a number.
                SubtitleTextBlock.Text = $"We've created {(_licenseInfo.TotalNewIcons > 0 ? _licenseInfo.TotalNewIcons.ToString() : "plenty of")} icons since your subscription expired.";
                SeePricingBtnTextBlock.Text = "Subscribe";
            }
            else
            {
                // When iconsList is null or the format is not one of these four, the title keeps
                // its XAML value.
                switch (iconsList?.SelectedExporter.Type)
                {
                    case FormatType.Png:
                        TitleTextBlock.Text = "Unlock Big PNGs";
                        break;
                    case FormatType.Svg:
                        TitleTextBlock.Text = "Unlock SVGs";
                        break;
                    case FormatType.Eps:
                        TitleTextBlock.Text = "Unlock EPS";
                        break;
                    case FormatType.Pdf:
                        TitleTextBlock.Text = "Unlock PDFs";
                        break;
                }
            }
        }

        private void OnPaidFeatureWindowLoaded(object sender, RoutedEventArgs e)
        {
            var mainWindow = Application.Current.MainWindow;
            // Takes the main window's width and top-left corner, so the dialog lies across the top
            // of the main window.
            Width = mainWindow.ActualWidth;
            Left = mainWindow.Left;
            Top = mainWindow.Top;

            // Logs the exact title and subtitle that were shown, separated by a line break.
            _analyticsService.AttemptedToUsePaidFeature(_function, TitleTextBlock.Text + Environment.NewLine + SubtitleTextBlock.Text);
        }

        private void OnSeePricingClick(object sender, RoutedEventArgs e)
        {
            var analyticsQueryString = ConfigurationManager.AppSettings["AnalyticsQueryString"];
            Process.Start(new ProcessStartInfo((_licenseInfo != null ? "https://shop.example/profile/summary" : "https://shop.example/buy") + string.Format(analyticsQueryString, AnalyticsEventType.ClickedProLink)));
            _analyticsService.ClickedCheckPricing();

            // Setting DialogResult closes the window; it is valid only when the window was opened
            // with ShowDialog.
            DialogResult = true;
        }

        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
