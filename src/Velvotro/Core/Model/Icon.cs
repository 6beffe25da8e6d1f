/*
 * Icon model that keeps part of its state in two nested records: Id, Platform and Popularity go
 * through IconIndexData, and CreatedDate goes through IconSearchData. Both records are protobuf
 * contracts, so Clone can deep-copy them with Serializer.DeepClone, and IsMulticolor works out and
 * caches whether the icon uses colour.
 */
using System;
using System.Text.RegularExpressions;
using ProtoBuf;
using Velvotro.Core.Enums;

namespace Velvotro.Core.Model
{
    [Serializable, ProtoContract]
    public class Icon
    {
        public IconIndexData IconIndex { get; set; }

        public IconSearchData SearchIndex { get; set; }

        [ProtoMember(1)]
        public string Id
        {
            // Id, Platform and Popularity dereference IconIndex with no null check, so IconIndex
            // must be set first.
            get => IconIndex.Id;
            set => IconIndex.Id = value;
        }

        [ProtoMember(2)]
        public string Name { get; set; }

        [ProtoMember(3)]
        public PlatformType Platform
        {
            get => IconIndex.Platform;
            set => IconIndex.Platform = value;
        }

        [ProtoMember(4)]
        public string Category { get; set; }

        [ProtoMember(5)]
        public string SubCategory { get; set; }

        [ProtoMember(6)]
        public string[] Tags { get; set; }

        [ProtoMember(7)]
        public DateTime CreatedDate
        {
            // Reads as DateTime.MinValue when SearchIndex is null, and setting it creates
            // SearchIndex on demand; the index-taking constructor leaves SearchIndex null.
            get => SearchIndex?.CreatedDate ?? DateTime.MinValue;
            set
            {
                if (SearchIndex == null) SearchIndex = new IconSearchData();
                SearchIndex.CreatedDate = value;
            }
        }

        [ProtoMember(8)]
        public long Popularity
        {
            get => IconIndex.Popularity;
            set => IconIndex.Popularity = value;
        }

        public string Svg { get; set; }

        public string SvgS { get; set; }

        public bool IsSvgDataLoaded => Svg != null || SvgS != null;

        public bool Bitmap { get; set; }

        public bool Vector { get; set; }

        public bool? IsMulticolorForce { get; set; }

        /// <summary>
        /// Matches '#' followed by six or more hex digits, such as "#FF0000"; the short form "#F00"
        /// does not match.
        /// </summary>
        public static Regex IsColorRegex { get; } = new Regex("#[A-Fa-f0-9]{6,8}", RegexOptions.Compiled);

        public Icon()
        {
            Vector = true;
            Bitmap = true;
            IconIndex = new IconIndexData();
            SearchIndex = new IconSearchData();
        }

        public Icon(IconIndexData index)
        {
            IconIndex = index;
            Vector = true;
            Bitmap = true;
        }

        public Icon Clone(string newId)
        {
            // MemberwiseClone shares Svg and Tags with the source, so only the index records are
            // deep-copied, letting the new Id leave the source unchanged.
            var icon = (Icon)MemberwiseClone();
            icon.IconIndex = Serializer.DeepClone(IconIndex);
            icon.SearchIndex = Serializer.DeepClone(SearchIndex);
            icon.Id = newId;
            return icon;
        }

        public bool IsMulticolor
        {
            get
            {
                // A stored value wins, then the platform answer, then a scan of Svg; a found
                // colour is cached as true, but a false scan result is not cached.
                if (IsMulticolorForce.HasValue)
                    return IsMulticolorForce.Value;
                IsMulticolorForce = Platform.GetIsMultiColor();
                if (IsMulticolorForce.HasValue)
                    return IsMulticolorForce.Value;
                if (Svg == null)
                    return false;

                if (IsColorRegex.Match(Svg).Success)
                {
                    IsMulticolorForce = true;
                    return true;
                }

                return false;
            }
        }
    }
}
