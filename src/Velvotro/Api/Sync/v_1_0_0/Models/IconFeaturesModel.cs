/*
 * Reads an icon's feature flags, which the service sends as strings.
 */
using Velvotro.Api.Models;

using Newtonsoft.Json;

namespace Velvotro.Api.Sync.v_1_0_0.Models
{
    [JsonObject, JsonConverter(typeof(ApiJsonConverter<IconFeaturesModel>))]
    public class IconFeaturesModel : ApiResponseUnit
    {
        public bool IsNoLink { get { return Get("nolink", StringToBoolConverter); } }

        public bool IsBitmap { get { return Get("bitmap", StringToBoolConverter); } }

        public bool IsVector { get { return Get("vector", StringToBoolConverter); } }

        /// <summary>
        /// Only the exact string "1" gives true: "0", "true", an empty string and null all give
        /// false.
        /// </summary>
        static bool StringToBoolConverter(string str)
        {
            return str == "1";
        }
    }
}
