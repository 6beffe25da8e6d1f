/*
 * Response to loading collections, tagged as version 1.0.0. Collections parses the "collection"
 * entry into CollectionModel elements and is null when the entry is absent or empty.
 */
using Velvotro.Api.Sync.v_1._0._0.Models;
using Newtonsoft.Json;

namespace Velvotro.Api.Sync.v_1._0._0
{
    [JsonObject]
    [JsonConverter(typeof(ApiJsonConverter<LoadCollectionsModel>))]
    public class LoadCollectionsModel : ApiResponse, IVersionedModel
    {
        public string Version => "1.0.0";

        public CollectionModel[] Collections => GetArray<CollectionModel>("collection");
    }
}
