/*
 * Settings subclass holding a last-launch timestamp and a popup flag, with defaults applied
 * through SetDefaults.
 */
using System;
using Velvotro.Core;

namespace Velvotro.Sync
{
    public class SyncSettings : Settings
    {
        #region properties

        public DateTime LastLaunch { get; set; }

        public bool IsLoginToSyncPopupShown { get; set; }

        #endregion

        public override void SetDefaults()
        {
            // Only the timestamp gets a default here; the popup flag keeps whatever value it
            // already has.
            LastLaunch = DateTime.MinValue;
        }
    }
}
