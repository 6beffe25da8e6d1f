using System;

namespace Velvotro.License
{
	/// <summary>
	/// Структура, описывающая информацию о лицензии пользователя
	/// </summary>
	internal sealed class LicenseInfo
	{
		// ReSharper disable once UnusedAutoPropertyAccessor.Global
		public string Name { get; set; }
		// ReSharper disable once UnusedAutoPropertyAccessor.Global
		public string Email { get; set; }
		// ReSharper disable once UnusedAutoPropertyAccessor.Global
		public ProductInfo ProductInfo { get; set; }
		// ReSharper disable once UnusedAutoPropertyAccessor.Global
		public string ExpiresStr { get; set; }
		// ReSharper disable once UnusedAutoPropertyAccessor.Global
		public DateTime Expires { get; set; }
		// ReSharper disable once UnusedAutoPropertyAccessor.Global
		public string PurchasedStr { get; set; }
		// ReSharper disable once UnusedAutoPropertyAccessor.Global
		public DateTime Purchased { get; set; }
		// ReSharper disable once UnusedAutoPropertyAccessor.Global
		public string FeaturesStr { get; set; }
		// ReSharper disable once UnusedAutoPropertyAccessor.Global
		public LicenseFeature Features { get; set; }
		// ReSharper disable once UnusedAutoPropertyAccessor.Global
		public UpgradeInfo UpgradeInfo { get; set; }
		// ReSharper disable once UnusedAutoPropertyAccessor.Global
		public string DownloadCode { get; set; }
		// ReSharper disable once UnusedAutoPropertyAccessor.Global
		public string Signature { get; set; }
	}
}
