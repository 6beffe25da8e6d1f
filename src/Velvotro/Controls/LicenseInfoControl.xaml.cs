/*
 * License details panel whose view model takes its license info from the license service on load,
 * and from each LicenseAppliedMessage after that. Its renew and upgrade links open in the default
 * browser with an analytics query string from app settings appended. Its logout button logs the
 * service out and then tells the host through the Logout event.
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
    /// Interaction logic for LicenseInfoControl.xaml
    /// </summary>
    public partial class LicenseInfoControl
    {
        private readonly ILicenseService _licenseService;
        private readonly IAnalyticsService _analyticsService;
        private string _analyticsQueryString;

        /// <summary>
        /// Raised with null event args after the service has been logged out; LicenseControl
        /// responds by hiding its license popup.
        /// </summary>
        public event EventHandler Logout;

        public LicenseInfoControl()
        {
            InitializeComponent();

            _licenseService = SimpleIoc.Default.GetInstance<ILicenseService>();
            _analyticsService = SimpleIoc.Default.GetInstance<IAnalyticsService>();

            ViewModel = new LicenseInfoViewModel();
        }

        public LicenseInfoViewModel ViewModel
        {
            get { return DataContext as LicenseInfoViewModel; }
            private set { DataContext = value; }
        }

        private string AnalyticsQueryString
        {
            get
            {
                // Cached only once it holds a non-empty value, so a missing setting is looked up
                // again on every click.
                if (string.IsNullOrEmpty(_analyticsQueryString))
                {
                    _analyticsQueryString = ConfigurationManager.AppSettings["AnalyticsQueryString"];
                }

                return _analyticsQueryString;
            }
        }

        private void RenewLink_Navigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // Works like the upgrade link but is tagged ClickedOnRenew and appended to the renew
            // link's NavigateUri.
            var uri = string.Concat(e.Uri, string.Format(AnalyticsQueryString, AnalyticsEventType.ClickedOnRenew));

            NavigateUri(uri);
        }

        private static void NavigateUri(string uri)
        {
            Process.Start(new ProcessStartInfo(uri));
        }

        private void LogoutClick(object sender, RoutedEventArgs e)
        {
            // The service is logged out before subscribers are notified, so handlers already see
            // the logged-out state.
            _licenseService.Logout();
            if (Logout != null)
            {
                Logout(this, null);
            }
        }

        private void Sync(object sender, RoutedEventArgs e)
        {
        }

        private void OnLoaded(object sender, EventArgs e)
        {
            Messenger.Default.Register<LicenseAppliedMessage>(this, AppliedLicense);

            // Sets the initial value on load; later changes arrive through AppliedLicense, which
            // may set null.
            ViewModel.LicenseInfo = _licenseService.UserLicenseInfo;
        }

        private void OnUnloaded(object sender, EventArgs e)
        {
            Messenger.Default.Unregister<LicenseAppliedMessage>(this);
        }

        private void AppliedLicense(LicenseAppliedMessage message)
        {
            ViewModel.LicenseInfo = message.LicenseInfo;
        }

        private void PaidLink_Navigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            var uri = string.Concat(e.Uri, string.Format(AnalyticsQueryString, AnalyticsEventType.ClickedOnIconMainUpgrade));

            NavigateUri(uri);
        }
    }
}
