/*
 * Reads a JSON object into a new T by storing each top-level property as text under its name, and
 * leaves parsing of nested values to the typed getters of ApiResponseUnit. Writing is not
 * supported.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace Velvotro.Api
{
    public class ApiJsonConverter<T> : JsonConverter where T : ApiResponseUnit, new()
    {
        /// <summary>
        /// This property has no setter or initializer, so it is false and Json.NET does not send
        /// serialization through WriteJson.
        /// </summary>
        public override bool CanWrite { get; }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotImplementedException("Write Json is not implemented");
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null) {
                return null;
            }

            var jObject = JObject.Load(reader);

            var response = new T();
            foreach (var property in jObject.Properties()) {
                // JToken.ToString gives a scalar's bare value (42 becomes "42") and gives a nested
                // object or array as JSON text, which the getters parse again later.
                response.AddStringModel(property.Name, property.Value.ToString());
            }
            return response;
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(T);
        }
    }
}
