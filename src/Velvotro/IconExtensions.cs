/*
 * Maps a size index from 0 to 3 to an app ID suffix and to the matching pre-rendered SVG variant
 * stored on the icon.
 */
using Velvotro.Interfaces;

namespace Velvotro
{
    public static class IconExtensions
    {
        /// <summary>
        /// Passing -1 uses the icon's current SizeIndex. Index 0 yields the bare Id, while index 2,
        /// for example, yields "Id/2".
        /// </summary>
        public static string GetAppID(this Icon icon, int sizeIndex = -1)
        {
            if (sizeIndex == -1)
                sizeIndex = icon.SizeIndex;

            return sizeIndex == 0
                ? icon.Id
                : $"{icon.Id}/{sizeIndex}";
        }

        public static void SwitchSize(this Icon icon)
        {
            SwitchSize(icon, icon.SizeIndex);
        }

        /// <summary>
        /// Indexes outside 0 to 3 are ignored. If the variant for the index is missing, the current
        /// Svg is kept, but SizeIndex still changes.
        /// </summary>
        public static void SwitchSize(this Icon icon, int sizeIndex)
        {
            if (sizeIndex < 0 || sizeIndex > 3)
                return;
            if (sizeIndex == 0)
                icon.Svg = icon.SvgR16 ?? icon.Svg;
            else if (sizeIndex == 1)
                icon.Svg = icon.SvgR30 ?? icon.Svg;
            else if (sizeIndex == 2)
                icon.Svg = icon.SvgR40 ?? icon.Svg;
            else if (sizeIndex == 3)
                icon.Svg = icon.SvgR80 ?? icon.Svg;

            icon.SizeIndex = sizeIndex;
        }
    }
}
