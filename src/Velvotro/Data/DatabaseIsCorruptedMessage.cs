/*
 * Carries no data, so receivers learn only that it was sent.
 */
namespace Velvotro.Data
{
    public sealed class DatabaseIsCorruptedMessage
    {
        public DatabaseIsCorruptedMessage()
        {
        }
    }
}
