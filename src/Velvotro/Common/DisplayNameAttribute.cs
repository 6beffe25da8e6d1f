/*
 * Tags a member with the title shown to users, as on PlatformType members.
 */
namespace Velvotro.Common
{
	public sealed class DisplayNameAttribute : NameAttribute
	{
		public DisplayNameAttribute (string name) : base (name)
		{
		}
	}
}
