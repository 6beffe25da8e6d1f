using System.Collections.Generic;

namespace Velvotro.License
{
	/// <summary>
	/// Структура, описывающая информацию об обновлениях
	/// </summary>
	internal sealed class UpgradeInfo
	{
		// ReSharper disable once UnusedAutoPropertyAccessor.Global
		public NewIcons NewIcons { get; set; }
		// ReSharper disable once UnusedAutoPropertyAccessor.Global
		public bool IsUpgradeAvaliable { get; set; }
		// ReSharper disable once UnusedAutoPropertyAccessor.Global
		public string UpgradeUrl { get; set; }
		// ReSharper disable once UnusedAutoPropertyAccessor.Global
		public bool IsRenewAvaliable { get; set; }
		// ReSharper disable once UnusedAutoPropertyAccessor.Global
		public string RenewUrl { get; set; }
	}

	/// <summary>
	/// Структура, описывающая информацию о новых иконках
	/// </summary>
	internal sealed class NewIcons
	{
		// ReSharper disable once UnusedAutoPropertyAccessor.Global
		public int TotalIcons { get; set; }
		// ReSharper disable once UnusedAutoPropertyAccessor.Global
		public ICollection<NewIconsByPlatform> NewIconsByPlatforms { get; set; }
	}

	/// <summary>
	/// Структура, описывающая информацию о новых иконках для конкретной платформы
	/// </summary>
	internal sealed class NewIconsByPlatform
	{
		// ReSharper disable once UnusedAutoPropertyAccessor.Global
		public string Platform { get; set; }
		// ReSharper disable once UnusedAutoPropertyAccessor.Global
		public int TotalIcons { get; set; }
	}
}
