using Velvotro.Interfaces;

namespace Velvotro.License
{
	/// <summary>
	/// Сообщение для оповещения о применении новой лицензии
	/// </summary>
	public sealed class LicenseAppliedMessage
	{
		/// <summary>
		/// Информация о лицензии пользователя
		/// </summary>
		public UserLicenseInfo LicenseInfo { get; }

		public LicenseAppliedMessage(UserLicenseInfo licenseInfo)
		{
			LicenseInfo = licenseInfo;
		}
	}
}
