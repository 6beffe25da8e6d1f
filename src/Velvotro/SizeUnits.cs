/*
 * Units an exporter's Size is measured in; Unknown is the default value 0.
 */
namespace Velvotro
{
	public enum SizeUnits
	{
		Unknown,
		PlatformDependent,
		Pixels,
		Percents
	}
}
