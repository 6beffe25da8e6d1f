/*
 * Extension method that is true only for the two colored platform values, Color and
 * ColorNeueHandDrawn.
 */
using Velvotro.Core.Enums;

namespace Velvotro
{
    public static class PlatformExtensions
    {
        public static bool IsColor(this PlatformType platform)
        {
            return platform == PlatformType.Color || platform == PlatformType.ColorNeueHandDrawn;
        }
    }
}
