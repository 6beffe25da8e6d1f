/*
 * Web service base that supplies the license hash from the ILicenseService registered in the
 * default SimpleIoc container.
 */
using GalaSoft.MvvmLight.Ioc;
using Velvotro.Core.Interfaces;

namespace Velvotro.Api
{
    public abstract class LicenseWebService : WebService
    {
        private readonly ILicenseService _licenseService;

        public LicenseWebService()
        {
            // The service is resolved once, at construction, so it must be registered before any
            // subclass is created; the hash itself is read on every call.
            _licenseService = SimpleIoc.Default.GetInstance<ILicenseService>();
        }

        protected override string GetLicenseHash()
        {
            return _licenseService.LicenseHash;
        }
    }
}
