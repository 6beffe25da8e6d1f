/*
 * Drives the popup that asks the user to unlock a paid export format or to renew a lapsed
 * subscription. A PaidFeatureMessage fills the texts and opens the popup; the wording depends on
 * whether the license service reports license info and on the requested format. The commands close
 * the popup, ask for sign-in, or start a purchase: through the store under UWP, otherwise through
 * a pricing page. Every command ends with the popup hidden.
 */
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using Velvotro.Core;
using Velvotro.Core.Enums;
using Velvotro.Core.Interfaces;
using Velvotro.Core.Model;
using Velvotro.Messages;

namespace Velvotro.ViewModels
{
    public class PaidFeatureViewModel : ViewModelBase
    {
        #region Fields

        /// <summary>
        /// License info captured by the last PaidFeatureMessage. It stays null until a message
        /// arrives, which makes the pricing command choose the logged-out pricing page.
        /// </summary>
        private UserLicenseInfo _licenseInfo;

        #endregion Fields

        #region Properties

        /// <summary>
        /// These are plain auto-properties with no change notification, so RaiseUpdates must run
        /// after they are set for bindings to show the new text.
        /// </summary>
        public string Title { get; set; }
        public string Text { get; set; }
        public string Text2 { get; set; }
        public string UnlockText { get; set; }
        public ICommand CloseCommand { get; }
        public ICommand SeePricingCommand { get; }
        public ICommand LogInCommand { get; }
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

        public PaidFeatureViewModel()
        {
            CloseCommand = new RelayCommand(OnCloseCommand);
            SeePricingCommand = new RelayCommand(OnSeePricingCommand);
            LogInCommand = new RelayCommand(OnLogInCommand);
            Messenger.Default.Register<PaidFeatureMessage>(this, OnPaidFeatureMessage);
        }

        #region Methods

        private void OnLogInCommand()
        {
            Messenger.Default.Send(new NeedToShowLogin());
            IsVisible = false;
        }

        private void RaiseUpdates()
        {
            RaisePropertyChanged(nameof(Title));
            RaisePropertyChanged(nameof(Text));
            RaisePropertyChanged(nameof(Text2));
            RaisePropertyChanged(nameof(UnlockText));
        }

        private void OnSeePricingCommand()
        {
            // Under UWP a signed-in user goes straight to the store purchase, while a signed-out
            // user is only asked to sign in and no purchase starts.
            if (Icons8Core.IsUWP)
            {
                if (Icons8Core.IsAuthentificated)
                {
                    SimpleIoc.Default.GetInstance<IStoreService>().PurchaseUnlock();
                }
                else
                {
                    Messenger.Default.Send(new NeedToShowLogin());
                }
            }
            else
            {
                // Outside UWP the pricing page always opens, with the analytics query for the
                // unlock click appended. The URL variant follows the captured license info, not
                // the sign-in state, and signed-out users also get the login prompt.
                Icons8Core.NavigatePath((_licenseInfo != null ? Icons8Core.Urls.SeePricingLoggedIn : Icons8Core.Urls.SeePricing) + Icons8Core.Urls.GetQuery(AnalyticsEventType.ExportOptionsUnlockClicked));

                if (!Icons8Core.IsAuthentificated)
                    Messenger.Default.Send(new NeedToShowLogin());
            }

            IsVisible = false;
        }

        private void OnCloseCommand()
        {
            IsVisible = false;
        }

        private void OnPaidFeatureMessage(PaidFeatureMessage msg)
        {
            var licenseService = SimpleIoc.Default.GetInstance<ILicenseService>();
            _licenseInfo = licenseService.UserLicenseInfo;

            // Any license info counts as a lapsed subscription here, so the format in the message
            // is ignored and the renewal texts are used.
            if (_licenseInfo != null)
            {
                Title = "Subscription is expired";
                Text = "Continue subscription for unlimited use of all the Velvotro icons";
                Text2 = "for all your company's projects";
                UnlockText = "See Pricing";
            }
            else
            {
                // A null format falls back to the SVG title. A format value not listed in the
                // switch keeps whatever Title the previous message left.
                if (msg.FormatType != null)
                    switch (msg.FormatType.Value)
                    {
                        case FormatType.Ico:
                            Title = "Unlock Big ICO sizes";
                            break;
                        case FormatType.Png:
                            Title = "Unlock Big PNGs";
                            break;
                        case FormatType.Svg:
                            Title = "Unlock SVGs";
                            break;
                        case FormatType.Eps:
                            Title = "Unlock EPS";
                            break;
                        case FormatType.Pdf:
                            Title = "Unlock PDFs";
                            break;
                        case FormatType.Xaml:
                            Title = "Unlock XAML";
                            break;
                    }
                else
                    Title = "Unlock SVGs";

                if (Icons8Core.IsAuthentificated)
                    Text = "Subscribe for unlimited use of all the Velvotro icons";
                else
                    Text = "Login and subscribe for unlimited use of all the Velvotro icons";

                Text2 = "for all your company's projects";

                UnlockText = "See Pricing";
            }

            // Visibility is raised first and the four text notifications follow. Both happen on
            // every message, even when the texts did not change.
            IsVisible = true;
            RaiseUpdates();
        }

        #endregion Methods
    }
}
