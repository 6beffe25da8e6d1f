/*
 * Holds process-wide static state and helpers shared by the app: licence fields filled from a
 * License object, the current platform and category, cached data folders, a log sink, a messenger
 * wrapper, drawing recolouring and thread-pool launchers. SetLicense is the only writer of the
 * licence properties, so IsAuthentificated and LicenseIsFree reflect whatever License was last
 * passed in. FileSystem creates the roaming data folders on first use, and settings files live
 * inside them. Log sends every level to the one replaceable Out delegate. The Svg helpers walk a
 * WPF drawing tree to test or change its solid colours.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Media;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Win32;
using Newtonsoft.Json;
using NLog;
using Color = System.Windows.Media.Color;
using Velvotro.License;
using Velvotro.Messages;

namespace Velvotro.Core
{
  public static class Icons8Core
  {

    public static int IconsCount { get; set; }


    /// <summary>
    /// A null at any step of a chain gives null, so passing null resets to a free, signed-out state
    /// with email and hash null and UserID 0; a licence counts as paid only when its product has a
    /// name.
    /// </summary>
    public static void SetLicense(Velvotro.License.License license)
    {
      LicenseIsFree = license?.LicenseInfo?.ProductInfo?.Name == null;
      LicenseEmail = license?.UserInfo?.Email;
      LicenseHash = license?.Hash;
      UserID = license?.UserInfo?.Id ?? 0;
    }

    /// <summary>
    /// Both fields come from the same SetLicense call, so a licence missing either the user's email
    /// or the hash is treated as signed out.
    /// </summary>
    public static bool IsAuthentificated => LicenseEmail != null && LicenseHash != null;

    public static string LicenseHash { get; private set; }

    public static string LicenseEmail { get; private set; }

    public static int UserID { get; private set; }

    public static string AppID { get; set; }

    public static bool UseSimplifiedSvg { get; set; } = true;

    public static bool LicenseIsFree { get; private set; } = true;

    public static class Urls
    {
      public static string Pricing { get; } = "https://vendor.example/paid-license-99/";
      public static string VersionsList { get; } = ConfigurationManager.AppSettings["VersionsList"] ?? "http://downloads.vendor.example/download/App_for_Windows/info/list.txt";
      public static string DownloadNewVersion { get; } = "https://vendor.example/downloader/?pack=appWin";
      public static string PaidLicense { get; } = "https://vendor.example/paid-license/";
      public static string RequestIcon { get; } = "https://vendor.example/request-icon/";
      public static string AnalyticsTrack { get; } = ConfigurationManager.AppSettings["AnalyticsTrackUrl"] ?? "https://api.vendor.example/api/analytics/identify";
    }


    public static class Constants
    {
      public static string LoadIconsLabel { get; } = "LoadIcons";
      
    }

    public static PlatformType CurrentPlatform { get; set; }

    public static string CurrentCategory { get; set; }

    public static class FileSystem
    {
      /// <summary>
      /// Each folder is cached after its first lookup and created on disk then, and it is not
      /// checked again afterwards.
      /// </summary>
      private static DirectoryInfo _applicationDirectory;
      private static DirectoryInfo _settingsDirectory;
      private static DirectoryInfo _dataBaseDirectory;

      public static DirectoryInfo GetApplicationDirectory()
      {
        if (_applicationDirectory == null)
        {
          _applicationDirectory = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + "\\AppData\\Roaming\\Velvotro");
          if (!_applicationDirectory.Exists)
          {
            _applicationDirectory.Create();
          }
        }

        return _applicationDirectory;
      }

      public static DirectoryInfo GetSettingsDirectory()
      {
        if (_settingsDirectory == null)
        {
          // Calling GetApplicationDirectory first ensures the parent exists, so this resolves to
          // AppData\Roaming\Velvotro\Data under the user profile.
          _settingsDirectory = new DirectoryInfo(GetApplicationDirectory().FullName + "\\Data");
          if (!_settingsDirectory.Exists)
          {
            _settingsDirectory.Create();
          }
        }

        return _settingsDirectory;
      }

      /// <summary>
      /// The icon database files (NewIconsRepository); the local, not the roaming, app data, where
      /// the repository also looks for another user's copy.
      /// </summary>
      public static DirectoryInfo GetDataBaseDirectory()
      {
        if (_dataBaseDirectory == null)
        {
          _dataBaseDirectory = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + "\\AppData\\Local\\Velvotro\\Pichon\\Db");
          if (!_dataBaseDirectory.Exists)
          {
            _dataBaseDirectory.Create();
          }
        }

        return _dataBaseDirectory;
      }
    }

    public static class Log
    {
      /// <summary>
      /// Starts as a no-op, so every log call is silent until a host assigns a sink; all levels
      /// below reach this same delegate with no level tag.
      /// </summary>
      public static Action<string> Out { get; set; } = m => { };

      public static void Debug(string message)
      {
        Out(message);
      }

      public static void Warning(string message)
      {
        Out(message);
      }

      public static void Error(string message)
      {
        Out(message);
      }

      public static void Error(Exception exception, string message)
      {
        Out(message);
        // The second call gives the sink the message and the full exception text, stack trace
        // included, as separate entries.
        Out(exception.ToString());
      }

      public static void Track(string eventName)
      {
        Analytics.Send(eventName, null);
      }

      public static void Track(string eventName, string key, string value)
      {
        Analytics.Send(eventName, new Dictionary<string, string>() { { key, value } });
      }

      public static void Track(string eventName, Dictionary<string, string> dictionary)
      {
        Analytics.Send(eventName, dictionary);
      }
    }

    public static class Post
    {
      public static void Send<T>(T message)
      {
        Messenger.Default.Send(message);
      }

      public static void Receive<T>(object recipient, Action<T> action)
      {
        Messenger.Default.Register<T>(recipient, action);
      }

      /// <summary>
      /// MVVM Light's Unregister(recipient) removes every registration the recipient has, whatever
      /// T is.
      /// </summary>
      public static void NoReceive<T>(object recipient)
      {
        Messenger.Default.Unregister(recipient);
      }

    }

    public static class Settings
    {
      public static T Load<T>() where T : Velvotro.Settings, new()
      {
        return Velvotro.Settings.Load<T>();
      }
    }

    public static class Svg
    {
      /// <summary>
      /// Dispatches on the root drawing type; any other root, such as an image drawing, counts as
      /// not coloured.
      /// </summary>
      public static bool IsColor(DrawingImage drawingImage)
      {
        if (drawingImage.Drawing is DrawingGroup)
        {
          return IsColor(drawingImage.Drawing as DrawingGroup);
        }

        if (drawingImage.Drawing is GeometryDrawing)
        {
          return IsColor(drawingImage.Drawing as GeometryDrawing);
        }

        return false;
      }

      /// <summary>
      /// Nested groups are searched depth first, and the search ends as soon as one of them reports
      /// colour.
      /// </summary>
      public static bool IsColor(DrawingGroup drawingGroup)
      {
        foreach (Drawing drawing in drawingGroup.Children)
        {
          if (drawing is DrawingGroup)
          {
            if (IsColor(drawing as DrawingGroup))
            {
              return true;
            }
          }
          else if (drawing is GeometryDrawing)
          {
            if (IsColor(drawing as GeometryDrawing))
            {
              return true;
            }
          }
        }

        return false;
      }

      /// <summary>
      /// A drawing counts as coloured if either its fill brush or its outline brush does.
      /// </summary>
      static bool IsColor(GeometryDrawing geometryDrawing)
      {
        if (geometryDrawing.Brush != null)
        {
          if (IsColor(geometryDrawing.Brush))
          {
            return true;
          }
        }

        if (geometryDrawing.Pen != null)
        {
          if (IsColor(geometryDrawing.Pen.Brush))
          {
            return true;
          }
        }

        return false;
      }

      /// <summary>
      /// Any linear gradient counts as colour whatever its stops are; only solid brushes are
      /// checked by value, and other brush kinds give false.
      /// </summary>
      public static bool IsColor(Brush brush)
      {
        if (brush is SolidColorBrush)
        {
          if (IsColor((brush as SolidColorBrush).Color))
          {
            return true;
          }
        }
        else if (brush is LinearGradientBrush)
        {
          return true;
        }

        return false;
      }

      /// <summary>
      /// A colour counts only when some channel lies strictly between 0 and 255. Black (0,0,0),
      /// white (255,255,255) and pure red (255,0,0) give false, while grey (128,128,128) gives
      /// true; alpha is ignored.
      /// </summary>
      public static bool IsColor(Color color)
      {
        if (color.R > 0 && color.R < 255)
          return true;
        if (color.G > 0 && color.G < 255)
          return true;
        if (color.B > 0 && color.B < 255)
          return true;
        return false;
      }

      /// <summary>
      /// Flattens the tree into its GeometryDrawing leaves. A null image gives an empty array, and
      /// a root that is neither a group nor a geometry gives null.
      /// </summary>
      public static Drawing[] GetDrawings(DrawingImage drawingImage)
      {
        if (drawingImage == null)
        {
          return new Drawing[0];
        }

        if (drawingImage.Drawing is DrawingGroup)
        {
          return GetDrawings(drawingImage.Drawing as DrawingGroup);
        }
        if (drawingImage.Drawing is GeometryDrawing)
        {
          return new Drawing[] { drawingImage.Drawing };
        }
        return null;
      }

      public static Drawing[] GetDrawings(DrawingGroup drawingGroup)
      {
        if (drawingGroup == null)
        {
          return new Drawing[0];
        }

        List<Drawing> drawings = new List<Drawing>();

        // Recurses into child groups and keeps geometry leaves in tree order; other drawing kinds
        // are dropped.
        foreach (Drawing drawing in drawingGroup.Children)
        {
          if (drawing is DrawingGroup)
          {
            drawings.AddRange(GetDrawings(drawing as DrawingGroup));
          }
          else if (drawing is GeometryDrawing)
          {
            drawings.Add(drawing);
          }
        }

        return drawings.ToArray();
      }

      public static void FillColor(Drawing[] drawings, Color color)
      {
        foreach (Drawing drawing in drawings)
        {
          FillColor(drawing, color);
        }
      }

      /// <summary>
      /// Only geometry drawings are recoloured; anything else is left as it is.
      /// </summary>
      public static void FillColor(Drawing drawing, Color color)
      {
        if (drawing is GeometryDrawing)
        {
          FillColor(drawing as GeometryDrawing, color);
        }
      }

      /// <summary>
      /// Changes the drawing in place by assigning new brush and pen objects rather than editing
      /// the existing ones.
      /// </summary>
      public static void FillColor(GeometryDrawing drawing, Color color)
      {
        if (drawing.Brush != null)
        {
          drawing.Brush = ChangeColor(drawing.Brush, color);
        }
        if (drawing.Pen != null)
        {
          drawing.Pen = ChangeColor(drawing.Pen, color);
        }
      }

      /// <summary>
      /// The new pen takes only the recoloured brush and the old thickness; other pen settings are
      /// not copied.
      /// </summary>
      public static Pen ChangeColor(Pen pen, Color color)
      {
        return new Pen(
            ChangeColor(pen.Brush, color),
            pen.Thickness);
      }

      /// <summary>
      /// Solid brushes are replaced by a new brush of the target colour; gradients and other
      /// brushes are returned unchanged and keep their own colours.
      /// </summary>
      public static Brush ChangeColor(Brush brush, Color color)
      {
        if (brush is SolidColorBrush)
        {
          return new SolidColorBrush(color);
        }
        else
        {
          return brush;
        }
      }
    }

    public static class Analytics
    {

      /// <summary>
      /// The setters are private, so the constructor fixes both values; calling this() first lets
      /// the struct's auto-properties be assigned.
      /// </summary>
      public struct TrackParameters
      {
        public string EventName { get; private set; }

        public Dictionary<string, string> Values { get; private set; }

        public TrackParameters(string eventName, Dictionary<string, string> parameters) : this()
        {
          EventName = eventName;
          Values = parameters;
        }
      }

      /// <summary>
      /// Posts the event to the analytics server's track address in the form the app's
      /// AnalyticsService posts its events, on a foreground thread, so a program that ends right
      /// after tracking still sends it; a failure is logged.
      /// </summary>
      public static void Send(string eventName, Dictionary<string, string> values)
      {
        var parameters = new TrackParameters(eventName, values);
        new Thread(() =>
        {
          try
          {
            using (var client = new WebClient())
            {
              client.UploadValues(Urls.AnalyticsTrack, new NameValueCollection
              {
                ["userId"] = UserID == 0 ? "anonymous" : UserID.ToString(),
                ["anonymousId"] = AppID,
                ["event"] = parameters.EventName,
                ["properties"] = JsonConvert.SerializeObject(parameters.Values ?? new Dictionary<string, string>()),
                ["sentAt"] = DateTime.UtcNow.ToUnixTime().ToString(CultureInfo.InvariantCulture)
              });
            }
          }
          catch (Exception exception)
          {
            Log.Error(exception, $"Failure to track {parameters.EventName}");
          }
        }).Start();
      }
    }

    /// <summary>
    /// Reads the Windows product name from the local machine registry; any failure, such as a
    /// missing key, gives an empty string instead of an exception.
    /// </summary>
    public static string GetOperatingSystemName()
    {
      try
      {
        using (var key = Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Windows NT\\CurrentVersion"))
        {
          var value = (string)key.GetValue("productName");
          if (_operatingSystemName == null)
          {
            _operatingSystemName = value;
          }
        }

        return _operatingSystemName;
      }
      catch
      {
        return "";
      }
    }
    private static string _operatingSystemName;
    /// <summary>
    /// Returns UTC, so values taken here do not depend on the machine's time zone.
    /// </summary>
    public static DateTime GetNow()
    {
      return DateTime.UtcNow;
    }

    public static void NavigatePath(string url)
    {
      // With .NET Framework defaults the start info uses the shell, so a web address opens in the
      // default browser and a file path opens in its associated program.
      Process.Start(new ProcessStartInfo(url));
    }

    public static bool IsFreeCategory(string categoryName)
    {
      // Exact, case-sensitive match against two category names; any other name, null included, is
      // not free.
      return categoryName == "Very Basic" ||
             categoryName == "Logos";
    }

    /// <summary>
    /// Worked out once, when the class is initialised, so the value does not grow while the app
    /// runs. Every full 30 days since the fixed start adds 800: 95 days gives 95/30 = 3 by integer
    /// division, and 42000 + 3 * 800 = 44400.
    /// </summary>
    public static int MaxFeatureIcons { get; } = 42000 + (int)(GetNow() - new DateTime(2017, 1, 1)).TotalDays / 30 * 800;

    /// <summary>
    /// writeError chooses between one error entry with the full exception and two debug lines with
    /// only the message.
    /// </summary>
    private static void HandleAsyncException(string title, bool writeError, Exception exception)
    {
      if (writeError)
      {
        Icons8Core.Log.Error(exception, $"Failure to: {title}");
      }
      else
      {
        Icons8Core.Log.Debug($"Failure to: {title}");
        Icons8Core.Log.Debug(exception.Message);
      }
    }

    /// <summary>
    /// Queues the action on the thread pool and returns at once; value goes through the state
    /// object and is cast back to T. The try runs on the pool thread around the action, so a
    /// failing action is logged instead of ending the process.
    /// </summary>
    public static void Async<T>(string title, Action<T> action, T value, bool writeError = true)
    {
      ThreadPool.QueueUserWorkItem(v =>
      {
        try
        {
          action?.Invoke((T)v);
        }
        catch (Exception exception)
        {
          HandleAsyncException(title, writeError, exception);
        }
      }, value);
    }

    /// <summary>
    /// Same as the generic form but without a value; a failure is always logged as an error.
    /// </summary>
    public static void Async(string title, Action action, bool writeError = true)
    {
      ThreadPool.QueueUserWorkItem(v =>
      {
        try
        {
          action?.Invoke();
        }
        catch (Exception exception)
        {
          Log.Error(exception, $"Failure to: {title}");
        }
      }, null);
    }

  }
}
