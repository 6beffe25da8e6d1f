/*
 * Chooses which authorization screen to show by replacing its DataContext with a fresh view model
 * for login, registration, the authentication choice or the account panel; a DataTemplate per view
 * model shows its screen, and the choice's buttons lead to login and registration. Each switch is
 * triggered by its own messenger message. On load it registers for those messages. If no
 * DataContext is set yet, it picks the account panel when the license service holds user license
 * info, and the authentication screen otherwise.
 */
using System.Windows;
using System.Windows.Controls;
using Velvotro.Interfaces;
using Velvotro.Messages.Authorization;
using Velvotro.ViewModels;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;

namespace Velvotro.Controls
{
    /// <summary>
    /// Interaction logic for Login2Control.xaml
    /// </summary>
    public partial class Login2Control : UserControl
    {
        private readonly ILicenseService _licenseService;

        public Login2Control()
        {
            InitializeComponent();

            _licenseService = SimpleIoc.Default.GetInstance<ILicenseService>();
        }

        private void ControlUnloaded(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Unregister<NeedToShowLogin>(this);
            Messenger.Default.Unregister<NeedToShowRegister>(this);
            Messenger.Default.Unregister<NeedToShowAuthentification>(this);
            Messenger.Default.Unregister<NeedToShowAccount>(this);
        }

        private void ControlLoaded(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Register<NeedToShowLogin>(this, ToLogin);
            Messenger.Default.Register<NeedToShowRegister>(this, ToRegister);
            Messenger.Default.Register<NeedToShowAuthentification>(this, ToAuthentification);
            Messenger.Default.Register<NeedToShowAccount>(this, ToAccount);

            // DataContext can also be inherited from a parent element, in which case no initial
            // screen is chosen here; on reload an existing view model is kept.
            if (DataContext == null)
            {
                if (_licenseService.UserLicenseInfo != null)
                {
                    ToAccount(null);
                }
                else
                {
                    ToAuthentification(null);
                }
            }
        }

        public void ToAuthentification(NeedToShowAuthentification message)
        {
            // The message argument is not read, so passing null, as ControlLoaded does, works;
            // each switch creates a new view model and drops the previous screen's state.
            DataContext = new AuthorizationViewModel();
        }

        public void ToAccount(NeedToShowAccount message)
        {
            DataContext = new LicensePanelViewModel();
        }

        public void ToLogin(NeedToShowLogin message)
        {
            DataContext = new LoginFormViewModel();
        }

        public void ToRegister(NeedToShowRegister message)
        {
            DataContext = new RegisterFormViewModel();
        }

        private void OnLoginClick(object sender, RoutedEventArgs e)
        {
            ToLogin(null);
        }

        private void OnRegisterClick(object sender, RoutedEventArgs e)
        {
            ToRegister(null);
        }
    }
}
