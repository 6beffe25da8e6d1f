/*
 * Wraps a PlatformType with a display title taken once from its DisplayName attribute. ToString
 * returns that title, so lists and combo boxes that show the object directly display it.
 */
using Velvotro.Common;

namespace Velvotro.ViewModels
{
    public class Platform
    {
        #region Properties

        public PlatformType PlatformType { get; }
        public string Title { get; }

        #endregion Properties

        public Platform(PlatformType platformType)
        {
            PlatformType = platformType;
            Title = platformType.GetName<DisplayNameAttribute>();
        }

        public override string ToString()
        {
            return Title;
        }
    }
}
