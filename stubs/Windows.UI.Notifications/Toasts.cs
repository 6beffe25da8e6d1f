/*
 * Stand-in for the Windows toast API (Windows.UI.Notifications and the types it takes), which no
 * registry serves for net48. It holds only the members the notification classes of Velvotro.Notifications call. A
 * toast is not shown on a desktop: the notifier writes what it is asked to show (the application
 * id and each text of the toast template) to the console.
 */
using System;
using System.Linq;

namespace Windows.Foundation
{
  public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);
}

namespace Windows.Data.Xml.Dom
{
  public sealed class XmlDocument
  {
    internal System.Xml.XmlDocument Document { get; } = new System.Xml.XmlDocument();

    public void LoadXml(string xml)
    {
      Document.LoadXml(xml);
    }
  }
}

namespace Windows.UI.Notifications
{
  using Windows.Data.Xml.Dom;
  using Windows.Foundation;

  public enum ToastDismissalReason
  {
    UserCanceled,
    ApplicationHidden,
    TimedOut
  }

  public sealed class ToastDismissedEventArgs
  {
    public ToastDismissalReason Reason { get; internal set; }
  }

  public sealed class ToastFailedEventArgs
  {
    public Exception ErrorCode { get; internal set; }
  }

  public sealed class ToastNotification
  {
    public ToastNotification(XmlDocument content)
    {
      Content = content;
    }

    public XmlDocument Content { get; }

    public DateTimeOffset? ExpirationTime { get; set; }

    public event TypedEventHandler<ToastNotification, object> Activated;

    public event TypedEventHandler<ToastNotification, ToastDismissedEventArgs> Dismissed;

    public event TypedEventHandler<ToastNotification, ToastFailedEventArgs> Failed;
  }

  public sealed class ToastNotifier
  {
    private readonly string _applicationId;

    internal ToastNotifier(string applicationId)
    {
      _applicationId = applicationId;
    }

    public void Show(ToastNotification notification)
    {
      var texts = notification.Content.Document.GetElementsByTagName("text")
        .Cast<System.Xml.XmlNode>()
        .Select(node => node.InnerText);
      Console.WriteLine($"[{_applicationId}] {string.Join(" | ", texts)}");
    }
  }

  public static class ToastNotificationManager
  {
    public static ToastNotifier CreateToastNotifier(string applicationId)
    {
      return new ToastNotifier(applicationId);
    }
  }
}
