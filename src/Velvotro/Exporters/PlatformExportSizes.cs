/*
 * The pixel sizes each platform exports, smallest first: the tables the export panel
 * (ExportersViewModel) offers per platform. BaseExporter reads a Size below 9 as a one-based
 * position in this list.
 */
namespace Velvotro.Exporters
{
    public static class PlatformExportSizes
    {
        public static int[] GetExportSizes(this PlatformType platform)
        {
            switch (platform)
            {
                case PlatformType.IOS:
                    return new[] { 32, 64, 96, 128, 192, 256, 512 };
                case PlatformType.Android:
                    return new[] { 26, 52, 104, 130, 182, 260, 520 };
                case PlatformType.WindowsPhone:
                case PlatformType.MacOS:
                    return new[] { 24, 48, 96, 144, 192, 252, 512 };
                case PlatformType.BlackBerry:
                    return new[] { 24, 48, 96, 144, 192, 252, 528 };
                case PlatformType.Office:
                    return new[] { 16, 30, 40, 80, 180, 240, 480 };
                default:
                    return new[] { 25, 50, 100, 150, 200, 250, 500 };
            }
        }
    }
}
