/*
 * Stores each settings type as JSON in its own file, named after the concrete type, inside the
 * app's data folder. Load reads and deserialises that file. When the file is missing, empty or
 * unreadable, it falls back to SetDefaults and writes those defaults back. Save serialises on the
 * caller's thread and hands the write to a thread of its own, and one lock shared by all settings
 * types keeps two writes, or a write and a read, from overlapping.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Xml.XPath;
using Newtonsoft.Json;
using Velvotro.Core;

namespace Velvotro
{
  [Serializable]
  public abstract class Settings 
  {
    private static readonly object _WriteLocker = new object();
    private static readonly ConcurrentDictionary<string, string> _PendingWrites = new ConcurrentDictionary<string, string>();

    public abstract void SetDefaults();

    /// <summary>
    /// Errors while serialising are logged, not thrown; errors from the background write come
    /// later, on its own thread, and are logged there.
    /// </summary>
    public void Save()
    {
      try
      {
        OnSave();
      }
      catch (System.Exception exception)
      {
        Icons8Core.Log.Error(exception, "Failure to save settings " + GetType().Name);
      }
    }

    private void OnSave()
    {
      string filePath = GetFilePath(GetType());
      // Serialising here captures the current values, so later edits to this object do not change
      // what is written.
      var jsonStr = JsonConvert.SerializeObject(this);
      WriteToFileAsync(filePath, jsonStr);
    }

    private static void WriteToFileAsync(string filePath, string jsonStr)
    {
      // The newest snapshot of each file waits here and a write takes whichever is newest, so an
      // older save can never land after a newer one.
      _PendingWrites[filePath] = jsonStr;
      // A foreground thread, so a program that ends right after saving still finishes the write.
      new System.Threading.Thread(() =>
      {
        try
        {
          WriteToFile(filePath);
        }
        catch (Exception exception)
        {
          Icons8Core.Log.Error(exception, "Failure to save settings " + filePath);
        }
      }).Start();
    }

    private static void WriteToFile(string filePath)
    {
      lock (_WriteLocker)
      {
        // Nothing waits when an earlier thread already wrote this file's newest snapshot.
        if (!_PendingWrites.TryRemove(filePath, out var jsonStr))
        {
          return;
        }

        // false means overwrite, so each save replaces the whole file.
        using (var writer = new StreamWriter(filePath, false))
        {
          writer.Write(jsonStr);
        }
      }
    }

    /// <summary>
    /// Failures outside the file read, such as being unable to create the data folder, are logged
    /// here and give fresh defaults that are not saved.
    /// </summary>
    public static T Load<T>() where T : Settings, new()
    {
      try
      {
        return OnLoad<T>();
      }
      catch (Exception ex)
      {
        Icons8Core.Log.Error(ex, "Failure to load settings " + typeof(T).Name);

        var settings = new T();
        settings.SetDefaults();
        return settings;
      }
    }

    private static T OnLoad<T>() where T : Settings, new()
    {
      var filePath = GetFilePath<T>();
      if (File.Exists(filePath).Not())
      {
        return CreateDefaultSettings<T>();
      }

      try
      {
        // The write lock keeps the read from seeing a file that a save is still writing.
        lock (_WriteLocker)
        using (var reader = new StreamReader(filePath))
        {
          var settings = JsonConvert.DeserializeObject<T>(reader.ReadToEnd());
          // An empty file or a literal null deserialises to null and is treated like a missing
          // file.
          if (settings == null)
          {
            return CreateDefaultSettings<T>();
          }

          return settings;
        }
      }
      catch (Exception exception)
      {
        Icons8Core.Log.Error(exception, $"Failure to load {typeof(T).Name}");
        return CreateDefaultSettings<T>();
      }
    }

    /// <summary>
    /// Saves the defaults so the next start finds a file; the write is asynchronous, so the file
    /// may not exist yet when this returns.
    /// </summary>
    private static T CreateDefaultSettings<T>() where T : Settings, new()
    {
      var defaultSettings = GetDefaultSettings<T>();
      defaultSettings.Save();
      return defaultSettings;
    }

    public static T GetDefaultSettings<T>() where T : Settings, new()
    {
      var settings = new T();
      settings.SetDefaults();
      return settings;
    }

    public static string GetFilePath<T>() where T : Settings
    {
      return GetFilePath(typeof(T));
    }

    public static string GetFilePath(Type settingsType)
    {
      var folderPath = Icons8Core.FileSystem.GetSettingsDirectory().FullName;
      var settingsName = SettingsName(settingsType);

      return $"{folderPath}\\{settingsName}.json";
    }

    /// <summary>
    /// Only the short type name is used, so two settings types with the same name in different
    /// namespaces share one file.
    /// </summary>
    public static string SettingsName(Type settingsType)
    {
      return settingsType.Name;
    }
  }
}
