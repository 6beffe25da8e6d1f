/*
 * Wraps one collection entry from a sync API response. Each property reads a named field through
 * the inherited Get, converting the text with int, DateTime or bool parsing where needed.
 * GetDomain copies these values into the core Collection domain object.
 */
using System;
using Newtonsoft.Json;
using Velvotro.Api.Exceptions;
using Velvotro.Core.Interfaces;
using DomainModel = Velvotro.Core.Model.Collection;

namespace Velvotro.Api.Sync.v_1._0._0.Models
{
    [JsonObject]
    [JsonConverter(typeof(ApiJsonConverter<CollectionModel>))]
    public class CollectionModel : ApiResponseUnit, IDomainSource<DomainModel>
    {
        public string ID
        {
            get { return Get("id"); }
        }

        public int Revision
        {
            get { return Get("revision", int.Parse); }
        }

        public DateTime Created
        {
            // DateTime.Parse reads the text using the current culture's formats.
            get { return Get("created_datetime", DateTime.Parse); }
        }

        public DateTime Modified
        {
            get { return Get("modified_datetime", DateTime.Parse); }
        }

        public int IconsCount
        {
            get { return Get("icons_count", int.Parse); }
        }

        public string Name
        {
            get { return Get("name"); }
        }

        public bool IsDefault
        {
            // bool.Parse accepts only "True" or "False", ignoring case and surrounding whitespace,
            // so a "1" or "0" field would throw here.
            get { return Get("default", bool.Parse); }
        }

        public bool IsRecentlyDownloaded
        {
            get { return Get("recently_downloaded", bool.Parse); }
        }

        /// <summary>
        /// Copies the identity, name, revision, both timestamps and the two flags, so each of those
        /// getters runs once while the object is built.
        /// </summary>
        public DomainModel GetDomain()
        {
            return new DomainModel
            {
                Id = ID,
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
