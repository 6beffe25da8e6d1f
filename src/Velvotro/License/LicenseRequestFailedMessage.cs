namespace Velvotro.License
{
	/// <summary>
	/// Сообщение для оповещения о нулевом ответе на запрос лицензии
	/// </summary>
	public sealed class LicenseRequestFailedMessage
	{

	}
}
