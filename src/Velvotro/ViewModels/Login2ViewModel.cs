/*
 * Holds whichever panel view model the sign-in area shows and swaps it when the messenger asks for
 * another one. The constructor registers for the four show-panel messages and then picks a
 * starting panel. Each handler builds a fresh view model rather than reusing one, so the previous
 * panel's state is dropped. Cleanup removes the four registrations.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using Velvotro.Core;
using Velvotro.Messages;

namespace Velvotro.ViewModels
{
    public class Login2ViewModel : ViewModelBase
    {
        #region Properties

        private ViewModelBase _currentViewModel;

        public ViewModelBase CurrentViewModel
        {
            get => _currentViewModel;
            set
            {
                _currentViewModel = value;
                RaisePropertyChanged(nameof(CurrentViewModel));
            }
        }

        #endregion Properties

        public Login2ViewModel()
        {
            Messenger.Default.Register<NeedToShowLogin>(this, ToLogin);
            Messenger.Default.Register<NeedToShowRegister>(this, ToRegister);
            Messenger.Default.Register<NeedToShowAuthentification>(this, ToAuthentification);
            Messenger.Default.Register<NeedToShowAccount>(this, ToAccount);

            // The starting panel depends only on the sign-in state at construction: signed-in
            // users get LicensePanelViewModel, everyone else gets AuthorizationViewModel. The
            // handlers ignore their argument, so passing null is fine.
            if (Icons8Core.IsAuthentificated)
                ToAccount(null);
            else
                ToAuthentification(null);
        }

        public override void Cleanup()
        {
            // Drops all four registrations so the default messenger stops calling back into this
            // instance.
            Messenger.Default.Unregister<NeedToShowLogin>(this);
            Messenger.Default.Unregister<NeedToShowRegister>(this);
            Messenger.Default.Unregister<NeedToShowAuthentification>(this);
            Messenger.Default.Unregister<NeedToShowAccount>(this);

            base.Cleanup();
        }

        #region Methods

        public void ToAuthentification(NeedToShowAuthentification obj)
        {
            CurrentViewModel = new AuthorizationViewModel();
        }

        public void ToAccount(NeedToShowAccount obj)
        {
            CurrentViewModel = new LicensePanelViewModel();
        }

        public void ToLogin(NeedToShowLogin obj)
        {
            CurrentViewModel = new LoginFormViewModel();
        }

        public void ToRegister(NeedToShowRegister obj)
        {
            CurrentViewModel = new RegisterFormViewModel();
        }

        #endregion Methods
    }
}
