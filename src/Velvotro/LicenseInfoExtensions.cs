/*
 * Classifies a license object. Any non-null instance counts as authenticated. A null instance, or
 * one without a ProductName, counts as free, so a license is paid only when ProductName is not
 * null.
 */
using Velvotro.Interfaces;

namespace Velvotro
{
    public static class LicenseInfoExtensions
    {
        public static bool IsAuthentificated(this UserLicenseInfo userLicenseInfo)
        {
            return userLicenseInfo != null;
        }

        public static bool IsFreeLicense(this UserLicenseInfo userLicenseInfo)
        {
            return userLicenseInfo?.ProductName == null;
        }

        public static bool IsPaidLicense(this UserLicenseInfo userLicenseInfo)
        {
            return !userLicenseInfo.IsFreeLicense();
        }
    }
}
