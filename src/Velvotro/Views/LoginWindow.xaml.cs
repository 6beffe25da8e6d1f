/*
 * Collects an email and password, hands them to the license service, and learns the outcome from
 * MVVM Light messenger messages rather than from a return value. Message handlers are registered
 * on Loaded and removed on Closed, so only an open window reacts. While a request is pending, the
 * inputs and the login button stay disabled. An applied license logs the sign-in to analytics and
 * closes the window, while a null license or either failure message re-enables the inputs.
 */
using System;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Velvotro.Interfaces;
using Velvotro.License;
using MahApps.Metro.Controls;

namespace Velvotro.Views
{
    /// <summary>
    ///     Interaction logic for LoginWindow.xaml
    /// </summary>
    public partial class LoginWindow : MetroWindow
    {
        private readonly ILicenseService _licenseService;
        private readonly IAnalyticsService _analyticsService;

        public LoginWindow(Window owner)
        {
            InitializeComponent();
            // Owner must be set for the CenterOwner startup location to place the window over it.
            Owner = owner;

            _licenseService = SimpleIoc.Default.GetInstance<ILicenseService>();
            _analyticsService = SimpleIoc.Default.GetInstance<IAnalyticsService>();
        }

        private void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            // Registering with this window as recipient lets Unregister(this) in OnWindowClosed
            // remove exactly these handlers; a request failure carries no text, so it passes null
            // to get the generic message. The service answers from a pool thread, so each handler
            // runs on the window's thread.
            Messenger.Default.Register<LicenseAppliedMessage>(this, msg => DispatcherHelper.CheckBeginInvokeOnUI(() => OnChangedLicenseMessage(msg.LicenseInfo)));
            Messenger.Default.Register<LicenseRequestFailedMessage>(this, msg => DispatcherHelper.CheckBeginInvokeOnUI(() => OnGotLicenseErrorMessage(null)));
            Messenger.Default.Register<LicenseResponceProcessingFailedMessage>(this, msg => DispatcherHelper.CheckBeginInvokeOnUI(() => OnGotLicenseErrorMessage(msg.Message)));
        }

        private void OnWindowClosed(object sender, EventArgs e)
        {
            Messenger.Default.Unregister<LicenseAppliedMessage>(this);
            Messenger.Default.Unregister<LicenseRequestFailedMessage>(this);
            Messenger.Default.Unregister<LicenseResponceProcessingFailedMessage>(this);
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Enter in the password box acts as a Login click, and marking it handled stops further
        /// processing of the key.
        /// </summary>
        private void OnPasswordBoxKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return)
                return;

            OnLoginButtonClick(sender, e);
            e.Handled = true;
        }

        private void OnLoginButtonClick(object sender, RoutedEventArgs e)
        {
            var email = EmailTextBox.Text;
            var password = PasswordTextBox.Password;

            // Email is checked before password and the first empty field gets focus; only the
            // email is trimmed, so the password is sent exactly as typed.
            if (string.IsNullOrEmpty(email))
            {
                MessageBox.Show("Please enter your Email", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                EmailTextBox.Focus();
                return;
            }

            if (string.IsNullOrEmpty(password))
            {
                MessageBox.Show("Please enter your Password", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                PasswordTextBox.Focus();
                return;
            }

            // The inputs stay disabled until a license message arrives, which prevents a second
            // request while one is pending.
            EmailTextBox.IsEnabled = PasswordTextBox.IsEnabled = LoginButton.IsEnabled = false;
            _licenseService.SendLoginRequest(email.Trim(), password);
        }

        private void OnChangedLicenseMessage(UserLicenseInfo licenseInfo)
        {
            // A null license means the login produced no license, so the form is reopened with the
            // password cleared for another try.
            if (licenseInfo == null)
            {
                EmailTextBox.IsEnabled = PasswordTextBox.IsEnabled = LoginButton.IsEnabled = true;
                PasswordTextBox.Password = null;
            }
            else
            {
                _analyticsService.UserLoggedIn();
                Close();
            }
        }

        private void OnGotLicenseErrorMessage(string message)
        {
            // Null or empty text, as sent for LicenseRequestFailedMessage, shows the generic text,
            // while a processing failure shows its own message.
            MessageBox.Show(string.IsNullOrEmpty(message)
                ? "The server responded something we can't quite get. Is it there a browser authorization in your Wi-Fi network?"
                : message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);

            EmailTextBox.IsEnabled = PasswordTextBox.IsEnabled = LoginButton.IsEnabled = true;
            PasswordTextBox.Focus();
        }
    }
}
