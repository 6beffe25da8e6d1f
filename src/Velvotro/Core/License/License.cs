/*
 * Plain data classes forming a nested license record: License holds a token, a hash, user details
 * and license details, and LicenseInfo adds product, dates, features, upgrade data and a
 * signature. Several values appear twice, as a raw string and as a parsed value (ExpiresStr and
 * Expires, PurchasedStr and Purchased, FeaturesStr and Features), and nothing here keeps each pair
 * in step.
 */
using System;
using System.Collections.Generic;

namespace Velvotro.Core.License
{
    public sealed class License
    {
        public string Token { get; set; }
        public string Hash { get; set; }
        public UserInfo UserInfo { get; set; }
        public LicenseInfo LicenseInfo { get; set; }
    }

    public sealed class UserInfo
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
    }

    public sealed class LicenseInfo
    {
        public string Name { get; set; }
        public string Email { get; set; }
        public ProductInfo ProductInfo { get; set; }
        public string ExpiresStr { get; set; }
        public DateTime Expires { get; set; }
        public string PurchasedStr { get; set; }
        public DateTime Purchased { get; set; }
        public string FeaturesStr { get; set; }
        public LicenseFeature Features { get; set; }
        public UpgradeInfo UpgradeInfo { get; set; }
        public string DownloadCode { get; set; }
        public string Signature { get; set; }
    }

    public sealed class ProductInfo
    {
        public string CodeName { get; set; }
        public string Name { get; set; }
        public string Cost { get; set; }
        public string Currency { get; set; }
    }

    public sealed class UpgradeInfo
    {
        public NewIcons NewIcons { get; set; }
        public bool IsUpgradeAvaliable { get; set; }
        public string UpgradeUrl { get; set; }
        public bool IsRenewAvaliable { get; set; }
        public string RenewUrl { get; set; }
    }

    public sealed class NewIcons
    {
        /// <summary>
        /// This total is stored apart from the per-platform counts, so nothing here makes it equal
        /// their sum.
        /// </summary>
        public int TotalIcons { get; set; }
        /// <summary>
        /// This collection has no initializer, so it is null until assigned.
        /// </summary>
        public ICollection<NewIconsByPlatform> NewIconsByPlatforms { get; set; }
    }

    public sealed  class NewIconsByPlatform
    {
        public string Platform { get; set; }
        public int TotalIcons { get; set; }
    }
}
