/*
 * Reads one icon record and converts it to a domain Icon. The numeric id becomes both the string
 * Id and OriginId, and the platform field is copied as Category. The platform code is mapped to a
 * PlatformType, which also decides UnknownColoring.
 */
using System;

using Velvotro.Interfaces;
using Velvotro.Api.Models;
using Velvotro.Interfaces.Interfaces;

using Newtonsoft.Json;

namespace Velvotro.Api.Sync.v_1_0_0.Models
{
    [JsonObject, JsonConverter(typeof(ApiJsonConverter<IconModel>))]
    public class IconModel : ApiResponseUnit, IDomainSource<Icon>
    {
        public long ID { get { return Get("id", long.Parse); } }

        public string Name { get { return Get("name"); } }

        public string XmlSvg { get { return Get("svg"); } }

        /// <summary>
        /// A missing or empty base id gives 0 instead of throwing; any other non-numeric value
        /// still throws from long.Parse.
        /// </summary>
        public long BaseIconID { get { return Get("base_icon_id", s => string.IsNullOrEmpty(s) ? 0 : long.Parse(s)); } }

        public DateTime Created { get { return Get("created", DateTime.Parse); } }

        public string Platform { get { return Get("platform"); } }

        public string PlatformCode { get { return Get("platform_code"); } }

        public IconFeaturesModel Features { get { return Get<IconFeaturesModel>("features"); } }

        public Icon GetDomain()
        {
            // Id is the decimal text of ID, so 4521 becomes "4521". The bitmap and vector flags
            // come from the nested features object.
            var icon = new Icon
            {
                Id = ID.ToString(),
                OriginId = ID,
                BaseId = BaseIconID,
                Name = Name,
                Svg = XmlSvg,
                Category = Platform,
                Bitmap = Features.IsBitmap,
                Vector = Features.IsVector,
                CreatedDate = Created,
                Platform = GetPlatform(),
                UnknownColoring = true
            };

            // Replaces the initializer's true. For example, code "win10" maps to Windows10 and
            // gives false, while an unlisted code maps to None and gives true.
            icon.UnknownColoring = icon.Platform == PlatformType.None || icon.Platform == PlatformType.Custom;

            return icon;
        }

        /// <summary>
        /// Compares exact, case-sensitive strings, so "Win10" falls through to None.
        /// </summary>
        PlatformType GetPlatform()
        {
            if (PlatformCode == "ios7")
                return PlatformType.IOS;

            if (PlatformCode == "win10")
                return PlatformType.Windows10;

            if (PlatformCode == "win8")
			{
                return PlatformType.Windows;
			}

            if (PlatformCode == "androidL")
                return PlatformType.Android_L;

            if (PlatformCode == "android")
                return PlatformType.Android;

            if (PlatformCode == "color")
                return PlatformType.Color;

            if (PlatformCode == "office")
                return PlatformType.Office;

            return PlatformType.None;
        }
    }
}
