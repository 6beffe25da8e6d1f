/*
 * Builds toast notification content from an XML template stored beside the executing assembly,
 * filling its placeholders with an icon path and the subclass's title and text. Subclasses supply
 * Title and Text and may override the Activate, Dismissed and Failed handlers, which a display
 * attaches to the toast; the base handlers send tracking events keyed by TrackKey. Show picks a
 * display from the operating system name and hands this notification to it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text.RegularExpressions;
using Velvotro.Notifications;
using Windows.Data.Xml.Dom;
using Windows.Foundation;
using Windows.UI.Notifications;
using Velvotro.Core;

namespace Velvotro
{
    public abstract class Notification
    {
        public string ImageFile
        {
            get
            {
                return "BaseLogo.toast.png";
            }
        }

        public TimeSpan Expiration
        {
            get
            {
                return TimeSpan.FromMinutes(1);
            }
        }

        public static string BaseTemplateFile
        {
            get
            {
                return "BaseTemplate.toast.xml";
            }
        }

        public virtual string GetToastXml()
        {
            return LoadToastXml(BaseTemplateFile);
        }

        protected string LoadToastXml(string templateFile)
        {
            var currentDirectory = new FileInfo(Assembly.GetExecutingAssembly().Location).Directory.FullName;
            // The icon path is absolute, built from the assembly's directory, so the template gets
            // a full file path.
            var imageFile = currentDirectory + String.Format("\\Resources\\Notifications\\{0}", ImageFile);

            // Removes each CRLF and the whitespace after it, flattening the template's
            // indentation. Stripping runs before the placeholder replacements, so line breaks in
            // Title or Text survive.
            var pattern = @"\r\n\s{0,}";
            return
                Regex.Replace(
                    File.ReadAllText(currentDirectory + String.Format("\\Resources\\Notifications\\{0}", templateFile)),
                    pattern, "")
                    .Replace("$IconPath", imageFile)
                    .Replace("$Title", Title)
                    .Replace("$Text", Text);
        }

        public virtual object GetCustomControl()
        {
            return null;
        }

        public abstract string Title { get; }
        public abstract string Text { get; }

        public virtual string TrackKey
        {
            // Example: CheckForUpdates_NoUpdatesNotification becomes "checkforupdates_noupdates"
            // once lowercased and stripped of "notification".
            get { return this.GetType().Name.ToLower().Replace("notification", ""); }
        }

        public virtual void Activate(ToastNotification sender, object args)
        {
            Icons8Core.Log.Track("notification", TrackKey, "activate"); 
        }

        public virtual void Dismissed(ToastNotification sender, ToastDismissedEventArgs args)
        {
            Icons8Core.Log.Track("notification", 
                new Dictionary<string, string>() {
                    {TrackKey, "dismissed"}, 
                    {"reason", args.Reason.ToString()}
                }); 
        }

        public virtual void Failed(ToastNotification sender, ToastFailedEventArgs args)
        {
            Icons8Core.Log.Track("notification",
                new Dictionary<string, string>() {
                    { TrackKey, "failed" }, 
                    {"error", args.ErrorCode.GetType().Name}
                });
        }

        public void Show()
        {
            // A new display is created on each call.
            GetDisplay().Show(this);
        }

        public static NotificationsDisplay GetDisplay()
        {
            // Any name without "Windows 10" falls back to the balloon tip display.
            if (Icons8Core.GetOperatingSystemName().Contains("Windows 10"))
            {
                return new ActionCenterDisplay();
            } 
            else
            {
                return new BallonTipDisplay();
            }
        }
    }
}
