/*
 * Exposes user preferences for two-way binding and applies each one as it changes. Most setters
 * write the value into the shared ISettingsService, raise the change and save at once.
 * ShowInTaskbar and TopMost also push the value onto the main window. AutoRun goes through the
 * per-user Windows Run registry key, and dark mode is requested through a color-change message
 * instead of being stored here.
 */
using System;
using System.Reflection;
using System.Windows.Input;
using System.Windows.Media;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Win32;
using Velvotro.Core;
using Velvotro.Core.Interfaces;
using Velvotro.Messages;

namespace Velvotro.ViewModels
{
    public class SettingsViewModel : ViewModelBase
    {
        #region Fields

        private readonly ISettingsService _settings;

        #endregion Fields

        #region Properties

        public ICommand ShowSvgPopupCommand { get; }
        private bool _isSvgPopupOpen;

        public bool IsSvgPopupOpen
        {
            get => _isSvgPopupOpen;
            set
            {
                _isSvgPopupOpen = value;
                RaisePropertyChanged(nameof(IsSvgPopupOpen));
            }
        }
        /// <summary>
        /// True sends RGB 255,255,255 and false sends RGB 0,0,0 in RequestColorChangeMessage. The
        /// setter never writes _settings; the getter reads IsDarkModeWasEnabled back.
        /// </summary>
        public bool DarkMode
        {
            get => _settings.IsDarkModeWasEnabled;
            set
            {
                byte channel = value ? byte.MaxValue : byte.MinValue;
                Messenger.Default.Send(new RequestColorChangeMessage(Color.FromRgb(channel, channel, channel)));
                RaisePropertyChanged(nameof(DarkMode));
            }
        }

        public bool IsSyncEnabled
        {
            get => _settings.IsSyncEnabled;
            set
            {
                _settings.IsSyncEnabled = value;
                RaisePropertyChanged(nameof(IsSyncEnabled));
                _settings.Save();
            }
        }

        public bool AutoRun
        {
            get => _settings.AutoRun;
            set
            {
                // SetAutoRunSetting updates _settings.AutoRun only when the registry write
                // succeeds. If the Run key is missing or the write throws, the stored value stays,
                // and the change notification makes the binding read that old value back.
                SetAutoRunSetting(value);
                RaisePropertyChanged(nameof(AutoRun));
                _settings.Save();
            }
        }

        public bool ShowInTaskbar
        {
            get => _settings.ShowInTaskbar;
            set
            {
                // The chained assignment stores the value in settings and applies the same value
                // to the main window, which must already exist at this point.
                System.Windows.Application.Current.MainWindow.ShowInTaskbar
                    = _settings.ShowInTaskbar
                    = value;
                RaisePropertyChanged(nameof(ShowInTaskbar));
                _settings.Save();
            }
        }

        public bool TopMost
        {
            get => _settings.TopMost;
            set
            {
                System.Windows.Application.Current.MainWindow.Topmost
                    = _settings.TopMost
                    = value;
                RaisePropertyChanged(nameof(TopMost));
                _settings.Save();
            }
        }

        public bool SimplifiedSvg
        {
            get => _settings.SimplifiedSvg;
            set
            {
                _settings.SimplifiedSvg = value;
                RaisePropertyChanged(nameof(SimplifiedSvg));
                _settings.Save();
            }
        }

        #endregion Properties

        public SettingsViewModel()
        {
            _settings = SimpleIoc.Default.GetInstance<ISettingsService>();

            ShowSvgPopupCommand = new RelayCommand(OnShowSvgPopup);
        }

        #region Methods

        private void OnShowSvgPopup()
        {
            IsSvgPopupOpen = true;
        }

        private void SetAutoRunSetting(bool turnOn)
        {
            try
            {
                // The key is opened writable under the current user. A missing key returns null,
                // and the method then returns without changing AutoRun.
                using (RegistryKey rk = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true))
                {
                    if (rk == null)
                        return;

                    if (turnOn)
                    {
                        // The value holds the executing assembly's local file path wrapped in
                        // quotes, so a path that contains spaces stays a single entry.
                        rk.SetValue("Pichon", "\"" + new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath + "\"");
                        _settings.AutoRun = true;
                    }
                    else
                    {
                        // DeleteValue throws on an absent name, so the value is checked first.
                        // Turning autorun off when it was never set still clears the setting.
                        if (rk.GetValue("Pichon") != null)
                            rk.DeleteValue("Pichon");

                        _settings.AutoRun = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, leaving _settings.AutoRun as it was.
                Icons8Core.Log.Error(ex, $"Failed to set autorun setting value to '{turnOn}'");
            }
        }

        #endregion Methods
    }
}
