using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Engine.Navigator.IxroRa.Exceptions;

namespace Engine.Navigator.IxroRa.Settings
{
    /// <summary>
    /// The IxroRa host's per-user Settings.ini (%APPDATA%\LanriNix\IxroRa\Settings.ini): sections of
    /// key=value lines. Reload reads the file, SetDefaultSetting sets a key only where it is not
    /// set yet, and Save writes the file back. Lock runs code while other threads of this process
    /// wait, so concurrent starts of the host do not interleave their read-modify-write cycles.
    /// </summary>
    public class IxroRaSettings
    {
        private static readonly object Sync = new object();

        public static readonly IxroRaSettings Default = new IxroRaSettings(
            Path.Combine(Constants.AppDataIxroRaPath, Constants.SettingsFilename));

        private readonly string _path;
        private readonly List<KeyValuePair<string, List<string>>> _sections = new List<KeyValuePair<string, List<string>>>();

        public IxroRaSettings(string path)
        {
            _path = path;
        }

        /// <summary>
        /// A setting that the adapter wants in place before the host starts.
        /// </summary>
        public class DefaultSetting
        {
            public DefaultSetting(string section, string key, string value)
            {
                Section = section;
                Key = key;
                Value = value;
            }

            public string Section { get; }
            public string Key { get; }
            public string Value { get; }
        }

        public void Lock(Action code)
        {
            lock (Sync)
            {
                code();
            }
        }

        public void Reload()
        {
            _sections.Clear();
            if (!File.Exists(_path)) return;
            List<string> current = null;
            foreach (var line in File.ReadAllLines(_path, Encoding.UTF8))
            {
                var trimmed = line.Trim();
                if (trimmed.StartsWith("[") && trimmed.EndsWith("]"))
                {
                    current = new List<string>();
                    _sections.Add(new KeyValuePair<string, List<string>>(trimmed.Substring(1, trimmed.Length - 2), current));
                }
                else if (current != null)
                {
                    current.Add(line);
                }
            }
        }

        public string GetValue(string section, string key)
        {
            var lines = _sections.Where(s => string.Equals(s.Key, section, StringComparison.OrdinalIgnoreCase)).Select(s => s.Value).FirstOrDefault();
            var line = lines?.FirstOrDefault(l => IsKey(l, key));
            return line?.Substring(line.IndexOf('=') + 1);
        }

        public void SetDefaultSetting(DefaultSetting setting)
        {
            if (GetValue(setting.Section, setting.Key) != null) return;
            var lines = _sections.Where(s => string.Equals(s.Key, setting.Section, StringComparison.OrdinalIgnoreCase)).Select(s => s.Value).FirstOrDefault();
            if (lines == null)
            {
                lines = new List<string>();
                _sections.Add(new KeyValuePair<string, List<string>>(setting.Section, lines));
            }
            lines.Add(setting.Key + "=" + setting.Value);
        }

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            var text = new StringBuilder();
            foreach (var section in _sections)
            {
                text.Append('[').Append(section.Key).Append(']').Append("\r\n");
                foreach (var line in section.Value) text.Append(line).Append("\r\n");
            }
            File.WriteAllText(_path, text.ToString(), Encoding.UTF8);
        }

        private static bool IsKey(string line, string key)
        {
            var index = line.IndexOf('=');
            return index > 0 && string.Equals(line.Substring(0, index).Trim(), key, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The host's licence cannot be verified here, so the check always refuses.
        /// </summary>
        public static void CheckLicense()
        {
            throw ExceptionManager.LicenseNotInstalled();
        }
    }
}
