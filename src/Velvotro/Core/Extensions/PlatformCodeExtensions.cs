/*
 * The platform codes of the icon-database revisions (ios7, win10, win8, androidL, android, color,
 * office) are the analytics names of PlatformType's members; any other code is Unknown.
 */
using System;
using System.Linq;
using Velvotro.Common;

namespace Velvotro.Core.Extensions
{
    public static class PlatformCodeExtensions
    {
        public static PlatformType ParsePlatformCode(this string code)
        {
            return Enum.GetValues(typeof(PlatformType)).Cast<PlatformType>()
                .Where(x => string.Equals(x.GetName<AnalyticsNameAttribute>(), code, StringComparison.OrdinalIgnoreCase))
                .DefaultIfEmpty(PlatformType.Unknown)
                .First();
        }
    }
}
