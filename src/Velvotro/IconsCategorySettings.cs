/*
 * Keeps the chosen platform as a string and the chosen category, defaulting to the default
 * platform and "All"; GetCurrentPlatformType turns the stored string back into the enum.
 */
using System;
using System.Linq;
using System.Xml.XPath;
using Velvotro.Core;

namespace Velvotro
{
  public class IconsCategorySettings : Settings
  {
    public string CurrentPlatform { get; set; }

    public string CurrentCategory { get; set; }


    public override void SetDefaults()
    {
      CurrentPlatform = DefaultPlatformType.ToString();
      CurrentCategory = "All";
    }


    public static PlatformType DefaultPlatformType { get; } = PlatformType.None;

    public PlatformType GetCurrentPlatformType()
    {
      var platformType = DefaultPlatformType;
      // On failure TryParse sets the out value to the enum's zero value, and that value is
      // returned; parsing is case-sensitive.
      if (Enum.TryParse(CurrentPlatform, out platformType).Not())
      {
        Icons8Core.Log.Warning($"Failure to parse {typeof(PlatformType).Name} from [{CurrentPlatform}]");
      }
      return platformType;
    }


  }
}
