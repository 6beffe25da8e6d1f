/*
 * Display whose ShowOn does nothing, so showing only sends the tracking event.
 */
using Velvotro;

namespace Velvotro.Notifications
{
    public class BallonTipDisplay : NotificationsDisplay
    {
        protected override void ShowOn(Notification notification)
        {

        }
    }
}
