namespace Velvotro.License
{
	/// <summary>
	/// Структура, описывающая информацию о приобретенном продукте
	/// </summary>
	internal sealed class ProductInfo
	{
		// ReSharper disable once UnusedAutoPropertyAccessor.Global
		public string CodeName { get; set; }
		// ReSharper disable once UnusedAutoPropertyAccessor.Global
		public string Name { get; set; }
		// ReSharper disable once UnusedAutoPropertyAccessor.Global
		public string Cost { get; set; }
		// ReSharper disable once UnusedAutoPropertyAccessor.Global
		public string Currency { get; set; }
	}
}
