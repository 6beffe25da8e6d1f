/*
 * Generic pair of contracts for producing a T and for loading from one.
 */
namespace Velvotro.Interfaces.Interfaces
{
	public interface IDomainSource<T>
	{
		T GetDomain ();
	}

	public interface IDomainDestination<T>
	{
		void FromDomain (T domain);
	}
}
