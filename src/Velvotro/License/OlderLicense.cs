using Newtonsoft.Json;
using System;

namespace Velvotro.License
{
	/// <summary>
	/// Структура, описывающая лицензию пользователя
	/// </summary>
	internal sealed class License
	{
		// ReSharper disable once UnusedAutoPropertyAccessor.Global
		public string Hash { get; set; }
		// ReSharper disable once UnusedAutoPropertyAccessor.Global
		public UserInfo UserInfo { get; set; }
		// ReSharper disable once UnusedAutoPropertyAccessor.Global
		public LicenseInfo LicenseInfo { get; set; }

		[JsonIgnore]
		public bool IsExpired => LicenseInfo.Expires < DateTime.Now;
	}
}
