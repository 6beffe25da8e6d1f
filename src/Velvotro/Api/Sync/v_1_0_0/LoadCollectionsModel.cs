/*
 * Response model for a collection list: each read of Collections re-reads the "collection" array
 * through GetArray, and Version always reports "1.0.0".
 */
using Velvotro.Api.Models;
using Velvotro.Api.Sync.v_1_0_0.Models;

using Newtonsoft.Json;

namespace Velvotro.Api.Sync.v_1_0_0
{
    [JsonObject, JsonConverter(typeof(ApiJsonConverter<LoadCollectionsModel>))]
    public class LoadCollectionsModel : ApiResponse, IVersionedModel
    {
        public string Version { get { return "1.0.0"; } }
        
        public CollectionModel[] Collections { get { return GetArray<CollectionModel>("collection"); } }
    }
}
