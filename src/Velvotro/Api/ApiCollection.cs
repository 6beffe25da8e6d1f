/*
 * Plain name-to-text container that GetArray uses to split an array value into its elements.
 */
using Newtonsoft.Json;

namespace Velvotro.Api
{
    [JsonObject]
    [JsonConverter(typeof(ApiJsonConverter<ApiCollection>))]
    public class ApiCollection : ApiResponseUnit
    {
    }
}
