/*
 * Carries the icon names a user imported; a null array becomes an empty one, so receivers can loop
 * over it without a null check.
 */
using GalaSoft.MvvmLight;

namespace Velvotro.Interfaces
{
  public sealed class UserIconsImportedMessage 
  {
    public readonly string[] Icons;

    public UserIconsImportedMessage(string[] icons)
    {
      Icons = icons ?? new string[] { };
    }

  }
}
