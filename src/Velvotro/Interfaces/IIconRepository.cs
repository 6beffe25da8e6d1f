/*
 * Contract for reading a platform's icons ordered by popularity, paged through skip and take.
 */
namespace Velvotro.Interfaces
{
	public interface IIconRepository
	{
		Icon[] GetIconsByPopularity(PlatformType platform, int skip = 0, int take = 0);
	}
}
