/*
 * Builds the body of an add-icons request: a changes list naming icon, a create list of temporary
 * numeric IDs, and one attributes block per icon keyed by its temporary ID. The IDs come from a
 * static counter shared by all instances, so each FillBody call takes the next run of numbers.
 * Icons that are already known are sent by reference; the others carry their timestamp and
 * flattened SVG.
 */
using Velvotro.Core.Enums;
using Velvotro.Core.Model;
using System;
using System.Text;

namespace Velvotro.Api.Sync.v_1._0._0
{
    public class AddIconsToCollectionModel : ApiRequest
    {
        readonly Collection _collection;
        readonly Icon[] _icons;

        /// <summary>
        /// Set once from the UTC clock when the type is first used. At hour 9, second 23 it is
        /// 1000000 + 9000 + 300000 = 1309000. Each request then moves it past the numbers it used.
        /// </summary>
        private static int _startIndex = 1000000 + DateTime.UtcNow.Hour * 1000 + DateTime.UtcNow.Second % 10 * 100000;

        public AddIconsToCollectionModel(Icon[] icons, Collection collection)
        {
            _icons = icons;
            _collection = collection;
        }

        protected override void FillBody(StringBuilder builder, Unit parent)
        {
            using (var changes = new Array("changes", builder)) {
                changes.Add("icon");
            }
            parent.And();
            using (var iconUnit = new Unit("icon", builder)) {
                // Copied before the counter moves, so the create list and the attribute keys use
                // the same numbers. With three icons and a start of 1309000, both use 1309000 to
                // 1309002, and the counter becomes 1309003.
                var startIndex = _startIndex;
                using (var created = new Array("create", builder)) {
                    _startIndex += _icons.Length;
                    for (int i = 0; i < _icons.Length; i++) {
                        created.Add("" + (startIndex + i));
                        // No comma after the last item; an empty icon array writes an empty list
                        // and an empty attributes object.
                        if (i < _icons.Length - 1) {
                            created.And();
                        }
                    }
                }
                iconUnit.And();
                using (new Unit("attributes", builder)) {
                    for (int i = 0; i < _icons.Length; i++) {
                        var icon = _icons[i];
                        using (var unit = new Unit("" + (startIndex + i), builder)) {
                            unit.Add("id", "" + (startIndex + i));
                            unit.And();
                            unit.Add("name", icon.Name);
                            unit.And();
                            unit.Add("collection", _collection.Id);
                            unit.And();
                            unit.Add("platform_code", GetPlatformCode(icon.Platform));
                            unit.And();
                            unit.Add("platform", GetPlatform(icon.Platform));
                            // Icons with a positive Id that are not Office are referenced through
                            // base_icon_id. Office icons and icons without an Id send
                            // created_datetime and svg instead.
                            if (icon.Id > 0 && icon.Platform != PlatformType.Office) {
                                unit.And();
                                unit.Add("base_icon_id", icon.Id);
                            } else {
                                unit.And();
                                // Format "s" gives yyyy-MM-ddTHH:mm:ss with no time zone.
                                unit.Add("created_datetime", icon.CreatedDate.ToString("s"));
                                unit.And();
                                unit.Add("svg", ClearSvg(icon));
                            }
                        }
                        if (i < _icons.Length - 1) {
                            // And on parent writes to the same builder, so this is the comma
                            // between two attribute blocks.
                            parent.And();
                        }
                    }
                }
            }
        }

        private static string ClearSvg(Icon icon)
        {
            // Tabs and line breaks become spaces so the SVG stays on one line; quotes and
            // backslashes are left to Escape inside Unit.Add.
            return icon.Svg.Replace('\t', ' ').Replace('\n', ' ').Replace('\r', ' ');
        }

        /// <summary>
        /// Unlisted platforms map to "any" here and to "Any" in GetPlatform.
        /// </summary>
        private string GetPlatformCode(PlatformType platform)
        {
            {
                switch (platform) {
                    case PlatformType.IOS7:
                        return "ios7";
                    case PlatformType.Win10:
                        return "win10";
                    case PlatformType.Win8:
                        return "win8";
                    case PlatformType.AndroidL:
                        return "androidL";
                    case PlatformType.Android:
                        return "android";
                    case PlatformType.Color:
                        return "color";
                    case PlatformType.Office:
                        return "office";
                    default:
                        return "any";
                }
            }
        }

        private string GetPlatform(PlatformType platform)
        {
            {
                switch (platform) {
                    case PlatformType.IOS7:
                        return "iPhone/iOS 7";
                    case PlatformType.Win10:
                        return "Windows 10/Threshold";
                    case PlatformType.Win8:
                        return "Windows 8/Metro";
                    case PlatformType.AndroidL:
                        return "Android L";
                    case PlatformType.Android:
                        return "Android";
                    case PlatformType.Color:
                        return "Color";
                    case PlatformType.Office:
                        return "Office";
                    default:
                        return "Any";
                }
            }
        }
    }
}
