/*
 * Icon platforms, each tagged with a display title and an analytics name. Values fall into ranges:
 * main platforms start at 0, further icon sets at 100, and Unknown and extra platforms at 200.
 */
using Velvotro.Common;

namespace Velvotro
{
	public enum PlatformType
	{
		/// <summary>
		/// Zero is the default of an unset field, so a new Icon's Platform is Any until assigned.
		/// </summary>
		[DisplayName("All"), AnalyticsName("all")]
		Any = 0,

		[DisplayName("Windows 10"), AnalyticsName("win10")]
		Windows10 = 1,

		/// <summary>
		/// Windows takes its value from Windows10, so it is 2, IOS 3, Android_L 4 and Android 5;
		/// inserting a member here shifts them and changes the meaning of stored numbers.
		/// </summary>
		[DisplayName("Windows 8"), AnalyticsName("win8")]
		Windows,

		[DisplayName("iOS 10"), AnalyticsName("ios7")]
		IOS,

		[DisplayName("Material"), AnalyticsName("androidL")]
		Android_L,

		[DisplayName("Android 4"), AnalyticsName("android")]
		Android,


		/// <summary>
		/// Set explicitly, so Color stays 6 and Office 7 whatever happens above.
		/// </summary>
		[DisplayName("Color"), AnalyticsName("color")]
		Color = 6,

		[DisplayName("Office"), AnalyticsName("Office")]
		Office,


		[DisplayName("Personal"), AnalyticsName("Personal")]
		My = 100,

		[DisplayName("Small"), AnalyticsName("small")]
		Small = 101,

		/// <summary>
		/// Counting on from Small at 101 makes Bloomberg 102, FeatureIcons 103 and so on up to
		/// CodePages at 109.
		/// </summary>
		[DisplayName("Bloomberg"), AnalyticsName("bloomberg")]
		Bloomberg,

		[DisplayName("Feature Icons"), AnalyticsName("featureicons")]
		FeatureIcons,

		[DisplayName("Windows 8.1"), AnalyticsName("win81")]
		Windows81,

		[DisplayName("Feather"), AnalyticsName("feather")]
		Feather,

		[DisplayName("Line"), AnalyticsName("line")]
		Line,

		[DisplayName("Stencil"), AnalyticsName("stencil")]
		Stencil,

		[DisplayName("Custom"), AnalyticsName("custom")]
		Custom,

		[DisplayName("Code Pages"), AnalyticsName("codepages")]
		CodePages,

		[DisplayName("Unknown"), AnalyticsName("unknown")]
		Unknown = 200,

		/// <summary>
		/// None and Undefined mean every platform, as Any does; they carry its names, so the title
		/// is "All" whichever name ToString picks.
		/// </summary>
		[DisplayName("All"), AnalyticsName("all")]
		None = Any,

		[DisplayName("All"), AnalyticsName("all")]
		Undefined = Any,

		/// <summary>
		/// Set to 203, so MacOS is 204 and BlackBerry 205; no member takes 201 or 202.
		/// </summary>
		[DisplayName("Windows Phone"), AnalyticsName("winphone")]
		WindowsPhone = 203,

		[DisplayName("Mac OS"), AnalyticsName("macos")]
		MacOS,

		[DisplayName("BlackBerry"), AnalyticsName("blackberry")]
		BlackBerry,
	}
}
