/*
 * Holds the visibility and selected tab of the options panel. It listens for the same four sign-in
 * panel messages as Login2ViewModel and, on any of them, selects tab index 1. A request to show a
 * sign-in or account panel therefore also moves the options panel to that tab. HideOptionsCommand
 * only hides the panel; nothing here shows it.
 */
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using Velvotro.Messages;
using Velvotro.ViewModels.ExportMenu;

namespace Velvotro.ViewModels.OptionsPanel
{
    public class OptionsPanelViewModel : ViewModelBase
    {
        #region Fields

        private bool _isVisible;
        private int _selectedTab;

        #endregion Fields

        #region Properties

        public ICommand HideOptionsCommand { get; }

        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                _isVisible = value;
                RaisePropertyChanged(nameof(IsVisible));
            }
        }

        public int SelectedTab
        {
            get => _selectedTab;
            set
            {
                _selectedTab = value;
                RaisePropertyChanged(nameof(SelectedTab));
            }
        }

        #endregion Properties

        public OptionsPanelViewModel()
        {
            HideOptionsCommand = new RelayCommand(OnHideOptions);

            // All four handlers ignore the message and set the same tab. Setting it again when it
            // is already 1 still raises the change notification.
            Messenger.Default.Register<NeedToShowLogin>(this, s => SelectedTab = 1);
            Messenger.Default.Register<NeedToShowRegister>(this, s => SelectedTab = 1);
            Messenger.Default.Register<NeedToShowAuthentification>(this, s => SelectedTab = 1);
            Messenger.Default.Register<NeedToShowAccount>(this, s => SelectedTab = 1);
        }

        #region Methods

        private void OnHideOptions()
        {
            IsVisible = false;
        }

        public override void Cleanup()
        {
            // Removes the tab handlers registered in the constructor.
            Messenger.Default.Unregister<NeedToShowLogin>(this);
            Messenger.Default.Unregister<NeedToShowRegister>(this);
            Messenger.Default.Unregister<NeedToShowAuthentification>(this);
            Messenger.Default.Unregister<NeedToShowAccount>(this);

            base.Cleanup();
        }

        #endregion Methods
    }
}
