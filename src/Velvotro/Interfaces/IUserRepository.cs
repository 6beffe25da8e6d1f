/*
 * Contract for storing collections and icons: list all, fetch one by id, save and remove;
 * SaveIcon's collection argument is optional.
 */
namespace Velvotro.Interfaces
{
	public interface IUserRepository
	{
		Collection[] GetCollections ();
		void SaveCollection (Collection collection);
		void SaveIcon (Icon icon, Collection collection = null);
		Collection GetCollection (string collectionId);
		void RemoveCollection (string collectionId);
		void RemoveIcon (Collection collection, Icon icon);
	}

}
