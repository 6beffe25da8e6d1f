/*
 * Sign-up form built like the log-in form. It checks the email and password, sends a register
 * request to the license service on a worker thread, and waits for the license messages. Success
 * asks for the account screen, and failure re-enables the form with the error in red. The "Show"
 * toggle swaps the PasswordBox for a TextBox that holds the same text. Message registration is
 * tied to Loaded and Unloaded.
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
    public partial class RegisterControl
    {
        private readonly ILicenseService _licenseService;

        public RegisterControl()
        {
            InitializeComponent();

            _licenseService = SimpleIoc.Default.GetInstance<ILicenseService>();

            // Extra Loaded handler beside the XAML one; both run on load, one setting focus and
            // one registering the messages.
            Loaded += RegisterControl_Loaded;
        }

        private void RegisterControl_Loaded(object sender, RoutedEventArgs e)
        {
            Email.Focus();
        }

        private void Register_Click(object sender, RoutedEventArgs e)
        {
            DoRegister();
        }

        /// <summary>
        /// Runs on the button and on Enter in either password box. A blank or regex-failing email
        /// focuses Email, and a blank password focuses whichever password box is visible; either
        /// way nothing is sent.
        /// </summary>
        private async void DoRegister()
        {
            var email = Email.Text;
            var pass = Password.Password;

            if (string.IsNullOrWhiteSpace(email) || !EmailValidation.BuildRegex().IsMatch(email))
            {
                Email.Focus();
                return;
            }

            if (string.IsNullOrWhiteSpace(pass))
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

            // The form stays disabled until a failure message re-enables it; success moves to
            // another screen.
            Disable(true);

            // Runs on a worker thread so the window stays responsive; the outcome comes back only
            // as LicenseAppliedMessage or a failure message.
            await Task.Run(() => { _licenseService.SendRegisterRequest("", email, pass); });
        }

        private void Disable(bool value)
        {
            // Inverted so that Disable(true) turns the controls off and Disable(false) turns them
            // back on.
            value = !value;

            Email.IsEnabled = value;
            Password.IsEnabled = value;
            Register.IsEnabled = value;
            Cancel.IsEnabled = value;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Send(new NeedToShowAuthentification());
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
            // The message can arrive off the UI thread, so the controls are changed through the
            // dispatcher. Unlike log-in, focus is not moved afterwards.
            DispatcherHelper.RunAsync(() =>
            {
                Disable(false);
                Title.Text = message.Message + " :(";
                Title.Foreground = Brushes.Red;
            });
        }

        private void LicenseApplied(LicenseAppliedMessage message)
        {
            // The screen change is also sent from the dispatcher.
            DispatcherHelper.RunAsync(() => { Messenger.Default.Send(new NeedToShowAccount()); });
        }

        private void Password_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter || e.Key == Key.Return)
            {
                // Marked handled so Enter stops here after starting the sign-up.
                DoRegister();
                e.Handled = true;
            }
        }

        private void Password_OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            // The placeholder shows only while the password is empty.
            EnterPassword.Visibility = Password.Password.Length == 0 ? Visibility.Visible : Visibility.Collapsed;
            // The check keeps the two boxes from updating each other in an endless loop of change
            // events.
            if (PasswordRevealed.Text != Password.Password) PasswordRevealed.Text = Password.Password;
        }

        private void OnShowPasswordClick(object sender, MouseButtonEventArgs e)
        {
            if (Password.IsVisible)
            {
                Password.Visibility = Visibility.Hidden;
                PasswordRevealed.Visibility = Visibility.Visible;
                // Puts the caret after the last character of the revealed text.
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
            // Copies the revealed text back into the PasswordBox, which DoRegister reads from.
            if (PasswordRevealed.Text != Password.Password) Password.Password = PasswordRevealed.Text;
        }
    }
}
