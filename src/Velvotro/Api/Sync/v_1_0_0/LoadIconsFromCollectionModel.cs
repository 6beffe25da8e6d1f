/*
 * Response model for one collection with its icons. The first entry of the "collection" array
 * becomes the domain Collection, and each entry of the "icon" array is converted and attached to
 * it as Icons.
 */
using System.Linq;

using Velvotro.Interfaces;
using Velvotro.Api.Models;
using Velvotro.Api.Sync.v_1_0_0.Models;
using Velvotro.Interfaces.Interfaces;

using Newtonsoft.Json;

namespace Velvotro.Api.Sync.v_1_0_0
{
    [JsonObject, JsonConverter(typeof(ApiJsonConverter<LoadIconsFromCollectionModel>))]
    public class LoadIconsFromCollectionModel : ApiResponse, IVersionedModel, IDomainSource<Collection>
    {
        public string Version { get { return "1.0.0"; } }

        /// <summary>
        /// An empty or null "collection" array yields null here, through FirstOrDefault and the
        /// null-conditional call.
        /// </summary>
        public CollectionModel Collection { get { return GetArray<CollectionModel>("collection")?.FirstOrDefault(); } }

        public IconModel[] Icons { get { return GetArray<IconModel>("icon"); } }

        public Collection GetDomain()
        {
            var collection = Collection.GetDomain();
            // A null icon array leaves Icons null rather than an empty array.
            collection.Icons = Icons?.Select(i => i.GetDomain()).ToArray();

            return collection;
        }
    }
}
