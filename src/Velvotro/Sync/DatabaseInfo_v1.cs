/*
 * Models a sync database description read from JSON with Newtonsoft.Json: the latest revision
 * number, one entry per revision with change counts, byte size and URL, and a separate entry with
 * byte size, URL and MD5 hash. Each property is bound to its JSON key by JsonProperty, so the C#
 * names need not match the keys.
 */
using System;
using Newtonsoft.Json;

namespace Velvotro.Sync
{
    [Serializable]
    public class DatabaseInfo_v1
    {
        #region Properties

        [JsonProperty("last_revision")]
        public int LastRevision { get; set; }

        [JsonProperty("revisions")]
        public RevisionInfo[] Revisions { get; set; }
        /// <summary>
        /// Read from the JSON key "single", not "meta", so renaming the key on either side breaks
        /// the binding.
        /// </summary>
        [JsonProperty("single")]
        public MetaInfo Meta { get; set; }

        #endregion

        [Serializable]
        public class MetaInfo
        {
            #region Properties

            [JsonProperty("bytesize")]
            public int Bytesize { get; set; }
            [JsonProperty("url")]
            public string Url { get; set; }
            /// <summary>
            /// Kept as the string given in the JSON; nothing here computes or compares a hash.
            /// </summary>
            [JsonProperty("md5")]
            public string HashMD5 { get; set; }

            #endregion
        }
        public class RevisionInfo
        {
            #region Properties

            [JsonProperty("id")]
            public int ID { get; set; }
            [JsonProperty("timestamp")]
            public int Timestamp { get; set; }
            [JsonProperty("created")]
            public int CreatedCount { get; set; }
            [JsonProperty("updated")]
            public int UpdatedCount { get; set; }
            /// <summary>
            /// Like the other counts, filled from its JSON key; the C# name differs in style only.
            /// </summary>
            [JsonProperty("deleted")]
            public int Deleted { get; set; }
            [JsonProperty("bytesize")]
            public int Bytesize { get; set; }
            [JsonProperty("url")]
            public string Url { get; set; }

            #endregion
        }
    }
}
