/*
 * Wraps a PlatformType with a display title taken once from platformType.GetName(). ToString
 * returns that title, so lists and combo boxes that show the object directly display it.
 */
using Velvotro.Core.Enums;

namespace Velvotro.ViewModels
{
    public class PlatformViewModel
    {
        #region Properties

        public PlatformType PlatformType { get; }
        public string Title { get; }

        #endregion Properties

        public PlatformViewModel(PlatformType platformType)
        {
            PlatformType = platformType;
            Title = platformType.GetName();
        }

        public override string ToString()
        {
            return Title;
        }
    }
}
