/*
 * Message carrying a slot index; SetSize sends it when the platform is Office.
 */
namespace Velvotro.Messages
{
    public class NeedToSwitchOfficeSize
    {
        public int SizeIndex { get; private set; }

        public NeedToSwitchOfficeSize(int sizeIndex)
        {
            SizeIndex = sizeIndex;
        }
    }
}
