/*
 * Notification that only supplies a title and a text saying the app is current; its template,
 * icon, expiry and tracking handlers come from the base class.
 */
namespace Velvotro.Notifications.Notifications
{
    public class CheckForUpdates_NoUpdatesNotification : Notification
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
                return "You are using the latest version of this app";
            }
        }
    }
}
