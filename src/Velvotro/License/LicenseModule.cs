/*
 * Registers the licence service with MVVM Light's default container, so Configure must run before
 * anything resolves ILicenseService. The factory runs on first resolution, and SimpleIoc then
 * returns that same instance for the default key.
 */
using GalaSoft.MvvmLight.Ioc;
using Velvotro.Interfaces;

namespace Velvotro.License
{
  public sealed class LicenseModule : IConfigurable
  {
    public void Configure()
    {
      var simpleIoc = SimpleIoc.Default;

      simpleIoc.Register<ILicenseService>(() => new LicenseService());
    }
  }
}
