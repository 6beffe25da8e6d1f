/*
 * Builds the request body that renames one collection. After the shared header from GetContent, it
 * writes a changes list naming "collection" and then a collection object. That object lists the
 * collection's Id under change and holds an attributes map keyed by that Id, which carries the id
 * and the new name.
 */
using System.Text;

using Velvotro.Interfaces;
using Velvotro.Api.Models;

namespace Velvotro.Api.Sync.v_1_0_0
{
    public class EditCollectionModel : ApiRequest
    {
        private readonly Collection _collection;

        public EditCollectionModel(Collection collection)
        {
            _collection = collection;
        }

        protected override void FillBody(StringBuilder builder, Unit parent)
        {
            using (var changes = new Array("changes", builder))
                changes.Add("collection");

            // Separates the changes array from the collection object, because the builder never
            // inserts commas on its own.
            parent.And();

            using (var collection = new Unit("collection", builder))
            {
                using (var change = new Array("change", builder))
                    change.Add(_collection.Id);

                collection.And();

                using (var attributes = new Unit("attributes", builder))
                using (var entity = new Unit(_collection.Id, builder))
                {
                    entity.Add("id", _collection.Id);
                    entity.And();
                    entity.Add("name", _collection.Name);
                }
            }
        }
    }
}
