/*
 * Wraps a list of icons to send as a message; the constructor stores the list reference as given.
 */
using System.Collections.Generic;

using Velvotro.Interfaces;

namespace Velvotro.Data
{
    public sealed class UserIconsLoadedMessage
    {
        public readonly List<Icon> Icons;
        
        public UserIconsLoadedMessage(List<Icon> icons)
        {
            Icons = icons;
        }
    }
}
