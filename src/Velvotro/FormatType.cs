/*
 * Export formats an exporter reports and licence checks are asked about.
 */
namespace Velvotro
{
	public enum FormatType
	{
		Png,
		Svg,
		Eps,
		Pdf,
		Ico,
		Favicon,
		Xaml,
		Sketch,
		Figma
	}
}
