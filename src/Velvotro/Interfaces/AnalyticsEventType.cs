/*
 * Lists the kinds of analytics event, with one unlock event for each of the five export formats.
 */
namespace Velvotro.Interfaces
{
	public enum AnalyticsEventType
	{
		notfound,
		unlocksvg,
		unlockpdf,
		unlockpng,
		unlockeps,
		unlockico,
		faq,
		renew,
		upgrade,
		compare,
		reinstall
	}
}
