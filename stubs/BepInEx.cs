/*
 * Stand-in for BepInEx, the plug-in loader, which no registry serves. It holds only the members
 * that the plug-in, the start and the tests call: the plug-in attributes, BaseUnityPlugin with its
 * Logger and Config, the config folder, a ConfigFile that reads and writes a plain
 * "[Section]" / "Key = Value" file, setting entries with change events and range clamping, and a
 * log source that writes to the console.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }

        public string GUID { get; }

        public string Name { get; }

        public string Version { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class BepInProcess : Attribute
    {
        public BepInProcess(string ProcessName)
        {
            this.ProcessName = ProcessName;
        }

        public string ProcessName { get; }
    }

    public static class Paths
    {
        /// <summary>The BepInEx/config folder; the loader sets it at start.</summary>
        public static string ConfigPath { get; set; } = Path.Combine("BepInEx", "config");
    }

    public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"), true);
        }

        public ConfigFile Config { get; }

        protected ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Logging
{
    public sealed class ManualLogSource
    {
        public ManualLogSource(string sourceName)
        {
            SourceName = sourceName;
        }

        public string SourceName { get; }

        public void LogInfo(object data) => Write("Info   ", data);

        public void LogWarning(object data) => Write("Warning", data);

        public void LogError(object data) => Write("Error  ", data);

        private void Write(string level, object data)
        {
            Console.WriteLine("[" + level + ":" + SourceName + "] " + data);
        }
    }
}

namespace BepInEx.Configuration
{
    public sealed class ConfigFile
    {
        private readonly Dictionary<(string Section, string Key), string> _fileValues =
            new Dictionary<(string Section, string Key), string>();

        private readonly List<ConfigEntryBase> _entries = new List<ConfigEntryBase>();

        public ConfigFile(string configPath, bool saveOnInit)
        {
            ConfigFilePath = configPath;
            if (File.Exists(configPath))
            {
                Read();
            }
            else if (saveOnInit)
            {
                Save();
            }
        }

        public string ConfigFilePath { get; }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            return Bind(section, key, defaultValue, new ConfigDescription(description));
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            var existing = _entries.FirstOrDefault(entry => entry.Section == section && entry.Key == key);
            if (existing != null)
            {
                return (ConfigEntry<T>)existing;
            }

            var created = new ConfigEntry<T>(this, section, key, defaultValue, configDescription);
            _entries.Add(created);
            if (_fileValues.TryGetValue((section, key), out string text))
            {
                created.SetSerializedValue(text);
            }

            Save();
            return created;
        }

        public void Save()
        {
            var directory = Path.GetDirectoryName(ConfigFilePath);
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }

            var lines = new List<string>();
            foreach (var section in _entries.GroupBy(entry => entry.Section).OrderBy(group => group.Key, StringComparer.Ordinal))
            {
                lines.Add("[" + section.Key + "]");
                lines.Add(string.Empty);
                foreach (var entry in section)
                {
                    lines.Add("## " + entry.Description.Description);
                    lines.Add("# Default value: " + ConfigEntryBase.Serialize(entry.DefaultValue));
                    lines.Add(entry.Key + " = " + ConfigEntryBase.Serialize(entry.BoxedValue));
                    lines.Add(string.Empty);
                }
            }

            File.WriteAllLines(ConfigFilePath, lines);
        }

        private void Read()
        {
            string section = string.Empty;
            foreach (var raw in File.ReadAllLines(ConfigFilePath))
            {
                var line = raw.Trim();
                if (line.StartsWith("[", StringComparison.Ordinal) && line.EndsWith("]", StringComparison.Ordinal))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }

                var split = line.IndexOf('=');
                if (line.StartsWith("#", StringComparison.Ordinal) || split <= 0)
                {
                    continue;
                }

                _fileValues[(section, line.Substring(0, split).Trim())] = line.Substring(split + 1).Trim();
            }
        }
    }

    public sealed class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
        {
            Description = description;
            AcceptableValues = acceptableValues;
        }

        public string Description { get; }

        public AcceptableValueBase AcceptableValues { get; }
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
    }

    public sealed class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public AcceptableValueRange(T minValue, T maxValue)
        {
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public T MinValue { get; }

        public T MaxValue { get; }

        public override object Clamp(object value)
        {
            if (MinValue.CompareTo(value) > 0)
            {
                return MinValue;
            }

            return MaxValue.CompareTo(value) < 0 ? MaxValue : value;
        }
    }

    public abstract class ConfigEntryBase
    {
        protected ConfigEntryBase(string section, string key, object defaultValue, ConfigDescription description)
        {
            Section = section;
            Key = key;
            DefaultValue = defaultValue;
            Description = description;
        }

        public string Section { get; }

        public string Key { get; }

        public object DefaultValue { get; }

        public ConfigDescription Description { get; }

        public abstract object BoxedValue { get; }

        internal abstract void SetSerializedValue(string text);

        internal static string Serialize(object value)
        {
            return value is bool flag
                ? (flag ? "true" : "false")
                : Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private readonly ConfigFile _file;
        private T _value;

        internal ConfigEntry(ConfigFile file, string section, string key, T defaultValue, ConfigDescription description)
            : base(section, key, defaultValue, description)
        {
            _file = file;
            _value = Clamp(defaultValue);
        }

        public event EventHandler SettingChanged;

        public override object BoxedValue => _value;

        public T Value
        {
            get { return _value; }
            set
            {
                value = Clamp(value);
                if (Equals(_value, value))
                {
                    return;
                }

                _value = value;
                _file.Save();
                SettingChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        internal override void SetSerializedValue(string text)
        {
            try
            {
                _value = Clamp((T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture));
            }
            catch (FormatException)
            {
                // A value that cannot be read keeps the default.
            }
        }

        private T Clamp(T value)
        {
            return Description.AcceptableValues == null ? value : (T)Description.AcceptableValues.Clamp(value);
        }
    }
}
