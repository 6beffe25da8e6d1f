/*
 * Describes the server's database description as Newtonsoft.Json maps it from JSON keys: the
 * newest revision number, one entry per revision with its change counts and download URL, and a
 * metadata object read from the "single" key. SyncManager decides whether to sync from
 * LastRevision and looks up each revision's entry by ID.
 */
using System;
using Newtonsoft.Json;

namespace Velvotro.Sync
{
    [Serializable]
    public class DatabaseInfo_v2
    {
        /// <summary>
        /// A local revision number below this value starts a sync.
        /// </summary>
        [JsonProperty("last_revision")]
        public int LastRevision { get; set; }

        [JsonProperty("revisions")]
        public RevisionInfo[] Revisions { get; set; }

        [JsonProperty("single")]
        public MetaInfo Meta { get; set; }

        [Serializable]
        public class MetaInfo
        {
            [JsonProperty("bytesize")]
            public int Bytesize { get; set; }
            
            [JsonProperty("url")]
            public string Url { get; set; }
            
            [JsonProperty("md5")]
            public string HashMD5 { get; set; }
        }

        public class RevisionInfo
        {
            [JsonProperty("id")]
            public int ID { get; set; }
            
            [JsonProperty("timestamp")]
            public int Timestamp { get; set; }
            
            [JsonProperty("created")]
            public int CreatedCount { get; set; }
            
            [JsonProperty("updated")]
            public int UpdatedCount { get; set; }
            
            [JsonProperty("deleted")]
            public int Deleted { get; set; }
            
            [JsonProperty("bytesize")]
            public int Bytesize { get; set; }
            
            /// <summary>
            /// SyncManager passes this URL to the remote storage to download this revision's list
            /// of changes.
            /// </summary>
            [JsonProperty("url")]
            public string Url { get; set; }
        }
    }
}
