/*
 * Registers a factory that creates IconsService whenever MvvmLight's default SimpleIoc container
 * resolves IIconsService.
 */
using GalaSoft.MvvmLight.Ioc;

using Velvotro.Interfaces;

namespace Velvotro.Data
{
    public sealed class DataModule : IConfigurable
    {
        public void Configure()
        {
            SimpleIoc.Default.Register<IIconsService>(() => new IconsService());
        }
    }
}
