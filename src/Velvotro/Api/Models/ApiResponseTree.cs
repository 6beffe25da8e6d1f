/*
 * Lets callers walk a response by field name without a typed model: nodes and arrays come back as
 * further trees, and values as raw strings.
 */
using Newtonsoft.Json;

namespace Velvotro.Api.Models
{
    [JsonObject, JsonConverter(typeof(ApiJsonConverter<ApiResponseTree>))]
    public class ApiResponseTree : ApiResponseUnit
    {
        public ApiResponseTree GetNode(string name)
        {
            return Get<ApiResponseTree>(name);
        }

        public string GetValue(string name)
        {
            return Get(name);
        }

        public ApiResponseTree[] GetArray(string name)
        {
            return GetArray<ApiResponseTree>(name);
        }
    }
}
