/*
 * Contract for objects that set themselves up through one Configure call.
 */
namespace Velvotro.Interfaces
{
	public interface IConfigurable
	{
		void Configure();
	}
}
