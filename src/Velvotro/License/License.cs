/*
 * Plain data classes for a licence as read with Newtonsoft.Json: the hash, the user, and the
 * licence details with product, dates, features, and upgrade or renewal offers that include
 * new-icon counts per platform. Icons8Core.SetLicense reads Hash, UserInfo.Id and Email, and
 * ProductInfo.Name; when ProductInfo.Name is absent, the licence is treated as free.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using Newtonsoft.Json;
using Velvotro.Core;

namespace Velvotro.License
{
  public sealed class License
  {
    public string Hash { get; set; }

    public UserInfo UserInfo { get; set; }

    public LicenseInfo LicenseInfo { get; set; }

    /// <summary>
    /// JsonIgnore keeps this out of the JSON; it is worked out on each read against local time from
    /// DateTime.Now.
    /// </summary>
    [JsonIgnore]
    public bool IsExpired => LicenseInfo.Expires < DateTime.Now;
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
    public int TotalIcons { get; set; }

    public ICollection<NewIconsByPlatform> NewIconsByPlatforms { get; set; }
  }

  public sealed class NewIconsByPlatform
  {
    public string Platform { get; set; }

    public int TotalIcons { get; set; }
  }

}
