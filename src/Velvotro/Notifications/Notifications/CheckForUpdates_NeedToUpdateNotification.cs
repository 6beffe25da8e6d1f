/*
 * Notification telling the user a newer version exists. Clicking it sends the base activation
 * tracking event and then opens the download address for the new version.
 */
using Windows.UI.Notifications;
using Velvotro;
using Velvotro.Core;

namespace Velvotro.Notifications.Notifications
{
    public class CheckForUpdates_NeedToUpdateNotification : Notification
    {
        public override string Title
        {
            get
            {
                return "(◑‿◐)";
            }
        }

        public override string Text
        {
            get
            {
                return "New updates is available. Click here to download the latest version.";
            }
        }

        public override void Activate(ToastNotification sender, object args)
        {
            // The base call comes first so the activation is tracked before navigation.
            base.Activate(sender, args);
            Icons8Core.NavigatePath(Icons8Core.Urls.DownloadNewVersion);
        }
    }
}
