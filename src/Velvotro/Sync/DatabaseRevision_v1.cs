/*
 * Models one revision as a list of changes, each with an icon id, an action string and a data
 * payload whose JSON shape varies. DataConverter is attached only to Change.Data: it loads the raw
 * token and picks the concrete type from that shape, so an array becomes a DataUpdate holding
 * op/path/value operations and any other token becomes a DataCreate. The converter only reads;
 * writing falls back to default serialization.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Velvotro.Sync
{
    [Serializable]
    public class DatabaseRevision_v1
    {
        #region Properties

        /// <summary>
        /// Has no JsonProperty, so Newtonsoft matches it by its own name, case-insensitively.
        /// </summary>
        public int ID { get; set; }
        [JsonProperty("changes")]
        public Change[] Changes { get; set; }
        
        #endregion

        [Serializable]
        public class Change
        {
            #region Properties

            [JsonProperty("icon_id")]
            public int IconID { get; set; }
            /// <summary>
            /// Kept as text only; the converter never consults it when choosing the payload type.
            /// </summary>
            [JsonProperty("action")]
            public string Action { get; set; }
            [JsonProperty("data")]
            [JsonConverter(typeof(DataConverter))]
            public DataChange Data { get; set; }

            #endregion
        }
        [Serializable]
        public abstract class DataChange
        {
        }
        [Serializable]
        public class DataCreate : DataChange
        {
            #region Properties

            /// <summary>
            /// The created icon's id comes from "id" here, while Change.IconID comes from
            /// "icon_id".
            /// </summary>
            [JsonProperty("id")]
            public int IconID { get; set; }
            [JsonProperty("canonical_name")]
            public string Name { get; set; }
            [JsonProperty("platform")]
            public string Platform { get; set; }
            [JsonProperty("category")]
            public string Category { get; set; }
            [JsonProperty("categories")]
            public string[] Categories { get; set; }
            [JsonProperty("created")]
            public int Created { get; set; }
            [JsonProperty("tags")]
            public string[] Tags { get; set; }
            [JsonProperty("copyright")]
            public bool Copyright { get; set; }
            [JsonProperty("svg")]
            public string XmlSvg { get; set; }
            [JsonProperty("popularity")]
            public int Popularity { get; set; }

            #endregion
        }
        [Serializable]
        public class DataUpdate : DataChange
        {
            #region Properties

            /// <summary>
            /// Has no JsonProperty because the converter fills it from the bare array, not from a
            /// keyed field.
            /// </summary>
            public Operation[] Operations { get; set; }

            #endregion

            [Serializable]
            public class Operation
            {
                #region Properties

                [JsonProperty("op")]
                public string Type { get; set; }
                [JsonProperty("path")]
                public string Path { get; set; }
                [JsonProperty("value")]
                public string Value { get; set; }

                #endregion
            }
        }

        private class DataConverter : JsonConverter
        {
            #region JsonConverter impl

            public override bool CanConvert(Type objectType)
            {
                // Accepts any type, which is harmless here only because the converter is applied
                // through the attribute on Change.Data.
                return true;
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                var token = JToken.Load(reader);
                DataChange result;
                // The token's shape alone picks the type; for example "data":
                // [{"op":"replace","path":"/name","value":"x"}] becomes a DataUpdate with one
                // Operation, while "data": {"id":5,...} becomes a DataCreate with IconID 5.
                if (token.Type == JTokenType.Array)
                {
                    // Each operation's value binds to a string property.
                    var operations = token.ToObject<DataUpdate.Operation[]>();
                    result = new DataUpdate
                    {
                        Operations = operations
                    };
                }
                else
                    result = token.ToObject<DataCreate>();
                return result;
            }

            public override bool CanWrite
            {
                // With this false, Newtonsoft serializes Data by default rules and does not call
                // WriteJson.
                get { return false; }
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                throw new NotSupportedException();
            }

            #endregion
        }
    }
}
