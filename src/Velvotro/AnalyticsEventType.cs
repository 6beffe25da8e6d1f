/*
 * Names analytics events: format unlocks, help and licence actions, and clicked pro, upgrade or
 * renewal links.
 */
namespace Velvotro {
	public enum AnalyticsEventType {
		notfound,
		unlocksvg,
		unlockpdf,
		unlockpng,
		unlockeps,
		unlockico,
		unlockxaml,
		faq,
		renew,
		upgrade,
		compare,
		reinstall,
		ClickedProLink,
		ClickedUpgradeLink,
		ClickedRenewLicenseLink
	}
}
