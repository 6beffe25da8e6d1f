/*
 * The view models of the screens the sign-in area (Login2Control) switches between; each picks
 * its screen through a DataTemplate. The screens themselves talk to ILicenseService.
 */
using GalaSoft.MvvmLight;

namespace Velvotro.ViewModels
{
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
