/*
 * Shows a one-time invitation to sign up or sign in so the user's data can be kept in the cloud. A
 * RegisterToStoreInCloudMessage opens it only for a signed-out user who has never been shown it,
 * and a persisted flag makes that hold across runs. The login and register commands hand off
 * through the messenger and hide the popup.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Velvotro.Core;
using Velvotro.Messages;
using Velvotro.Sync;

namespace Velvotro.ViewModels
{
    public class RegisterToStoreInCloudViewModel : ViewModelBase
    {
        #region Fields

        private SyncSettings _settings;

        #endregion Fields

        #region Properties

        public ICommand CloseCommand { get; }
        public ICommand RegisterCommand { get; }
        public ICommand LoginCommand { get; }
        private bool _isVisible;

        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                _isVisible = value;
                RaisePropertyChanged(nameof(IsVisible));
            }
        }

        #endregion Properties

        public RegisterToStoreInCloudViewModel()
        {
            CloseCommand   = new RelayCommand(OnCloseCommand);
            LoginCommand   = new RelayCommand(OnLoginCommand);
            RegisterCommand = new RelayCommand(OnRegisterCommand);
            Messenger.Default.Register<RegisterToStoreInCloudMessage>(this, OnMessage);
        }

        #region Methods

        private void OnMessage(RegisterToStoreInCloudMessage msg)
        {
            if (Icons8Core.IsAuthentificated)
                return;

            // Sync settings are loaded on first use and cached in _settings. Later messages
            // therefore see the flag set in memory even before the background save finishes.
            SyncSettings settings = _settings ?? (_settings = SettingsBase.Load<SyncSettings>());

            if (settings.IsLoginToSyncPopupShown)
                return;

            settings.IsLoginToSyncPopupShown = true;
            // Saving runs on a worker thread and is not awaited, so the popup opens immediately.
            Task.Run(() => settings.Save());

            IsVisible = true;
        }

        private void OnCloseCommand()
        {
            IsVisible = false;
        }

        private void OnLoginCommand()
        {
            Messenger.Default.Send(new NeedToShowLogin());
            IsVisible = false;
        }

        private void OnRegisterCommand()
        {
            Messenger.Default.Send(new NeedToShowRegister());
            IsVisible = false;
        }

        #endregion Methods
    }
}
