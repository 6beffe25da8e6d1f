/*
 * Shows a notification as a Windows toast. It parses the notification's XML, attaches the
 * notification's handlers to the toast's events, sets an expiry and shows it through a notifier
 * for a fixed application id.
 */
using System;
using System.Windows;
using Windows.Data.Xml.Dom;
using Windows.UI.Notifications;
using System.Runtime.InteropServices.WindowsRuntime;
using Velvotro;

namespace Velvotro.Notifications
{
    public class ActionCenterDisplay : NotificationsDisplay
    {
        public static string APP_ID
        {
            get { return "Velvotro"; }
        }

        protected override void ShowOn(Notification notification)
        {
            string xml = notification.GetToastXml();

            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(xml);

            var toast = new ToastNotification(xmlDocument);
            toast.Activated += notification.Activate;
            toast.Dismissed += notification.Dismissed;
            toast.Failed += notification.Failed;

            // Expiry counts from the moment of showing, so the default lifetime is one minute.
            toast.ExpirationTime = DateTime.Now + notification.Expiration;

            // A notifier is created for each toast under APP_ID.
            var notifier = ToastNotificationManager.CreateToastNotifier(APP_ID);
            notifier.Show(toast);
        }
    }
}
