/*
 * Saves an icon as a favicon: an ICO file of the sizes it is created with.
 */
namespace Velvotro.Exporters
{
    public class FaviconExporter : IcoExporter
    {
        public override FormatType Type => FormatType.Favicon;
    }
}
