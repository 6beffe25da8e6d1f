/*
 * The view models of the account screens, with the members those screens call: the account panel
 * (LicenseControl, LicenseInfoControl, LoginControl) and the screens the sign-in area
 * (Login2Control) switches between. The screens themselves talk to ILicenseService.
 */
using GalaSoft.MvvmLight;
using Velvotro.Interfaces;

namespace Velvotro.ViewModels
{
    public class LicenseViewModel : ViewModelBase
    {
        private bool _isAuthentificated;

        public bool IsAuthentificated
        {
            get { return _isAuthentificated; }
            set { Set(ref _isAuthentificated, value); }
        }
    }

    public class LicenseInfoViewModel : ViewModelBase
    {
        private UserLicenseInfo _licenseInfo;

        public UserLicenseInfo LicenseInfo
        {
            get { return _licenseInfo; }
            set { Set(ref _licenseInfo, value); }
        }
    }

    public class LoginViewModel : ViewModelBase
    {
        private string _processingMessage;
        private string _failureMessage;
        private string _email;

        public string ProcessingMessage
        {
            get { return _processingMessage; }
            set { Set(ref _processingMessage, value); }
        }

        public string FailureMessage
        {
            get { return _failureMessage; }
            set { Set(ref _failureMessage, value); }
        }

        /// <summary>
        /// The signed-in user's email; null when signed out.
        /// </summary>
        public string Email
        {
            get { return _email; }
            private set { Set(ref _email, value); }
        }

        public void ResetMessages()
        {
            ProcessingMessage = null;
            FailureMessage = null;
        }

        public void Login(string email)
        {
            Email = email;
        }

        public void Logout()
        {
            Email = null;
        }
    }

    /// <summary>
    /// The sign-in choice shown to a signed-out user.
    /// </summary>
    public class AuthorizationViewModel : ViewModelBase
    {
    }

    /// <summary>
    /// The signed-in user's account (Controls/Login/LicenseControl).
    /// </summary>
    public class LicensePanelViewModel : ViewModelBase
    {
    }

    /// <summary>
    /// The sign-in form (Controls/Login/LoginControl).
    /// </summary>
    public class LoginFormViewModel : ViewModelBase
    {
    }

    /// <summary>
    /// The registration form (Controls/Login/RegisterControl).
    /// </summary>
    public class RegisterFormViewModel : ViewModelBase
    {
    }
}
