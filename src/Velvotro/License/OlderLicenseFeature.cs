using System;

namespace Velvotro.License
{
	/// <summary>
	/// Возможности лицензии
	/// </summary>
	[Flags]
	internal enum LicenseFeature
	{
		/// <summary>
		/// Нет дополнительных возможностей
		/// </summary>
		None = 0,
		/// <summary>
		/// Возможность встраивать иконки без ссылки
		/// </summary>
		NoLink = (1 << 0),
		/// <summary>
		/// Возможность генерации векторных форматов
		/// </summary>
		Vector = (1 << 1),
		/// <summary>
		/// Возможность получить обновления
		/// </summary>
		Updates = (1 << 2)
	}
}
