/*
 * Shows the external sign-in buttons and switches to the account view once a license arrives.
 * While the control is loaded, it listens on the default Messenger for LicenseAppliedMessage. It
 * answers that message by sending NeedToShowAccount on the UI thread. Each button handler disables
 * the whole ExternalAuth panel, starts authorization through the ILicenseService resolved from
 * SimpleIoc, waits one second and enables the panel again.
 */
using GalaSoft.MvvmLight.Threading;
using Velvotro.Core.Utils;
using GalaSoft.MvvmLight.Ioc;
using Velvotro.Core.Interfaces;
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Messaging;
using Velvotro.Core.Messages;
using Velvotro.Messages;
using Resources = Velvotro.Core.Properties.Resources;
using System.Threading.Tasks;

namespace Velvotro.Controls.Login
{
    /// <summary>
    /// Interaction logic for AuthentificationControl.xaml
    /// </summary>
    public partial class AuthentificationControl : Grid
    {
        public AuthentificationControl()
        {
            InitializeComponent();
        }
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Pairs with the registration in UserControl_Loaded, so an unloaded control stops
            // receiving license messages; loading it again registers it again.
            Messenger.Default.Unregister<LicenseAppliedMessage>(this);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Register<LicenseAppliedMessage>(this, this.LicenseApplied);

        }
        private void LicenseApplied(LicenseAppliedMessage message)
        {
            // Messenger calls this handler on the sender's thread, so the account switch is queued
            // onto the UI dispatcher.
            DispatcherHelper.RunAsync(()=>
            {
                Messenger.Default.Send(new NeedToShowAccount());
            });
        }

        private async void MicrosoftClick(object sender, RoutedEventArgs e)
        {
            ExternalAuth.IsEnabled = false;
            // The panel stays disabled until the Microsoft authorization task completes, plus one
            // more second.
            await SimpleIoc.Default.GetInstance<ILicenseService>().AuthorizeWithMicrosoft();
            await Task.Delay(1000);
            ExternalAuth.IsEnabled = true;
        }

        private async void FacebookClick(object sender, RoutedEventArgs e)
        {
            ExternalAuth.IsEnabled = false;
            // This call's result is not awaited, as with Google and GitHub, so the panel comes
            // back one second after the call returns.
            SimpleIoc.Default.GetInstance<ILicenseService>().AuthorizeWithFacebook();
            await Task.Delay(1000);
            ExternalAuth.IsEnabled = true;
        }

        private async void GoogleClick(object sender, RoutedEventArgs e)
        {
            ExternalAuth.IsEnabled = false;
            SimpleIoc.Default.GetInstance<ILicenseService>().AuthorizeWithGoogle();
            await Task.Delay(1000);
            ExternalAuth.IsEnabled = true;
        }

        private async void GitHubClick(object sender, RoutedEventArgs e)
        {
            ExternalAuth.IsEnabled = false;
            SimpleIoc.Default.GetInstance<ILicenseService>().AuthorizeWithGitHub();
            await Task.Delay(1000);
            ExternalAuth.IsEnabled = true;
        }

    }
}
