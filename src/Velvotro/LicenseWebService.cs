/*
 * Supplies the license hash for every URL from an ILicenseService resolved from SimpleIoc. That
 * service must be registered before any subclass is constructed.
 */
using GalaSoft.MvvmLight.Ioc;
using Velvotro.Interfaces;
using NLog;

namespace Velvotro
{
	public abstract class LicenseWebService : WebService
	{
		private readonly ILicenseService _licenseService;

		public LicenseWebService()
		{
			_licenseService = SimpleIoc.Default.GetInstance<ILicenseService>();
		}

		protected override string GetLicenseHash()
		{
			return _licenseService.LicenseHash;
		}
	}
}
