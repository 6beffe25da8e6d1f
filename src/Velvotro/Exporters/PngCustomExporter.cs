/*
 * PNG exporter whose Size and platform size both return a settable CustomSize, which starts at 50
 * in percent units for every platform.
 */
using Velvotro.Interfaces;

namespace Velvotro.Exporters
{
    public class PngCustomExporter : PngExporter
    {
        private const int DefaultSize = 50;

        public int CustomSize { get; set; }

        public override int Size => CustomSize;

        public PngCustomExporter() : base("PNG", DefaultSize, SizeUnits.Percents)
        {
            CustomSize = DefaultSize;
        }

        public override int GetPlatformSize(PlatformType platform)
        {
            return CustomSize;
        }
    }
}
