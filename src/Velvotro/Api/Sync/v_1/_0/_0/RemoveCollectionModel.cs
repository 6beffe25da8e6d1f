/*
 * Builds the body that deletes a collection: a "changes" array naming "collection", followed by a
 * "collection" unit whose "remove" array holds the collection id.
 */
using Velvotro.Core.Model;
using System.Text;

namespace Velvotro.Api.Sync.v_1._0._0
{
    public class RemoveCollectionModel : ApiRequest
    {
        readonly Collection _collection;

        public RemoveCollectionModel(Collection collection)
        {
            _collection = collection;
        }

        protected override void FillBody(StringBuilder builder, Unit parent)
        {
            using (var changes = new Array("changes", builder)) {
                changes.Add("collection");
            }
            // And() on the parent separates the "changes" array from the "collection" unit that
            // follows it.
            parent.And();
            using (new Unit("collection", builder)) {
                using (var removed = new Array("remove", builder)) {
                    removed.Add(_collection.Id);
                }
            }
        }
    }
}
