/*
 * Two message types that carry no data; a receiver tells licence enabling from disabling by type
 * alone.
 */
using Newtonsoft.Json;

namespace Velvotro
{
  public class LicenseEnabledMessage
  {
    public LicenseEnabledMessage()
    {
    }
  }

  public class LicenseDisabledMessage
  {
    public LicenseDisabledMessage()
    {
    }
  }

}
