/*
 * Runs the settings dialog for the main window. The constructor copies stored settings into the
 * checkboxes. OK writes the taskbar, autorun, topmost and sync choices to the settings service and
 * the owner window, then saves. The simplified-SVG box saves as soon as it is toggled, whether or
 * not OK is pressed. The account tab shows the license read on load and is refreshed by
 * LicenseAppliedMessage, which the window listens for only between Loaded and Closed. Link clicks
 * open the browser with an analytics query appended.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Navigation;
using Velvotro.Core;
using Velvotro.Interfaces;
using Velvotro.License;
using Velvotro.Messages;
using Velvotro.Messages.Authorization;
using Microsoft.Win32;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;

namespace Velvotro.Views
{
    /// <summary>
    /// Interaction logic for OptionsWindow.xaml
    /// </summary>
    public partial class OptionsWindow
    {
        private readonly ILicenseService _licenseService;
        private readonly IAnalyticsService _analyticsService;
        private readonly ISettingsService _settingsService;
        private static readonly NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Cached copy of the "AnalyticsQueryString" app setting. It is a format string whose {0}
        /// receives an AnalyticsEventType value.
        /// </summary>
        private string _analyticsQueryString;
        private string AnalyticsQueryString
        {
            get
            {
                // A missing or empty setting is read again on every access, because only a
                // non-empty value stays cached.
                if (string.IsNullOrEmpty(_analyticsQueryString))
                {
                    _analyticsQueryString = System.Configuration.ConfigurationManager.AppSettings["AnalyticsQueryString"];
                }
                return _analyticsQueryString;
            }
        }

        public OptionsWindow()
        {
            InitializeComponent();

            _licenseService = SimpleIoc.Default.GetInstance<ILicenseService>();
            _analyticsService = SimpleIoc.Default.GetInstance<IAnalyticsService>();
            _settingsService = SimpleIoc.Default.GetInstance<ISettingsService>();

            // Setting IsChecked here raises Checked for the simplified-SVG box when its stored
            // value is true. Its handler then saves that value once while the window is being
            // built.
            ShowInTaskbarCheckbox.IsChecked = _settingsService.ShowInTaskbar;
            AutoRunSettingCheckbox.IsChecked = _settingsService.AutoRun;
            AllwaysOnTopCheckbox.IsChecked = _settingsService.AllwaysOnTop;
            EnableSyncCheckbox.IsChecked = _settingsService.EnableSynchronization;
            SimplifiedSvgCheckbox.IsChecked = _settingsService.SimplifiedSvg;

            // The app setting must be "True" or "False" in any case. If it is missing or holds any
            // other text, bool.Parse throws and the window cannot be constructed.
            var isSyncEnabled = bool.Parse(System.Configuration.ConfigurationManager.AppSettings["IsSyncEnabled"]);
            // Only the checkbox's enabled state depends on this flag. The stored sync value is
            // still shown, and it is applied on OK.
            EnableSyncCheckbox.IsEnabled = isSyncEnabled;

        }


        private void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            // Registering on Loaded pairs with the Unregister in OnWindowClosed, so license
            // changes reach this window only while it is open. The service may send from a pool
            // thread, so the handler runs on the window's thread.
            Messenger.Default.Register<LicenseAppliedMessage>(this, msg => DispatcherHelper.CheckBeginInvokeOnUI(() => OnChangedLicenseMessage(msg.LicenseInfo)));

            UserLicenseInfo licenseInfo = _licenseService.UserLicenseInfo;
            // With no license, the XAML defaults stay in place: the user info panel is collapsed,
            // the info text shows and the checkbox is unchecked.
            if (licenseInfo == null)
            {
                return;
            }

            PaidAccountInfoTextBlock.Visibility = Visibility.Collapsed;
            PaidAccountCheckbox.IsChecked = true;
            FillUserInfo(licenseInfo);
            UserInfoGrid.Visibility = Visibility.Visible;
        }

        private void OnWindowClosed(object sender, EventArgs e)
        {
            Messenger.Default.Unregister<LicenseAppliedMessage>(this);
        }

        /// <summary>
        /// Shows the account as paid when any product field is non-empty or Expires differs from
        /// DateTime.MinValue; otherwise it shows the free plan. Example: name "Pro", cost "29" and
        /// currency "USD" give the plan text "Pro, 29 USD".
        /// </summary>
        private void FillUserInfo(UserLicenseInfo licenseInfo)
        {
            UserEmailTextBlock.Text = licenseInfo.UserEmail;

            if (!string.IsNullOrEmpty(licenseInfo.ProductName)
                || !string.IsNullOrEmpty(licenseInfo.ProductCost)
                || !string.IsNullOrEmpty(licenseInfo.ProductCurrency)
                || licenseInfo.Expires != DateTime.MinValue) //if account is paid
            {
                UserPlanTextBlock.Text = $"{licenseInfo.ProductName}, {licenseInfo.ProductCost} {licenseInfo.ProductCurrency}";
                // The "dd MMMM yyyy" format gives a two-digit day, the month name in the current
                // culture and a four-digit year.
                UserUpdatesTextBlock.Text = $"until {licenseInfo.Expires.ToString("dd MMMM yyyy")}";
                UserUpdatesLabelTextBlock.Visibility = UserUpdatesTextBlock.Visibility = Visibility.Visible;
                if (licenseInfo.IsUpgradeAvaliable)
                {
                    UpgradeTextBlock.Visibility = Visibility.Visible;
                    UpgradeLink.NavigateUri = new Uri("https://shop.example/profile/features");
                }
                else
                {
                    UpgradeTextBlock.Visibility = Visibility.Collapsed;
                }

                if (licenseInfo.IsRenewAvaliable)
                {
                    RenewTextBlock.Visibility = Visibility.Visible;
                    RenewLink.NavigateUri = new Uri("https://shop.example/profile/summary");
                }
                else
                {
                    RenewTextBlock.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                // Free accounts never see the renew link. The upgrade link is always shown for
                // them and points at the purchase page instead of the features page.
                UserPlanTextBlock.Text = "Free";
                UserUpdatesTextBlock.Text = null;
                UserUpdatesLabelTextBlock.Visibility = UserUpdatesTextBlock.Visibility = Visibility.Collapsed;
                RenewTextBlock.Visibility = Visibility.Collapsed;
                UpgradeTextBlock.Visibility = Visibility.Visible;
                UpgradeLink.NavigateUri = new Uri("https://shop.example/buy");
            }
        }

        /// <summary>
        /// Runs in the preview phase, before the checkbox toggles. When the box is unchecked,
        /// marking the event handled stops it from becoming checked, and the login dialog opens
        /// instead. The box turns checked only when a license later arrives through
        /// OnChangedLicenseMessage.
        /// </summary>
        private void OnPaidAccountMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (PaidAccountCheckbox.IsChecked == false)
            {
                e.Handled = true;
                new LoginWindow(this).ShowDialog();
            }
        }

        /// <summary>
        /// Only the checked-to-unchecked click gets past the preview handler, so a false value here
        /// means the user chose to sign out.
        /// </summary>
        private void OnPaidAccountCheckboxClick(object sender, RoutedEventArgs e)
        {
            if (PaidAccountCheckbox.IsChecked == false)
            {
                _licenseService.Logout();
                PaidAccountInfoTextBlock.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// The null-coalescing operators treat an indeterminate checkbox as off. Save runs after
        /// all four setters, so any values they changed are written together before the window
        /// closes.
        /// </summary>
        private void OnOkButtonClick(object sender, RoutedEventArgs e)
        {

            SetShowInTaskBar(ShowInTaskbarCheckbox.IsChecked ?? false);
            SetAutoRunSetting(AutoRunSettingCheckbox.IsChecked ?? false);
            SetAllwaysOnTopSetting(AllwaysOnTopCheckbox.IsChecked ?? false);
            SetSynchronizationSetting(EnableSyncCheckbox.IsChecked ?? false);

            _settingsService.Save();

            Close();
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void SetShowInTaskBar(bool value)
        {
            // Requires Owner to be set. The value is applied to the owner window immediately, as
            // well as being stored.
            _settingsService.ShowInTaskbar = Owner.ShowInTaskbar = value;
        }

        /// <summary>
        /// Adds or removes the per-user Windows Run entry. The stored AutoRun flag changes only
        /// after the registry write succeeds. If the key cannot be opened or an exception occurs,
        /// the flag keeps its previous value and only a log entry records the failure.
        /// </summary>
        private void SetAutoRunSetting(bool turnOn)
        {
            try
            {
                using (var appKey = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true))
                {
                    if (appKey == null)
                    {
                        return;
                    }

                    if (turnOn)
                    {
                        // The executable path is wrapped in quotes so that a path containing
                        // spaces is read as a single command.
                        appKey.SetValue("Velvotro", "\"" + Assembly.GetExecutingAssembly().Location + "\"");
                        _settingsService.AutoRun = true;
                    }
                    else
                    {
                        // Checking for the value first avoids DeleteValue throwing when no entry
                        // exists.
                        if (appKey.GetValue("Velvotro") != null)
                            appKey.DeleteValue("Velvotro");
                        _settingsService.AutoRun = false;
                    }
                }
            }
            catch(Exception e)
            {
                Log.Error(e, $"Failed to set autorun setting value to '{turnOn}'");
            }
        }
        
        private void SetAllwaysOnTopSetting(bool value)
        {
            // Like the taskbar setting, this needs Owner and takes effect on the owner window
            // right away.
            _settingsService.AllwaysOnTop = Owner.Topmost = value;
        }

        private void SetSynchronizationSetting(bool turnOn)
        {
            // Returning early means the icons service is called only when the choice actually
            // changes.
            if (_settingsService.EnableSynchronization == turnOn)
                return;

            var iconsService = SimpleIoc.Default.GetInstance<IIconsService>();
            // If no icons service is registered, the new value is still stored.
            iconsService?.EnableSynchronization(turnOn);

            _settingsService.EnableSynchronization = turnOn;
        }

        /// <summary>
        /// A null license means the user signed out (here or on the account tab): the panel is
        /// hidden, the box unchecked and analytics records the logout. Any other value redraws the
        /// account details in the same way as OnWindowLoaded.
        /// </summary>
        private void OnChangedLicenseMessage(UserLicenseInfo licenseInfo)
        {
            if (licenseInfo == null)
            {
                UserInfoGrid.Visibility = Visibility.Collapsed;
                PaidAccountCheckbox.IsChecked = false;
                PaidAccountInfoTextBlock.Visibility = Visibility.Visible;
                _analyticsService.UserLoggedOut();

            }
            else
            {
                PaidAccountInfoTextBlock.Visibility = Visibility.Collapsed;
                PaidAccountCheckbox.IsChecked = true;
                FillUserInfo(licenseInfo);
                UserInfoGrid.Visibility = Visibility.Visible;
            }
        }

        private void OnNavigateCompareUriClick(object sender, RequestNavigateEventArgs e)
        {
            // The event-type name is formatted into the configured query and appended to the link.
            // For example, a setting of "?src={0}" would append "?src=ClickedProLink".
            NavigateUri(e.Uri + string.Format(AnalyticsQueryString, AnalyticsEventType.ClickedProLink));
        }

        private void OnNavigateUpgradeUriClick(object sender, RequestNavigateEventArgs e)
        {
            NavigateUri(e.Uri + string.Format(AnalyticsQueryString, AnalyticsEventType.ClickedUpgradeLink));
        }

        private void OnNavigateRenewUriClick(object sender, RequestNavigateEventArgs e)
        {
            NavigateUri(e.Uri + string.Format(AnalyticsQueryString, AnalyticsEventType.ClickedRenewLicenseLink));
        }

        private static void NavigateUri(string uri)
        {
            // Starting a process with a URL string opens it in the system's default handler,
            // usually the browser.
            Process.Start(new ProcessStartInfo(uri));
        }

        /// <summary>
        /// Both the text block's mouse-down and the hyperlink's click call the same toggle, which
        /// flips the popup between open and closed.
        /// </summary>
        private void WhatItIsSvgS_Link_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ShowHideWhatItIsSvgPopup();
        }

        private void WhatItIsSvgS_Link_Click(object sender, RoutedEventArgs e)
        {
            ShowHideWhatItIsSvgPopup();
        }
        private void ShowHideWhatItIsSvgPopup()
        {
            WhatItIsSvgS_Popup.IsOpen = !WhatItIsSvgS_Popup.IsOpen;
        }

        #region public methods

        /// <summary>
        /// These entry points let other code open the dialog on the license tab and choose which
        /// view the login control shows.
        /// </summary>
        internal void ShowLogin()
        {
            TabControl.SelectedItem = LicenseTab;
            LoginControl.ToLogin(new NeedToShowLogin());
        }

        internal void ShowRegister()
        {
            TabControl.SelectedItem = LicenseTab;
            LoginControl.ToRegister(new NeedToShowRegister());
        }

        internal void ShowAccount()
        {
            TabControl.SelectedItem = LicenseTab;
            LoginControl.ToAccount(new NeedToShowAccount());
        }

        internal void ShowAuthentification()
        {
            TabControl.SelectedItem = LicenseTab;
            LoginControl.ToAuthentification(new NeedToShowAuthentification());
        }

        #endregion


        private void SimplifiedSvgCheckbox_Checked(object sender, RoutedEventArgs e)
        {
            SimplifiedSvgCheckedChanged();
        }

        private void SimplifiedSvgCheckbox_Unchecked(object sender, RoutedEventArgs e)
        {
            SimplifiedSvgCheckedChanged();
        }
        /// <summary>
        /// Saves immediately. Cancel therefore does not undo this choice, and OnOkButtonClick does
        /// not handle it.
        /// </summary>
        private void SimplifiedSvgCheckedChanged()
        {
            _settingsService.SimplifiedSvg = SimplifiedSvgCheckbox.IsChecked.Value;
            _settingsService.Save();
        }

    }
}
