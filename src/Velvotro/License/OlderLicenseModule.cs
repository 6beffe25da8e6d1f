using Velvotro.Interfaces;
using GalaSoft.MvvmLight.Ioc;

namespace Velvotro.License
{
	/// <summary>
	/// Модуль управления лицензиями
	/// </summary>
	public sealed class LicenseModule : IConfigurable
	{
		/// <summary>
		/// Конфигурирование модуля
		/// </summary>
		public void Configure()
		{
			SimpleIoc.Default.Register<ILicenseService>(() => new LicenseService());
		}
	}
}
