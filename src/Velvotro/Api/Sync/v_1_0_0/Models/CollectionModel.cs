/*
 * Reads one collection record from a response and converts it to a domain Collection. Each
 * property re-reads and re-parses its field on every access, so GetDomain parses each field once
 * while it builds the object.
 */
using System;

using Velvotro.Interfaces;
using Velvotro.Api.Models;
using Velvotro.Interfaces.Interfaces;

using Newtonsoft.Json;

namespace Velvotro.Api.Sync.v_1_0_0.Models
{
    [JsonObject, JsonConverter(typeof(ApiJsonConverter<CollectionModel>))]
    public class CollectionModel : ApiResponseUnit, IDomainSource<Collection>
    {
        public string ID { get { return Get("id"); } }
        
        /// <summary>
        /// int.Parse throws FormatException on a non-numeric value, an empty string included.
        /// </summary>
        public int Revision { get { return Get("revision", int.Parse); } }

        public DateTime Created { get { return Get("created_datetime", DateTime.Parse); } }

        public DateTime Modified { get { return Get("modified_datetime", DateTime.Parse); } }

        public int IconsCount { get { return Get("icons_count", int.Parse); } }

        public string Name { get { return Get("name"); } }

        /// <summary>
        /// bool.Parse accepts only "true" or "false" in any letter case, so "1" throws here, while
        /// IconFeaturesModel reads "1" as true.
        /// </summary>
        public bool IsDefault { get { return Get("default", bool.Parse); } }

        public bool IsRecentlyDownloaded { get { return Get("recently_downloaded", bool.Parse); } }

        public Collection GetDomain()
        {
            // The same server id string fills both Id and OriginID.
            return new Collection
            {
                Id = ID,
                OriginID = ID,
                Name = Name,
                Revision = Revision,
                Created = Created,
                Modified = Modified,
                IsDefault = IsDefault,
                IsRecentlyDownloaded = IsRecentlyDownloaded
            };
        }
    }
}
