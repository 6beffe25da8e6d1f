/*
 * Immutable message types, each carrying the data of one event. They cover icons or a collection
 * whose identifiers were updated, plus the begin, complete and failure stages of loading one
 * collection's icons or the whole collection list. Each value is set once in the constructor, and
 * the private setters keep it fixed afterwards.
 */
using Velvotro.Interfaces;

namespace Velvotro.Api.Sync.Messages
{
    public class UpdatedIconsIdentifierMessage
    {
        public Icon[] Icons { get; private set; }

        public UpdatedIconsIdentifierMessage(Icon[] icons)
        {
            Icons = icons;
        }
    }

    public class UpdatedCollectionIdentifierMessage
    {
        public Collection Collection { get; private set; }

        public UpdatedCollectionIdentifierMessage(Collection collection)
        {
            Collection = collection;
        }
    }

    /// <summary>
    /// Begin and failure carry only the collection id, since no domain Collection exists at those
    /// stages; completion carries the built Collection.
    /// </summary>
    public class LoadIconsFromCollectionBeginMessage
    {
        public string CollectionId { get; private set; }

        public LoadIconsFromCollectionBeginMessage(string collectionId)
        {
            CollectionId = collectionId;
        }
    }

    public class LoadIconsFromCollectionCompleteMessage
    {
        public Collection Collection { get; private set; }

        public LoadIconsFromCollectionCompleteMessage(Collection collection)
        {
            Collection = collection;
        }
    }

    public class LoadIconsFromCollectionFailureMessage
    {
        public string CollectionId { get; private set; }

        public LoadIconsFromCollectionFailureMessage(string collectionId)
        {
            CollectionId = collectionId;
        }
    }


    /// <summary>
    /// Carries no data; the type alone marks the stage.
    /// </summary>
    public class LoadCollectionsBeginMessage { }

    public class LoadCollectionsCompleteMessage
    {
        public Collection[] Collections { get; private set; }

        public LoadCollectionsCompleteMessage(Collection[] collections)
        {
            Collections = collections;
        }
    }

    public class LoadCollectionsFailureMessage { }
}
