/*
 * Backs the upsell panel in the exporter. IsShown and Message control the panel's visibility and
 * text. SeePricing opens the pricing page with analytics parameters chosen from the parent's
 * current format, and Login broadcasts a request for the login flow. The analytics service is
 * fetched once, from the default SimpleIoc container, when the panel is constructed.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using Velvotro.Interfaces;
using Velvotro.Messages;
using NLog;
using Velvotro.Core;

namespace Velvotro.ViewModels
{
    public class ExporterSalePanelViewModel : ViewModelBase
    {
        private readonly IAnalyticsService _analyticsService;

        private bool _isShown;
        private string _message;
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        public RelayCommand SeePricing { get; }

        public RelayCommand Login { get; }

        public ExportersViewModel Parent { get; }

        public ExporterSalePanelViewModel(ExportersViewModel parent)
        {
            Parent = parent;

            SeePricing = new RelayCommand(OnSeePricing);
            Login = new RelayCommand(OnLogin);

            // Resolved at construction, so IAnalyticsService must be registered before any panel
            // is created.
            _analyticsService = SimpleIoc.Default.GetInstance<IAnalyticsService>();
        }

        private void OnSeePricing()
        {
            var url = Icons8Core.Urls.Pricing;

            string analyticsPart = "";
            // Matching is exact and case-sensitive, so "png" or a null name goes to the default
            // branch.
            switch (Parent.CoreSelectedFormatName)
            {
                case "PNG":
                    analyticsPart = _analyticsService.GetAnalyticsParameters(AnalyticsEventType.unlockpng);
                break;
                
                case "SVG":
                    analyticsPart = _analyticsService.GetAnalyticsParameters(AnalyticsEventType.unlocksvg);
                    break;
                
                case "PDF":
                    analyticsPart = _analyticsService.GetAnalyticsParameters(AnalyticsEventType.unlockpdf);
                    break;

                case "EPS":
                    analyticsPart = _analyticsService.GetAnalyticsParameters(AnalyticsEventType.unlockeps);
                    break;

                case "ICO":
                    analyticsPart = _analyticsService.GetAnalyticsParameters(AnalyticsEventType.unlockico);
                    break;

                default:
                    {
                        Log.Warn("Undefined export format " + Parent.CoreSelectedFormatName);
                        // Unknown names are logged, then passed as raw text so the service can
                        // still supply parameters.
                        analyticsPart = _analyticsService.GetAnalyticsParameters(Parent.CoreSelectedFormatName);
                    }
                    break;
            }

            // The parameters are appended exactly as returned, with no separator inserted here.
            url += analyticsPart;

            Icons8Core.NavigatePath(url);
        }

        private void OnLogin()
        {
            // Handled by any recipient registered for RequireLoginMessage on the default
            // messenger. This panel does nothing else on login.
            Messenger.Default.Send(new RequireLoginMessage());
        }

        public bool IsShown
        {
            get { return _isShown; }
            set
            {
                _isShown = value;
                RaisePropertyChanged(nameof(IsShown));
            }
        }

        public string Message
        {
            get { return _message; }
            set
            {
                _message = value;
                RaisePropertyChanged(nameof(Message));
            }
        }
    }
}
