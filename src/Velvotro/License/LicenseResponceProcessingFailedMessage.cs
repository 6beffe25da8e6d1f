namespace Velvotro.License
{
	/// <summary>
	/// Сообщение для оповещения о невалидном ответе на запрос лицензии
	/// </summary>
	public sealed class LicenseResponceProcessingFailedMessage
	{
		public readonly string Message;

		public LicenseResponceProcessingFailedMessage()
			: this(null)
		{ }

		public LicenseResponceProcessingFailedMessage(string message)
		{
			Message = message;
		}
	}
}
