/*
 * Keeps user preferences as a string-to-string dictionary, loaded lazily from settings.json under
 * the roaming application data folder. Each typed property converts its value to and from a
 * string. A property returns its default when the key is missing or its value cannot be converted.
 * Changes stay in memory until Save writes the whole dictionary back as JSON, creating the folder
 * if needed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Velvotro.Common;
using Velvotro.Interfaces;
using NLog;
using Newtonsoft.Json;
using Velvotro.Core;

namespace Velvotro
{
    internal sealed class SettingsService : ISettingsService
    {
        #region Private

        private const string SettingsFileName = "settings.json";
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Null until the first property access. From then on, every read and write goes through
        /// this one dictionary.
        /// </summary>
        private Dictionary<string, string> _settings;
        private readonly object _locker = new object();

        #endregion

        public string AppId
        {
            get { return GetSetting<string>(nameof(AppId)); }
            set { SetSetting(nameof(AppId), value); }
        }

        public bool AutoRun
        {
            get { return GetSetting(nameof(AutoRun), false); }
            set { SetSetting(nameof(AutoRun), value); }
        }

        public bool ShowInTaskbar
        {
            get { return GetSetting(nameof(ShowInTaskbar), true); }
            set { SetSetting(nameof(ShowInTaskbar), value); }
        }

        public bool EnableSynchronization
        {
            get { return GetSetting(nameof(EnableSynchronization), true); }
            set { SetSetting(nameof(EnableSynchronization), value); }
        }

        public bool SimplifiedSvg
        {
            get { return GetSetting(nameof(SimplifiedSvg), true); }
            set
            {
                SetSetting(nameof(SimplifiedSvg), value);
                // Only this setter passes the value to Core. A value loaded from disk reaches Core
                // only when something assigns this property.
                Icons8Core.UseSimplifiedSvg = value;
            }
        }

        public bool AllwaysOnTop
        {
            get { return GetSetting(nameof(AllwaysOnTop), true); }
            set { SetSetting(nameof(AllwaysOnTop), value); }
        }

        public string RecentColorsJson
        {
            get { return GetSetting<string>(nameof(RecentColorsJson)); }
            set { SetSetting(nameof(RecentColorsJson), value); }
        }

        public string LastChoosenColor
        {
            get { return GetSetting<string>(nameof(LastChoosenColor)); }
            set { SetSetting(nameof(LastChoosenColor), value); }
        }

        /// <summary>
        /// Stored strings are converted with Convert.ChangeType, so "False" becomes false. A value
        /// like "yes" for a bool fails to convert, is logged, and yields the default.
        /// </summary>
        private T GetSetting<T>(string name, T defaultValue = default(T))
        {
            AssertSettings();
            if (!_settings.ContainsKey(name))
                return defaultValue;

            try
            {
                return (T) Convert.ChangeType(_settings[name], typeof (T));
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to get setting. Name: '{0}', Value: '{1}'", name, _settings[name]);
                return defaultValue;
            }
        }

        /// <summary>
        /// Stores value.ToString(), so bools are saved as "True" or "False", which ChangeType
        /// parses back; a null string is stored as null and read back as null.
        /// </summary>
        private void SetSetting<T>(string name, T value)
        {
            AssertSettings();
            _settings[name] = value?.ToString();
        }

        /// <summary>
        /// Double-checked lazy load. The lock ensures only one thread calls Load, and the outer
        /// check skips locking once the settings are loaded.
        /// </summary>
        private void AssertSettings()
        {
            if (_settings != null)
                return;
            lock (_locker)
            {
                if (_settings == null)
                    _settings = Load();
            }
        }

        /// <summary>
        /// A missing file, empty text, the JSON text null or any failure gives an empty dictionary,
        /// so every property falls back to its default.
        /// </summary>
        private static Dictionary<string, string> Load()
        {
            try
            {
                var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Velvotro", "Data", SettingsFileName);
                if (!File.Exists(path))
                    return new Dictionary<string, string>();

                var json = File.ReadAllText(path);
                if (string.IsNullOrEmpty(json))
                    return new Dictionary<string, string>();

                return JsonConvert.DeserializeObject<Dictionary<string, string>>(json) ?? new Dictionary<string, string>();
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to load settings");
                return new Dictionary<string, string>();
            }
        }

        /// <summary>
        /// Overwrites the whole file with the current in-memory dictionary, loading it first if no
        /// property was read yet. Failures are logged and not rethrown.
        /// </summary>
        public void Save()
        {
            try
            {
                AssertSettings();
                var json = JsonConvert.SerializeObject(_settings);
                var folderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Velvotro", "Data");
                if (!Directory.Exists(folderPath))
                    Directory.CreateDirectory(folderPath);
                File.WriteAllText(Path.Combine(folderPath, SettingsFileName), json);
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to save settings");
            }
        }
    }
}
