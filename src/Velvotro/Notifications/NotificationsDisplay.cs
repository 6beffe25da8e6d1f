/*
 * Show sends a tracking event with the notification's lowercased type name and then calls the
 * subclass's ShowOn. An exception from either step is logged with the type name instead of
 * reaching the caller.
 */
using System;
using Velvotro;
using Velvotro.Core;

namespace Velvotro.Notifications
{
    public abstract class NotificationsDisplay
    {
        protected abstract void ShowOn(Notification notification);

        public void Show(Notification notification)
        {
            // The null-conditional leaves the name null for a null notification instead of
            // throwing here.
            var notificationType = notification?.GetType().Name.ToLower();
            try
            {
                Icons8Core.Log.Track("notification", "show", notificationType);
                ShowOn(notification);
            }
            catch (Exception ex)
            {
                Icons8Core.Log.Error(ex, "Failure to show notification " + notification?.GetType().Name);
            }
        }
    }
}
