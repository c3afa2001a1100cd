// Stand-in for the BepInEx loader's plugin API: BepInPlugin, BaseUnityPlugin, Paths, ConfigFile /
// ConfigEntry and ManualLogSource. Not BepInEx: a small working replacement written from the
// plugin's calls. The config file is a plain "[Section]" / "## description" / "key = value" text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public Version Version { get; }

        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = new Version(Version);
        }
    }

    public static class Paths
    {
        /// <summary>Where each plugin's "&lt;GUID&gt;.cfg" goes; the host may point it elsewhere.</summary>
        public static string ConfigPath = Path.Combine(Environment.CurrentDirectory, "BepInEx", "config");
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }

        protected BaseUnityPlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = BepInEx.Logging.Logger.CreateLogSource(info.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"), true);
        }
    }
}

namespace BepInEx.Logging
{
    /// <summary>
    /// Only three levels here; BepInEx's LogLevel is a flags enum with more, such as Message and
    /// Debug.
    /// </summary>
    public enum LogLevel { Error, Warning, Info }

    public static class Logger
    {
        /// <summary>Every line written by any source, as printed.</summary>
        public static readonly List<string> Lines = new List<string>();

        public static ManualLogSource CreateLogSource(string sourceName) => new ManualLogSource(sourceName);
    }

    /// <summary>Prints each line with its level and source to standard output.</summary>
    public class ManualLogSource
    {
        public string SourceName { get; }
        public ManualLogSource(string sourceName) { SourceName = sourceName; }

        public void Log(LogLevel level, object data)
        {
            string line = "[" + level.ToString().PadRight(7) + ":" + SourceName + "] " + data;
            lock (Logger.Lines) Logger.Lines.Add(line);
            Console.WriteLine(line);
        }

        public void LogInfo(object data) => Log(LogLevel.Info, data);
        public void LogWarning(object data) => Log(LogLevel.Warning, data);
        public void LogError(object data) => Log(LogLevel.Error, data);
    }
}

namespace BepInEx.Configuration
{
    public class ConfigDefinition
    {
        public string Section { get; }
        public string Key { get; }
        public ConfigDefinition(string section, string key) { Section = section; Key = key; }
    }

    public class ConfigDescription
    {
        public string Description { get; }
        public ConfigDescription(string description) { Description = description; }
    }

    public abstract class ConfigEntryBase
    {
        public ConfigFile ConfigFile { get; }
        public ConfigDefinition Definition { get; }
        public ConfigDescription Description { get; }
        public object DefaultValue { get; }
        public abstract object BoxedValue { get; }

        protected ConfigEntryBase(ConfigFile file, ConfigDefinition definition, object defaultValue, ConfigDescription description)
        {
            ConfigFile = file;
            Definition = definition;
            DefaultValue = defaultValue;
            Description = description;
        }

        internal static string ToText(object value) =>
            value is float f ? f.ToString("R", CultureInfo.InvariantCulture)
            : value is bool b ? (b ? "true" : "false")
            : Convert.ToString(value, CultureInfo.InvariantCulture);

        /// <summary>bool, float (invariant culture), string and enums; null when the text doesn't parse.</summary>
        internal static object FromText(string text, Type type)
        {
            try
            {
                if (type == typeof(string)) return text;
                if (type.IsEnum) return Enum.Parse(type, text.Trim(), true);
                if (type == typeof(bool)) return bool.Parse(text.Trim());
                if (type == typeof(float)) return float.Parse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);
            }
            catch (Exception) { }
            // Any other type, int included, ends here, so such an entry always starts at its
            // default; BepInEx also converts integers and other types.
            return null;
        }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T _value;

        internal ConfigEntry(ConfigFile file, ConfigDefinition definition, T defaultValue, ConfigDescription description, T value)
            : base(file, definition, defaultValue, description) { _value = value; }

        public override object BoxedValue => _value;

        /// <summary>Setting a different value saves the file, as SaveOnConfigSet does by default.</summary>
        public T Value
        {
            get => _value;
            set
            {
                if (EqualityComparer<T>.Default.Equals(_value, value)) return;
                // Nothing else is notified in this stub, unlike BepInEx, whose entries also raise
                // SettingChanged when the value changes.
                _value = value;
                if (ConfigFile.SaveOnConfigSet) ConfigFile.Save();
            }
        }
    }

    public class ConfigFile
    {
        private readonly List<ConfigEntryBase> _entries = new List<ConfigEntryBase>();
        /// <summary>Values read from the file, keyed "section\nkey", waiting for their Bind.</summary>
        private readonly Dictionary<string, string> _stored = new Dictionary<string, string>();

        public string ConfigFilePath { get; }
        public bool SaveOnConfigSet { get; set; } = true;

        public ConfigFile(string configPath, bool saveOnInit)
        {
            ConfigFilePath = configPath;
            if (File.Exists(configPath)) Load();
            else if (saveOnInit) Save();
        }

        /// <summary>Returns the value stored in the file, or the default, which it writes.</summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            T value = defaultValue;
            if (_stored.TryGetValue(section + "\n" + key, out string text) && ConfigEntryBase.FromText(text, typeof(T)) is T parsed)
                value = parsed;
            var entry = new ConfigEntry<T>(this, new ConfigDefinition(section, key), defaultValue, new ConfigDescription(description), value);
            // Binding the same section and key twice adds a second entry, and Save then writes the
            // key twice; BepInEx returns the entry already bound.
            _entries.Add(entry);
            // Saves on every Bind, even with SaveOnConfigSet off; BepInEx saves here only when
            // SaveOnConfigSet is on.
            Save();
            return entry;
        }

        private void Load()
        {
            string section = "";
            foreach (string raw in File.ReadAllLines(ConfigFilePath, Encoding.UTF8))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line[0] == '#') continue;
                if (line[0] == '[' && line.EndsWith("]")) { section = line.Substring(1, line.Length - 2); continue; }
                int eq = line.IndexOf('=');
                if (eq > 0) _stored[section + "\n" + line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
        }

        /// <summary>Writes every bound entry by section, with its description and default.</summary>
        public void Save()
        {
            var sb = new StringBuilder();
            var sections = new List<string>();
            foreach (ConfigEntryBase e in _entries) if (!sections.Contains(e.Definition.Section)) sections.Add(e.Definition.Section);
            foreach (string section in sections)
            {
                sb.Append('[').Append(section).Append("]\n\n");
                foreach (ConfigEntryBase e in _entries)
                {
                    if (e.Definition.Section != section) continue;
                    sb.Append("## ").Append(e.Description.Description).Append('\n');
                    sb.Append("# Default value: ").Append(ConfigEntryBase.ToText(e.DefaultValue)).Append('\n');
                    sb.Append(e.Definition.Key).Append(" = ").Append(ConfigEntryBase.ToText(e.BoxedValue)).Append("\n\n");
                }
            }
            string dir = Path.GetDirectoryName(ConfigFilePath);
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            File.WriteAllText(ConfigFilePath, sb.ToString(), new UTF8Encoding(false));
        }
    }
}
