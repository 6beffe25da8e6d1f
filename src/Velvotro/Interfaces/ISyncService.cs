/*
 * Contract for loading, creating, editing, sharing and removing icon collections and their icons.
 * Several calls take an async flag that defaults to true, and ShareCollection returns a string.
 */
namespace Velvotro.Interfaces
{
	public interface ISyncService
	{
		void LoadCollections (bool async = true);
		void LoadIconsFromCollection (string collectionId);
		void EditCollection (Collection collection);
		void AddIconsToCollection (Icon[] icons, Collection collection, bool async = true);
		void RemoveCollection (Collection collection);
		void RemoveIconFromCollection (Collection collection, Icon icon);
		void CreateCollection (Collection collection, bool async = true);
		string ShareCollection (Collection collection);
	}
}
