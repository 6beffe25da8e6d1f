/*
 * Login form that sends the entered email and password to the license service and reacts to the
 * service's applied or failed messages. On success it clears the password and refreshes the form
 * from the service's license info; on failure it shows the message text. The view model holds the
 * processing and failure messages, and these are cleared whenever the user edits either field.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Velvotro.Interfaces;
using Velvotro.License;
using Velvotro.ViewModels;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;

namespace Velvotro.Controls
{
    /// <summary>
    /// Interaction logic for LoginControl.xaml
    /// </summary>
    public partial class LoginControl : System.Windows.Controls.UserControl
    {
        private readonly ILicenseService _licenseService;

        public LoginControl()
        {
            InitializeComponent();

            ViewModel = new LoginViewModel();
            _licenseService = SimpleIoc.Default.GetInstance<ILicenseService>();
        }

        public LoginViewModel ViewModel
        {
            get { return DataContext as LoginViewModel; }
            private set { DataContext = value; }
        }

        private void OnLoaded(object sender, EventArgs e)
        {
            Messenger.Default.Register<LicenseAppliedMessage>(this, SuccessLogin);
            Messenger.Default.Register<LicenseResponceProcessingFailedMessage>(this, LoginFailed);

            UpdateState();
        }

        private void OnUnloaded(object sender, EventArgs e)
        {
            Messenger.Default.Unregister<LicenseAppliedMessage>(this);
            Messenger.Default.Unregister<LicenseResponceProcessingFailedMessage>(this);
        }

        /// <summary>
        /// Runs for any LicenseAppliedMessage, not only for replies to this form's own request.
        /// </summary>
        private void SuccessLogin(LicenseAppliedMessage message)
        {
            PasswordTextBox.Clear();

            UpdateState();
        }

        private void LoginFailed(LicenseResponceProcessingFailedMessage message)
        {
            // Earlier messages, such as the processing text, are cleared before the failure text
            // is set.
            ViewModel.ResetMessages();
            ViewModel.FailureMessage = message.Message;
        }

        private void UpdateState()
        {
            ViewModel.ResetMessages();

            // IsDefault decides which button Enter activates: the Close button when logged in, and
            // the Login button otherwise.
            if (_licenseService.UserLicenseInfo != null)
            {
                var email = _licenseService.UserLicenseInfo.UserEmail;

                ViewModel.Login(email);
                LogoutButton.IsDefault = true;
            }
            else
            {
                ViewModel.Logout();
                LoginButton.IsDefault = true;
            }
        }

        private void LoginClick(object sender, RoutedEventArgs e)
        {
            Login();
        }

        private void Login()
        {
            ViewModel.ProcessingMessage = "Login you in...";

            var email = EmailTextBox.Text;
            var password = PasswordTextBox.SecurePassword.SecureStringToString();

            // Background priority is below rendering, so the processing message is drawn before
            // the request runs; the request itself still runs on the UI thread.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,GetLoginAction(email, password));
        }

        private Action GetLoginAction(string email, string password)
        {
            // The email and password are captured when Login is called, so later edits to the
            // fields do not change the queued request.
            return () => _licenseService.SendLoginRequest(email, password);
        }

        private void CloseClick(object sender, RoutedEventArgs e)
        {
            // LicenseControl handles this by hiding its login popup; null event args are passed.
            if (Closed != null)
            {
                Closed(this, null);
            }
        }

        private void EmailTextBox_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            ViewModel.ResetMessages();
        }

        private void PasswordTextBox_OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            ViewModel.ResetMessages();
        }

        private void PasswordTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Pressing Enter in the password box submits the form without clicking Login.
            if (e.Key == Key.Return)
            {
                Login();
            }
        }

        public event EventHandler Closed;
    }
}
