/*
 * Account panel that shows either a login popup or a license-info popup, depending on whether the
 * license service holds user license info. It follows LicenseAppliedMessage to switch between
 * them. It hides the login popup when that child raises Closed, and hides the license popup on the
 * child's Logout event. The upgrade link and the register button open pages in the default
 * browser, and the upgrade link also gets an analytics query appended.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.Windows;
using Velvotro.Interfaces;
using Velvotro.License;
using Velvotro.ViewModels;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;

namespace Velvotro.Controls
{
    /// <summary>
    /// Interaction logic for LicenseControl.xaml
    /// </summary>
    public partial class LicenseControl : System.Windows.Controls.UserControl
    {
        private readonly ILicenseService _licenseService;
        private string _analyticsQueryString;

        public LicenseControl()
        {
            InitializeComponent();
            // These subscriptions need the named child controls, which exist only after
            // InitializeComponent.
            Login.Closed += Login_Closed;
            LicenseInfo.Logout += LicenseInfo_Logout;

            // ILicenseService must already be registered in SimpleIoc.Default when this control is
            // constructed.
            _licenseService = SimpleIoc.Default.GetInstance<ILicenseService>();

            ViewModel = new LicenseViewModel();
        }

        void LicenseInfo_Logout(object sender, EventArgs e)
        {
            // LicenseInfoControl raises Logout only after calling Logout on the service itself, so
            // the service receives Logout again here.
            _licenseService.Logout();
            LicensePopup.Visibility = Visibility.Hidden;
        }

        private void Login_Closed(object sender, EventArgs resultEventArgs)
        {
            LoginPopup.Visibility = Visibility.Hidden;
        }

        private string AnalyticsQueryString
        {
            get
            {
                // While the setting is missing or empty it is read again on every access; once it
                // is non-empty it is cached.
                if (string.IsNullOrEmpty(_analyticsQueryString))
                {
                    _analyticsQueryString = ConfigurationManager.AppSettings["AnalyticsQueryString"];
                }

                return _analyticsQueryString;
            }
        }

        public LicenseViewModel ViewModel
        {
            get { return DataContext as LicenseViewModel; }
            private set { DataContext = value; }
        }

        private void PaidFeaturesLink_Navigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // e.Uri is the hyperlink's NavigateUri, and the setting is a format string whose {0}
            // receives the enum name. For example, a setting of "?e={0}" would append
            // "?e=ClickedOnIconMainUpgrade" to the link.
            var uri = string.Concat(e.Uri, string.Format(AnalyticsQueryString, AnalyticsEventType.ClickedOnIconMainUpgrade));

            NavigateUri(uri);
        }

        private static void NavigateUri(string uri)
        {
            // On .NET Framework, ProcessStartInfo uses shell execute by default, so the URI opens
            // in the system's default handler.
            Process.Start(new ProcessStartInfo(uri));
        }

        private void OnLoaded(object sender, EventArgs e)
        {
            Messenger.Default.Register<LicenseAppliedMessage>(this, AppliedLicense);

            // The logged-in state comes from whether the service currently holds license info.
            ViewModel.IsAuthentificated = _licenseService.UserLicenseInfo != null;

            if (ViewModel.IsAuthentificated)
            {
                this.LicensePopup.Visibility = Visibility.Visible;
            }
        }

        private void OnUnloaded(object sender, EventArgs e)
        {
            Messenger.Default.Unregister<LicenseAppliedMessage>(this);
        }

        private void AppliedLicense(LicenseAppliedMessage message)
        {
            // A null LicenseInfo in the message is treated as logged out.
            ViewModel.IsAuthentificated = message.LicenseInfo != null;

            if (ViewModel.IsAuthentificated)
            {
                this.LoginPopup.Visibility = Visibility.Hidden;
                this.LicensePopup.Visibility = Visibility.Visible;
            }
            else
            {
                LicensePopup.Visibility = Visibility.Hidden;
            }
        }

        private void LoginClick(object sender, RoutedEventArgs e)
        {
            this.LoginPopup.Visibility = Visibility.Visible;
        }

        private void RegisterClick(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo("https://www.vendor.example/register/"));
        }
    }
}
