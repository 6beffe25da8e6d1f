/*
 * Untyped navigation over a response. Its public wrappers read a child object, a text value or an
 * array of child objects by name, and the base class parses each one lazily and caches it.
 */
using Newtonsoft.Json;

namespace Velvotro.Api
{
    [JsonObject]
    [JsonConverter(typeof(ApiJsonConverter<ApiResponseTree>))]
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
