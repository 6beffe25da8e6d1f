/*
 * Response for one collection's icons, tagged as version 1.0.0, which converts into a domain
 * Collection with its icons attached.
 */
using Velvotro.Api.Sync.v_1._0._0.Models;
using Velvotro.Core.Interfaces;
using Velvotro.Core.Model;
using Newtonsoft.Json;
using System.Linq;

namespace Velvotro.Api.Sync.v_1._0._0
{
    [JsonObject]
    [JsonConverter(typeof(ApiJsonConverter<LoadIconsFromCollectionModel>))]
    public class LoadIconsFromCollectionModel : ApiResponse, IVersionedModel, IDomainSource<Collection>
    {
        public string Version => "1.0.0";

        /// <summary>
        /// First element of the "collection" array, or null when the entry is missing or empty.
        /// </summary>
        public CollectionModel Collection => GetArray<CollectionModel>("collection")?.FirstOrDefault();

        public IconModel[] Icons => GetArray<IconModel>("icon");

        public Collection GetDomain()
        {
            // Requires a non-null Collection. When "icon" is absent or empty, Icons is null, and
            // so is the domain icon list.
            var collection = Collection.GetDomain();
            collection.Icons = Icons?.Select(i => i.GetDomain()).ToList();
            return collection;
        }
    }
}
