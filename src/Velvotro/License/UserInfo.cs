namespace Velvotro.License
{
	/// <summary>
	/// Структура, описывающая информацию о пользователе
	/// </summary>
	internal sealed class UserInfo
	{
		// ReSharper disable once UnusedAutoPropertyAccessor.Global
		public int Id { get; set; }
		// ReSharper disable once UnusedAutoPropertyAccessor.Global
		public string Name { get; set; }
		// ReSharper disable once UnusedAutoPropertyAccessor.Global
		public string Email { get; set; }
	}
}
