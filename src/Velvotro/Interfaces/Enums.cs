/*
 * Declares the platform styles and the units a size can be measured in. Attributes give each
 * platform value a display label and, in most cases, an analytics key.
 */
#pragma warning disable 1587
/// <summary>
/// Contains common enums used widely each in prog
/// </summary>
#pragma warning restore 1587

using Velvotro.Common;

namespace Velvotro.Interfaces
{
    public enum PlatformType
    {
        [DisplayName("All")]
        [AnalyticsName("all")]
        Any,
		[DisplayName("Windows 10")]
		[AnalyticsName("win10")]
		Windows10,
        [DisplayName("Windows 8")]
        [AnalyticsName("win8")]
        Windows,
        /// <summary>
        /// The analytics key differs from the display label here, so code reading the attribute
        /// gets ios7 for this value.
        /// </summary>
        [DisplayName("iOS 9")]
        [AnalyticsName("ios7")]
        IOS,
		[DisplayName("Material")]
		[AnalyticsName("androidL")]
		Android_L,
		[DisplayName("Android 4")]
        [AnalyticsName("android")]
        Android,
        [DisplayName("Color")]
        [AnalyticsName("color")]
        Color,
        [DisplayName("Office")]
        [AnalyticsName("Office")]
        Office,
        /// <summary>
        /// This value has a display label but no analytics key.
        /// </summary>
        [DisplayName("My Icons")]
        My
    }

    public enum SizeUnits
    {
        Unknown,
        PlatformDependent,
        Pixels
    }
}
