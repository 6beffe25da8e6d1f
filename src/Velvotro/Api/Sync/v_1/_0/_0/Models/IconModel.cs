/*
 * Wraps one icon entry of a sync API response. Properties read named fields through the inherited
 * Get, parsing numbers and dates on access and reading features as a nested IconFeaturesModel.
 * GetDomain builds the core Icon from these values, maps the platform code to a PlatformType and
 * derives the coloring flag from that platform.
 */
using System;
using Newtonsoft.Json;
using Velvotro.Api.Exceptions;
using Velvotro.Core.Interfaces;
using Velvotro.Core.Enums;
using DomainModel = Velvotro.Core.Model.Icon;

namespace Velvotro.Api.Sync.v_1._0._0.Models
{
    [JsonObject]
    [JsonConverter(typeof(ApiJsonConverter<IconModel>))]
    public class IconModel : ApiResponseUnit, IDomainSource<DomainModel>
    {
        public int ID
        {
            get { return Get("id", int.Parse); }
        }

        public string Name
        {
            get { return Get("name"); }
        }

        public string XmlSvg
        {
            get { return Get("svg"); }
        }

        public long BaseIconID
        {
            // A null or empty base_icon_id becomes 0 rather than reaching long.Parse, and "42"
            // gives 42.
            get { return Get("base_icon_id", s => string.IsNullOrEmpty(s) ? 0 : long.Parse(s)); }
        }

        public DateTime Created
        {
            get { return Get("created", DateTime.Parse); }
        }

        public string Platform
        {
            get { return Get("platform"); }
        }

        public string PlatformCode
        {
            get { return Get("platform_code"); }
        }

        public IconFeaturesModel Features
        {
            get { return Get<IconFeaturesModel>("features"); }
        }

        public DomainModel GetDomain()
        {
            var icon = new DomainModel
            {
                Id = ID,
                Name = Name,
                Svg = XmlSvg,
                Category = Platform,
                Bitmap = Features.IsBitmap, 
                Vector = Features.IsVector,
                CreatedDate = Created,
                Platform = GetPlatform(),
                UnknownColoring = true
            };

            // Replaces the initial true: coloring is unknown only for Unknow or Other. For
            // example, "ios7" gives iOS and false, while an unlisted code gives Unknow and true.
            icon.UnknownColoring = icon.Platform == PlatformType.Unknow || icon.Platform == PlatformType.Other;

            return icon;
        }

        /// <summary>
        /// Compares PlatformCode by exact, case-sensitive equality. Any code not listed, including
        /// null, falls through to Unknow.
        /// </summary>
        PlatformType GetPlatform()
        {
            if (PlatformCode == "ios7")
                return PlatformType.iOS;
            if (PlatformCode == "win10")
                return PlatformType.WindowsThreshold;
            if (PlatformCode == "win8")
                return PlatformType.WindowsEight;
            if (PlatformCode == "androidL")
                return PlatformType.AndroidL;
            if (PlatformCode == "android")
                return PlatformType.Android;
            if (PlatformCode == "color")
                return PlatformType.Colored_Icon;
            if (PlatformCode == "office")
                return PlatformType.Office;

            return PlatformType.Unknow;
        }
    }
}
