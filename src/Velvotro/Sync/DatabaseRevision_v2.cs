/*
 * Models one downloaded revision as a list of changes, each naming an icon, an action string and a
 * data payload. The JSON shape of the payload decides its type. DataConverter loads the payload as
 * a token: a JSON array becomes a DataUpdate holding patch-style operations (op, path, value), and
 * any other token becomes a DataCreate carrying the full icon record. SyncManager switches on
 * Action and casts Data to the matching subtype, so the action and the payload shape must agree.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Velvotro.Sync
{
    [Serializable]
    public class DatabaseRevision_v2
    {
        /// <summary>
        /// This is not mapped from the JSON; SyncManager sets it after download from the revision
        /// number it requested.
        /// </summary>
        public int ID { get; set; }

        [JsonProperty("changes")]
        public Change[] Changes { get; set; }

        [Serializable]
        public class Change
        {
            [JsonProperty("icon_id")] public string IconID { get; set; }

            [JsonProperty("action")] public string Action { get; set; }

            [JsonProperty("data")]
            [JsonConverter(typeof(DataConverter))]
            public DataChange Data { get; set; }


        }

        [Serializable]
        public abstract class DataChange
        {
            /// <summary>
            /// DataConverter never fills this, so it stays unset on both subtypes when read through
            /// the converter.
            /// </summary>
            public string JsonSource { get; set; }
        }

        [Serializable]
        public class DataCreate : DataChange
        {
            [JsonProperty("id")]
            public string IconID { get; set; }
            
            [JsonProperty("canonical_name")]
            public string Name { get; set; }
            
            [JsonProperty("platform")]
            public string Platform { get; set; }
            
            [JsonProperty("category")]
            public string Category { get; set; }
            
            [JsonProperty("categories")]
            public string[] Categories { get; set; }
            
            [JsonProperty("subcategories")]
            public Dictionary<string, string> SubCategories { get; set; }
            
            [JsonProperty("created")]
            public int Created { get; set; }
            
            [JsonProperty("tags")]
            public string[] Tags { get; set; }
            
            [JsonProperty("copyright")]
            public bool Copyright { get; set; }
            
            [JsonProperty("files")]
            public SvgSet Svg { get; set; }
            
            [JsonProperty("popularity")]
            public int Popularity { get; set; }
            
            [JsonProperty("common_icon_id")]
            public string CommonIconID { get; set; }

            [Serializable]
            public class SvgSet
            {
                [JsonProperty("svg")]
                public string Svg { get; set; }
                
                /// <summary>
                /// The key contains a dot, so it needs an explicit mapping; update operations refer
                /// to it by the path /files/svg.simplified.
                /// </summary>
                [JsonProperty("svg.simplified")]
                public string SvgSimplified { get; set; }
            }
        }

        [Serializable]
        public class DataUpdate : DataChange
        {
            /// <summary>
            /// This has no JsonProperty because DataConverter fills it from the payload array
            /// itself rather than from a named key.
            /// </summary>
            public Operation[] Operations { get; set; }

            [Serializable]
            public class Operation
            {
                [JsonProperty("op")]
                public string Type { get; set; }

                [JsonProperty("path")]
                public string Path { get; set; }

                /// <summary>
                /// Typed as object, so it holds whatever Newtonsoft produced for the JSON value;
                /// SyncManager reads it only through ToString.
                /// </summary>
                [JsonProperty("value")]
                public object Value { get; set; }
            }
        }

        // Кастомный конвертер для поля data
        private class DataConverter : JsonConverter
        {
            /// <summary>
            /// Accepts any type; the converter reaches Data through the attribute on Change.
            /// </summary>
            public override bool CanConvert(Type objectType)
            {
                return true; // Позволяет конвертировать object в любой тип
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                // Loading the whole token first lets the code inspect its shape before choosing a
                // target type; a JSON null is not an array, so it takes the DataCreate branch.
                JToken jToken = JToken.Load(reader);
                DataChange result;
                if (jToken.Type == JTokenType.Array)
                {
                    var operations = jToken.ToObject<DataUpdate.Operation[]>();
                    result = new DataUpdate{Operations = operations};
                }
                else
                {
                    result = jToken.ToObject<DataCreate>();
                } 

                return result;
            }

            /// <summary>
            /// With CanWrite false, the serializer writes Data by its default contract and never
            /// calls WriteJson.
            /// </summary>
            public override bool CanWrite => false;

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                throw new NotSupportedException();
            }
        }
    }
}
