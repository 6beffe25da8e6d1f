/*
 * Central lookup that XAML binds to for the app's view models, backed by the MVVM Light SimpleIoc
 * container. The static constructor points the common service locator at SimpleIoc.Default and
 * registers every view model type. Each property then resolves its type through
 * ServiceLocator.Current. A view model is built on its first lookup and the same instance is
 * returned afterwards, so its constructor, including any messenger registrations, runs only when
 * first requested.
 */
using CommonServiceLocator;
using GalaSoft.MvvmLight.Ioc;

namespace Velvotro.ViewModels
{
    public class ViewModelLocator
    {
        #region Properties

        /// <summary>
        /// Each read goes through the locator, but SimpleIoc returns its cached default instance,
        /// so repeated reads of one type share a single object.
        /// </summary>
        public IconsNavbarViewModel Categories => ServiceLocator.Current.GetInstance<IconsNavbarViewModel>();
        public IconsListViewModel IconsListViewModel => ServiceLocator.Current.GetInstance<IconsListViewModel>();
        public CollectionsListViewModel CollectionsList => ServiceLocator.Current.GetInstance<CollectionsListViewModel>();
        public CheckForUpdatesViewModel CheckForUpdates => ServiceLocator.Current.GetInstance<CheckForUpdatesViewModel>();
        public PaidFeatureViewModel PaidFeature => ServiceLocator.Current.GetInstance<PaidFeatureViewModel>();
        public PaidIconViewModel PaidIcon => ServiceLocator.Current.GetInstance<PaidIconViewModel>();
        public DataBaseNotFoundViewModel DataBaseNotFound => ServiceLocator.Current.GetInstance<DataBaseNotFoundViewModel>();
        public RegisterToStoreInCloudViewModel RegisterToStoreInCloud => ServiceLocator.Current.GetInstance<RegisterToStoreInCloudViewModel>();
        public FUE.ClipboardFailedViewModel ClipboardFailed => ServiceLocator.Current.GetInstance<FUE.ClipboardFailedViewModel>();
        public FUE.NoConnectionViewModel NoConnection => ServiceLocator.Current.GetInstance<FUE.NoConnectionViewModel>();
        public RateUsViewModel RateUs => ServiceLocator.Current.GetInstance<RateUsViewModel>();
        public FUE.ErrorMessageViewModel ErrorMessage => ServiceLocator.Current.GetInstance<FUE.ErrorMessageViewModel>();
        public FUE.WhatsNewViewModel WhatsNew => ServiceLocator.Current.GetInstance<FUE.WhatsNewViewModel>();
        public SettingsViewModel Settings => ServiceLocator.Current.GetInstance<SettingsViewModel>();
        public AboutViewModel About => ServiceLocator.Current.GetInstance<AboutViewModel>();
        public OptionsPanel.OptionsPanelViewModel OptionsPanel => ServiceLocator.Current.GetInstance<OptionsPanel.OptionsPanelViewModel>();
        public Login2ViewModel Login2 => ServiceLocator.Current.GetInstance<Login2ViewModel>();

        #endregion Properties

        #region Always Static Properties

        /// <summary>
        /// Gives static access to the same IconsListViewModel instance as the IconsListViewModel
        /// property, for code that has no locator instance.
        /// </summary>
        public static IconsListViewModel IconsList => ServiceLocator.Current.GetInstance<IconsListViewModel>();
        #endregion Always Static Properties

        static ViewModelLocator()
        {
            // The provider must be set before any property is read. The static constructor
            // guarantees this because it runs before the first instance is created or any static
            // member is used.
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);

            // Registration does not create the instances, so nothing is constructed here. Message
            // handlers in these view models stay inactive until something resolves them.
            SimpleIoc.Default.Register<IconsNavbarViewModel>();
            SimpleIoc.Default.Register<IconsListViewModel>();
            SimpleIoc.Default.Register<CollectionsListViewModel>();
            SimpleIoc.Default.Register<CheckForUpdatesViewModel>();
            SimpleIoc.Default.Register<PaidFeatureViewModel>();
            SimpleIoc.Default.Register<PaidIconViewModel>();
            SimpleIoc.Default.Register<DataBaseNotFoundViewModel>();
            SimpleIoc.Default.Register<RegisterToStoreInCloudViewModel>();
            SimpleIoc.Default.Register<FUE.ClipboardFailedViewModel>();
            SimpleIoc.Default.Register<FUE.NoConnectionViewModel>();
            SimpleIoc.Default.Register<RateUsViewModel>();
            SimpleIoc.Default.Register<FUE.ErrorMessageViewModel>();
            SimpleIoc.Default.Register<FUE.WhatsNewViewModel>();
            SimpleIoc.Default.Register<SettingsViewModel>();
            SimpleIoc.Default.Register<AboutViewModel>();
            SimpleIoc.Default.Register<OptionsPanel.OptionsPanelViewModel>();
            SimpleIoc.Default.Register<Login2ViewModel>();
        }
        public static void Cleanup()
        {
        }
    }
}
