/*
 * Contract for exporting an icon in one format at a selected size and color, either through
 * ExportIcon, which reports success as a bool, or as SVG bytes.
 */
using System.Windows.Media;

namespace Velvotro.Interfaces
{
	public interface IIconExporter
	{
		FormatType Type { get; }
		string Name { get; }
		string FileExtension { get; }
		string MimeType { get; }
		int Size { get; }
		SizeUnits Units { get; }
		int SizeIndex { get; set; }

		bool ExportIcon(Icon icon, Color color, string exportPath = null);

		byte[] GetIconSvgData(Icon icon, Color color);

		int GetPlatformSize(PlatformType platform);
	}
}
