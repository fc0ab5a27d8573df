// Stand-in for Xam.Plugins.Settings (not served here): the phone's key-value preferences, kept
// in settings.txt in the app's data folder so they last across runs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Plugin.Settings.Abstractions;
using Stubs;

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        Guid GetValueOrDefault(string key, Guid defaultValue, string fileName = null);
        int GetValueOrDefault(string key, int defaultValue, string fileName = null);
        bool GetValueOrDefault(string key, bool defaultValue, string fileName = null);
        string GetValueOrDefault(string key, string defaultValue, string fileName = null);
        bool AddOrUpdateValue(string key, Guid value, string fileName = null);
        bool AddOrUpdateValue(string key, int value, string fileName = null);
        bool AddOrUpdateValue(string key, bool value, string fileName = null);
        bool AddOrUpdateValue(string key, string value, string fileName = null);
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        public static ISettings Current { get; } = new FileSettings();
    }

    /// <summary>
    /// fileName is ignored here: every key lands in the one settings.txt, whereas the plug-in keeps
    /// a separate preferences store for each file name.
    /// </summary>
    internal class FileSettings : ISettings
    {
        private static readonly object sync = new object();

        private static string FilePath { get { return Path.Combine(Phone.DataFolder, "settings.txt"); } }

        private static Dictionary<string, string> Load()
        {
            if (!File.Exists(FilePath))
                return new Dictionary<string, string>();
            return File.ReadAllLines(FilePath).Where(l => l.Contains("="))
                .ToDictionary(l => l.Substring(0, l.IndexOf('=')), l => Uri.UnescapeDataString(l.Substring(l.IndexOf('=') + 1)));
        }

        private static string Get(string key)
        {
            lock (sync)
                return Load().TryGetValue(key, out var value) ? value : null;
        }

        private static bool Set(string key, string value)
        {
            lock (sync)
            {
                var all = Load();
                all[key] = value;
                File.WriteAllLines(FilePath, all.Select(p => p.Key + "=" + Uri.EscapeDataString(p.Value ?? "")));
            }
            return true;
        }

        public Guid GetValueOrDefault(string key, Guid defaultValue, string fileName = null)
        {
            return Guid.TryParse(Get(key), out var value) ? value : defaultValue;
        }

        public int GetValueOrDefault(string key, int defaultValue, string fileName = null)
        {
            return int.TryParse(Get(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : defaultValue;
        }

        public bool GetValueOrDefault(string key, bool defaultValue, string fileName = null)
        {
            return bool.TryParse(Get(key), out var value) ? value : defaultValue;
        }

        public string GetValueOrDefault(string key, string defaultValue, string fileName = null)
        {
            return Get(key) ?? defaultValue;
        }

        public bool AddOrUpdateValue(string key, Guid value, string fileName = null) { return Set(key, value.ToString()); }
        public bool AddOrUpdateValue(string key, int value, string fileName = null) { return Set(key, value.ToString(CultureInfo.InvariantCulture)); }
        public bool AddOrUpdateValue(string key, bool value, string fileName = null) { return Set(key, value.ToString()); }
        public bool AddOrUpdateValue(string key, string value, string fileName = null) { return Set(key, value); }
    }
}
