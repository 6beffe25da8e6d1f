/*
 * Whether a platform's icons are multicoloured: Color and Office icons are, the icons of the
 * single-colour platforms are not, and for any other platform (user icons, unknown) it is not
 * known, so Icon.IsMulticolor looks at the SVG.
 */
namespace Velvotro.Core.Enums
{
    public static class PlatformTypeExtensions
    {
        public static bool? GetIsMultiColor(this PlatformType platform)
        {
            switch (platform)
            {
                case PlatformType.Color:
                case PlatformType.Office:
                    return true;
                case PlatformType.Windows10:
                case PlatformType.Windows:
                case PlatformType.IOS:
                case PlatformType.Android_L:
                case PlatformType.Android:
                    return false;
                default:
                    return null;
            }
        }
    }
}
