/*
 * Stores when two collection tooltips were last displayed, and both default to DateTime.MinValue.
 */
using System;

namespace Velvotro.Controls
{
    public class CollectionTooltipSettings : Settings
    {
        public DateTime LastDisplayThreeWays { get; set; }

        public DateTime LastDisplayNeedToLogin { get; set; }

        public override void SetDefaults()
        {
            LastDisplayNeedToLogin = DateTime.MinValue;
            LastDisplayThreeWays = DateTime.MinValue;
        }
    }
}
