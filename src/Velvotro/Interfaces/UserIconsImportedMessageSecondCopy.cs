/*
 * Carries imported icon strings and turns a null array into an empty one, so Icons is never null.
 */
namespace Velvotro.Interfaces
{
	public sealed class UserIconsImportedMessage
	{
		public readonly string[] Icons;

		public UserIconsImportedMessage(string[] icons)
		{
			Icons = icons ?? new string[0];
		}
	}
}
