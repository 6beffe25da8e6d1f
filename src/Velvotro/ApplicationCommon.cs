/*
 * Process-wide static state and helpers: a pricing link, a label constant, an icon count, a
 * license hash and email, a URL opener, and a check for which category names are free.
 */
using System.Diagnostics;

namespace Velvotro
{
    public static class ApplicationCommon
    {
        public static class Urls
        {
            public static string Pricing { get; } = "https://pricing.example/paid-license-99#/";
        }

        public static class Constants
        {
            public static string LoadIconsLabel { get; } = "LoadIcons";
        }

        public static int IconsCount { get; set; }
        /// <summary>
        /// The setter is private, so writes go only through SetLicenseHash, which stores any value,
        /// null included, without checks.
        /// </summary>
        public static string LicenseHash { get; private set; }
        public static void SetLicenseHash(string value) => LicenseHash = value;
        public static string LicenseEmail { get; private set; }
        public static void SetLicenseEmail(string value) => LicenseEmail = value;
        /// <summary>
        /// Whatever string is passed goes straight to Process.Start with no checks.
        /// </summary>
        public static void NavigateUrl(string url) => Process.Start(new ProcessStartInfo(url));

        /// <summary>
        /// Matching is exact and case-sensitive, so "logos" or null returns false.
        /// </summary>
        public static bool IsFreeCategory(string categoryName)
        {
            if (categoryName == "Very Basic")
            {
                return true;
            }
            if (categoryName == "Logos")
            {
                return true;
            }

            return false;
        }

        public static int MaxFeatureIcons { get; } = 35000;
    }
}
