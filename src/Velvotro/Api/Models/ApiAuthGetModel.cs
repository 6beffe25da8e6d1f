/*
 * Auth section of a response; UserID parses the "user_id" text as an int and caches the result.
 */
using Newtonsoft.Json;

namespace Velvotro.Api.Models
{
    [JsonObject]
    [JsonConverter(typeof(ApiJsonConverter<ApiAuthGetModel>))]
    public class ApiAuthGetModel : ApiResponseUnit
    {
        public int UserID => Get("user_id", int.Parse);
    }
}
