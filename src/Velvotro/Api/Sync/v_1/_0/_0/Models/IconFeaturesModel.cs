/*
 * Wraps the features object of an icon response. It exposes three flags whose raw text
 * StringToBoolConverter maps to bool.
 */
using Newtonsoft.Json;
using Velvotro.Api.Exceptions;

namespace Velvotro.Api.Sync.v_1._0._0.Models
{
    [JsonObject]
    [JsonConverter(typeof(ApiJsonConverter<IconFeaturesModel>))]
    public class IconFeaturesModel : ApiResponseUnit
    {
        public bool IsNoLink
        {
            get { return Get("nolink", StringToBoolConverter); }
        }

        public bool IsBitmap
        {
            get { return Get("bitmap", StringToBoolConverter); }
        }

        public bool IsVector
        {
            get { return Get("vector", StringToBoolConverter); }
        }

        /// <summary>
        /// Only the exact text "1" counts as true; "0", "true", an empty string or null all give
        /// false.
        /// </summary>
        static bool StringToBoolConverter(string str)
        {
            return str == "1";
        }
    }
}
