/*
 * Tags a member with its analytics name, as each PlatformType member carries.
 */
namespace Velvotro.Common
{
	public sealed class AnalyticsNameAttribute : NameAttribute
	{
		public AnalyticsNameAttribute (string name) : base (name)
		{
		}
	}
}
