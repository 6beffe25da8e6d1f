/*
 * Wraps an icon array to send as a message, with a ShowIcons flag that is true when the caller
 * leaves it out.
 */
using Velvotro.Interfaces;

namespace Velvotro.Data
{
    public sealed class SystemIconsLoadedMessage
    {
        public readonly Icon[] Icons;

        public readonly bool ShowIcons;
        
        public SystemIconsLoadedMessage(Icon[] icons, bool showIcons =true)
        {
            Icons = icons;
            ShowIcons = showIcons;
        }
    }
}
