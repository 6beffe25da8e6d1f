/*
 * Log-in form that checks the email and password, sends them to the license service on a worker
 * thread, and learns the outcome from messenger messages. A success message asks the app for the
 * account screen; a failure message re-enables the form and shows the error in red in the title. A
 * hidden TextBox mirrors the PasswordBox so the "Show" toggle can reveal the password, and both
 * keep the gray placeholder in step. Message registration lives between Loaded and Unloaded.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Velvotro.Core;
using Velvotro.Interfaces;
using Velvotro.License;
using Velvotro.Messages.Authorization;
using Velvotro.Utils;

namespace Velvotro.Controls.Login
{
    /// <summary>
    ///   Логика взаимодействия для LoginControl.xaml
    /// </summary>
    public partial class LoginControl
    {
        private readonly ILicenseService _licenseService;

        public LoginControl()
        {
            InitializeComponent();

            _licenseService = SimpleIoc.Default.GetInstance<ILicenseService>();

            // A second Loaded handler on top of the one wired in XAML; both run, so loading
            // focuses the email box and registers the messages.
            Loaded += LoginControl_Loaded;
        }

        private void LoginControl_Loaded(object sender, RoutedEventArgs e)
        {
            Email.Focus();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Send(new NeedToShowAuthentification());
        }

        private void Login_Click(object sender, RoutedEventArgs e)
        {
            DoLogin();
        }

        /// <summary>
        /// Called from the button and from Enter in either password box. It returns without sending
        /// when the email is blank or fails the email regex (focus goes to Email), or when the
        /// password is blank (focus goes to whichever password box is on screen).
        /// </summary>
        private async void DoLogin()
        {
            var email = Email.Text;
            var password = Password.Password;

            if (string.IsNullOrWhiteSpace(email) || !EmailValidation.BuildRegex().IsMatch(email))
            {
                Email.Focus();
                return;
            }

            if (string.IsNullOrWhiteSpace(password))
            {
                if (Password.IsVisible)
                {
                    Password.Focus();
                }
                else
                {
                    PasswordRevealed.Focus();
                }

                return;
            }

            // The form stays disabled after sending; only LoginFailed turns it back on, and
            // success replaces the screen instead.
            Disable(true);

            // The request runs off the UI thread so the window stays responsive. Its result is not
            // read here; it comes back through LicenseAppliedMessage or a failure message.
            await Task.Run(() => { _licenseService.SendLoginRequest(email, password); });
        }

        private void Disable(bool value)
        {
            // The flag is inverted, so Disable(true) sets IsEnabled to false on each control and
            // Disable(false) sets it back to true.
            value = !value;

            Email.IsEnabled = value;
            Password.IsEnabled = value;
            Login.IsEnabled = value;
            Cancel.IsEnabled = value;
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Unregister<LicenseAppliedMessage>(this);
            Messenger.Default.Unregister<LicenseResponceProcessingFailedMessage>(this);
            Messenger.Default.Unregister<LicenseRequestFailedMessage>(this);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Register<LicenseAppliedMessage>(this, LicenseApplied);
            Messenger.Default.Register<LicenseResponceProcessingFailedMessage>(this, LoginFailed);
            // A request that could not be sent carries no text.
            Messenger.Default.Register<LicenseRequestFailedMessage>(this, m => LoginFailed(new LicenseResponceProcessingFailedMessage()));
        }

        private void LoginFailed(LicenseResponceProcessingFailedMessage message)
        {
            // The failure message may arrive on the worker thread that sent the request, so the UI
            // changes are marshalled to the dispatcher.
            DispatcherHelper.RunAsync(() =>
            {
                Disable(false);
                Title.Text = message.Message + " :(";
                Title.Foreground = Brushes.Red;
                Password.Focus();
            });
        }

        private void LicenseApplied(LicenseAppliedMessage message)
        {
            // Switching screens is done on the dispatcher as well, because the message may come
            // from the worker thread.
            DispatcherHelper.RunAsync(() => { Messenger.Default.Send(new NeedToShowAccount()); });
        }

        private void Password_KeyDown(object sender, KeyEventArgs e)
        {
            // Handled is set so the Enter key does not travel further once it has started a login.
            if (e.Key == Key.Enter || e.Key == Key.Return)
            {
                DoLogin();
                e.Handled = true;
            }
        }

        private void Password_OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            // The placeholder shows only while the password is empty; it sits above the boxes with
            // hit testing off, so clicks still reach them.
            EnterPassword.Visibility = Password.Password.Length == 0 ? Visibility.Visible : Visibility.Collapsed;
            // The inequality check stops the two boxes from updating each other forever, since
            // setting one raises the other's change event, which then finds the texts equal and
            // stops.
            if (PasswordRevealed.Text != Password.Password) PasswordRevealed.Text = Password.Password;
        }

        private void OnShowPasswordClick(object sender, MouseButtonEventArgs e)
        {
            if (Password.IsVisible)
            {
                Password.Visibility = Visibility.Hidden;
                PasswordRevealed.Visibility = Visibility.Visible;
                // The caret is put at the end of the revealed text so typing continues where it
                // left off.
                PasswordRevealed.SelectionStart = PasswordRevealed.Text.Length;
                PasswordRevealed.Focus();
            }
            else
            {
                Password.Visibility = Visibility.Visible;
                PasswordRevealed.Visibility = Visibility.Hidden;
                Password.Focus();
            }
        }

        private void OnPasswordTextChanged(object sender, TextChangedEventArgs e)
        {
            EnterPassword.Visibility = PasswordRevealed.Text.Length == 0 ? Visibility.Visible : Visibility.Collapsed;
            // Mirrors text typed in the revealed box back into the PasswordBox, which DoLogin
            // reads from; the same check breaks the loop.
            if (PasswordRevealed.Text != Password.Password) Password.Password = PasswordRevealed.Text;
        }
    }
}
