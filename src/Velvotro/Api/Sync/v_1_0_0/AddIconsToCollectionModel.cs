/*
 * Builds the JSON body of a sync request that adds a batch of icons to a collection. The body is
 * written through the Array and Unit writers onto the StringBuilder that ApiRequest passes to
 * FillBody. Each icon gets a numeric temporary id from a counter shared by all instances. The ids
 * appear once in the create list and again as keys of the per-icon attributes, in the same order
 * as the icons array. SyncService later pairs the ids in the server's reply with the icons by that
 * order.
 */
using System;
using System.Text;
using Velvotro.Api.Models;
using Velvotro.Interfaces;
using NLog;

namespace Velvotro.Api.Sync.v_1_0_0
{
	public class AddIconsToCollectionModel : ApiRequest
	{
		private readonly Collection _collection;
		private readonly Icon[] _icons;
		private static readonly Logger Log = LogManager.GetCurrentClassLogger();
		/// <summary>
		/// Static, so every instance draws from one running counter. It is seeded from the UTC
		/// clock when the type initializes: at 14:05:37 it is 1000000 + 14*1000 + 7*100000 =
		/// 1714000.
		/// </summary>
		private static int _startIndex = 1000000 + DateTime.UtcNow.Hour*1000 + DateTime.UtcNow.Second%10 * 100000;

		public AddIconsToCollectionModel(Icon[] icons, Collection collection)
		{
			_icons = icons;
			_collection = collection;
		}

		protected override void FillBody(StringBuilder builder, Unit parent)
		{
			using (var changes = new Array("changes", builder))
			{
				changes.Add("icon");
			}
			parent.And();
			using (var iconUnit = new Unit("icon", builder))
			{
				// Both loops below restart from this captured value, so the create list and the
				// attribute keys carry the same ids.
				int startIndex = _startIndex;
				using (var createArray = new Array("create", builder))
				{
					// Reserves the whole range at once. With start 1714000 and three icons, this
					// request uses 1714000 to 1714002 and the next one starts at 1714003.
					_startIndex += _icons.Length;
					var localStart = startIndex;
					for (var index = 0; index < _icons.Length; index++)
					{
						createArray.Add($"{localStart}");
						// Separators go between entries only, never after the last one.
						if (index < _icons.Length - 1)
						{
							createArray.And();
						}
						localStart++;
					}
				}
				iconUnit.And();
				using (var attributes = new Unit("attributes", builder))
				{
					int localStart = startIndex;
					for (var index = 0; index < _icons.Length; index++)
					{
						var icon = _icons[index];
						using (var iconAttributes = new Unit($"{localStart}", builder))
						{
							iconAttributes.Add("id", $"{localStart}");
							iconAttributes.And();
							iconAttributes.Add("name", icon.Name);
							iconAttributes.And();
							iconAttributes.Add("collection", _collection.OriginID);
							iconAttributes.And();
							iconAttributes.Add("platform_code", GetPlatformCode(icon.Platform));
							iconAttributes.And();
							iconAttributes.Add("platform", GetPlatform(icon.Platform));
							// An icon that has a server id and is not Office is sent as a
							// reference through base_icon_id. A new icon, or any Office icon,
							// instead carries its creation time in sortable ISO 8601 form and its
							// SVG text.
							if (icon.OriginId > 0 && icon.Platform != PlatformType.Office)
							{
								iconAttributes.And();
								iconAttributes.Add("base_icon_id", icon.OriginId);
							}
							else
							{
								iconAttributes.And();
								iconAttributes.Add("created_datetime", icon.CreatedDate.ToString("s"));
								iconAttributes.And();
								iconAttributes.Add("svg", ClearSvg(icon));
							}
						}
						if (index < _icons.Length - 1)
						{
							attributes.And();
						}
						localStart++;
					}
				}
			}
		}

		private static string ClearSvg(Icon icon)
		{
			// Flattens whitespace so the SVG fits on one line; Unit.Add escapes quotes and backslashes.
			return icon.Svg.Replace('\t', ' ').Replace('\n', ' ').Replace('\r', ' ');
		}

		private string GetPlatformCode(PlatformType platform)
		{
			if (platform == PlatformType.IOS) return "ios7";
			if (platform == PlatformType.Windows10) return "win10";
			if (platform == PlatformType.Windows) return "win8";
			if (platform == PlatformType.Android_L) return "androidL";
			if (platform == PlatformType.Android) return "android";
			if (platform == PlatformType.Color) return "color";
			if (platform == PlatformType.Office) return "office";
			return "any";
		}

		private string GetPlatform(PlatformType platform)
		{
			if (platform == PlatformType.IOS) return "iPhone/iOS 7";
			if (platform == PlatformType.Windows10) return "Windows 10/Threshold";
			if (platform == PlatformType.Windows) return "Windows 8/Metro";
			if (platform == PlatformType.Android_L) return "Android L";
			if (platform == PlatformType.Android) return "Android";
			if (platform == PlatformType.Color) return "Color";
			if (platform == PlatformType.Office) return "Office";
			return "Any";
		}
	}
}
