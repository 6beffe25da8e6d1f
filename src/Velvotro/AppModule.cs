/*
 * Registers the settings, analytics, sync and user repository services in MVVM Light's SimpleIoc
 * as factories, so each one is built on first request rather than here.
 */
using GalaSoft.MvvmLight.Ioc;
using Velvotro.Api;
using Velvotro.Interfaces;

namespace Velvotro
{
    public sealed class AppModule : IConfigurable
    {
        #region IConfigurable

        public void Configure()
        {
            SimpleIoc.Default.Register<ISettingsService>(() => new SettingsService());
            SimpleIoc.Default.Register<IAnalyticsService>(() => new AnalyticsService());
            SimpleIoc.Default.Register<ISyncService>(() => new SyncService());
            SimpleIoc.Default.Register<IUserRepository>(() => new SqLiteUserRepository());
        }

        #endregion
    }
}
