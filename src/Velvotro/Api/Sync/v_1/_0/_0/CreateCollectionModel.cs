/*
 * Builds the body of a create-collection request: a changes list naming collection, a create list
 * holding the collection's current Id, and one attributes block keyed by that Id.
 */
using Velvotro.Core.Model;
using System.Text;

namespace Velvotro.Api.Sync.v_1._0._0
{
    public class CreateCollectionModel : ApiRequest
    {
        readonly Collection _collection;

        public CreateCollectionModel(Collection collection)
        {
            _collection = collection;
        }

        protected override void FillBody(StringBuilder builder, Unit parent)
        {
            using (var changes = new Array("changes", builder)) {
                changes.Add("collection");
            }
            parent.And();
            using (var collectionUnit = new Unit("collection", builder)) {
                using (var createArray = new Array("create", builder)) {
                    // The local Id is both the create entry and the attributes key;
                    // SyncService.CreateCollection later replaces it with the id the server
                    // returns.
                    createArray.Add(_collection.Id);
                }
                collectionUnit.And();
                using (new Unit("attributes", builder)) {
                    using (var unit = new Unit("" + _collection.Id, builder)) {
                        unit.Add("id", _collection.Id);
                        unit.And();
                        unit.Add("name", _collection.Name);
                        unit.And();
                        // The flags are sent as the string "false", since Add quotes every value.
                        unit.Add("default", "false");
                        unit.And();
                        unit.Add("recently_downloaded", "false");
                    }
                }
            }
        }
    }
}
