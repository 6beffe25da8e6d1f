/*
 * Shows the signed-in user's email and plan, and offers logout and upgrade. On load it registers
 * for LicenseAppliedMessage and fills the labels, and on each later license change it fills them
 * again until unload drops the registration. Logout and the login prompts are not handled here;
 * they go out as messenger requests for another part of the app to show the matching screen.
 */
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Velvotro.Core;
using Velvotro.Interfaces;
using Velvotro.License;
using Velvotro.Messages.Authorization;

namespace Velvotro.Controls.Login
{
    /// <summary>
    ///   Логика взаимодействия для LicenseControl.xaml
    /// </summary>
    public partial class LicenseControl : Grid
    {
        /// <summary>
        /// Taken from the SimpleIoc container once, at construction, and kept for the control's
        /// life.
        /// </summary>
        private readonly ILicenseService _licenseService;

        public LicenseControl()
        {
            InitializeComponent();
            _licenseService = SimpleIoc.Default.GetInstance<ILicenseService>();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Pairs with the registration in UserControl_Loaded so the default messenger does not
            // keep calling into a control that is off screen.
            Messenger.Default.Unregister<LicenseAppliedMessage>(this);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Registered before SetValues runs, so a license applied from now on also refreshes
            // the labels.
            Messenger.Default.Register<LicenseAppliedMessage>(this, LicenseApplied);

            SetValues();
        }

        private void SetValues()
        {
            // With no license info the authentication screen is requested, but the method goes on,
            // and the null-conditional reads below leave Email empty and show "Free plan".
            if (_licenseService.UserLicenseInfo == null)
            {
                Messenger.Default.Send(new NeedToShowAuthentification());
            }

            Email.Text = _licenseService.UserLicenseInfo?.UserEmail;

            Plan.Text = _licenseService.UserLicenseInfo?.ProductName ?? "Free plan";
        }

        private void LicenseApplied(LicenseAppliedMessage message)
        {
            // The service may send from a pool thread; the labels change on the UI thread.
            DispatcherHelper.CheckBeginInvokeOnUI(SetValues);
        }

        private void Logout_Click(object sender, RoutedEventArgs e)
        {
            _licenseService.Logout();
            Messenger.Default.Send(new NeedToShowAuthentification());
        }

        private void Upgrade_Click(object sender, RoutedEventArgs e)
        {
            // The paid-license page opens with a query for this click's analytics event, and a
            // login request follows only for anonymous users.
            Icons8Core.NavigatePath(Icons8Core.Urls.PaidLicense + SimpleIoc.Default.GetInstance<IAnalyticsService>().GetAnalyticsParameters(AnalyticsEventType.ClickedUpgradeLink));

            if (!Icons8Core.IsAuthentificated)
            {
                Messenger.Default.Send(new NeedToShowLogin());
            }
        }
    }
}
