/*
 * Stand-in for MahApps.Metro, which no registry serves: only the members the app calls.
 * MetroWindow is a plain Window. ThemeManager keeps the accents it is given by name and merges the
 * chosen accent's resource dictionary into the application's resources.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
    }
}

namespace MahApps.Metro
{
    public class Accent
    {
        public string Name { get; set; }

        public ResourceDictionary Resources { get; set; }
    }

    public class AppTheme
    {
        public string Name { get; set; }
    }

    public static class ThemeManager
    {
        private static readonly Dictionary<string, Accent> Accents = new Dictionary<string, Accent>();
        private static readonly AppTheme BaseLight = new AppTheme { Name = "BaseLight" };
        private static Accent _appliedAccent;

        public static void AddAccent(string name, Uri resourceAddress)
        {
            Accents[name] = new Accent { Name = name, Resources = new ResourceDictionary { Source = resourceAddress } };
        }

        public static Accent GetAccent(string name)
        {
            Accent accent;
            return Accents.TryGetValue(name, out accent) ? accent : null;
        }

        public static Tuple<AppTheme, Accent> DetectAppStyle(Application application)
        {
            return Tuple.Create(BaseLight, _appliedAccent);
        }

        public static void ChangeAppStyle(Application application, Accent accent, AppTheme theme)
        {
            if (_appliedAccent != null)
                application.Resources.MergedDictionaries.Remove(_appliedAccent.Resources);
            application.Resources.MergedDictionaries.Add(accent.Resources);
            _appliedAccent = accent;
        }
    }
}
