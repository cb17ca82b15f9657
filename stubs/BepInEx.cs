// Stand-in for the BepInEx loader: the plugin attribute and base class, the config file under
// BepInEx/config in the current folder, and the console log. The host adds a plugin to a GameObject
// as the loader does.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version) => (this.GUID, this.Name, this.Version) = (GUID, Name, Version);

        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
        }

        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public ManualLogSource(string sourceName) => SourceName = sourceName;

        public string SourceName { get; }

        public void LogInfo(object data) => Log("Info", data);
        public void LogWarning(object data) => Log("Warning", data);

        private void Log(string level, object data) => Console.WriteLine($"[{level,-7}:{SourceName}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public AcceptableValueRange(T minValue, T maxValue) => (MinValue, MaxValue) = (minValue, maxValue);

        public T MinValue { get; }
        public T MaxValue { get; }

        public override object Clamp(object value) => MinValue.CompareTo(value) > 0 ? MinValue : MaxValue.CompareTo(value) < 0 ? MaxValue : value;
    }

    public class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null) => (Description, AcceptableValues) = (description, acceptableValues);

        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
    }

    public abstract class ConfigEntryBase
    {
        public string Section, Key;
        public ConfigDescription Description;
        public object DefaultValue;
        public abstract object BoxedValue { get; }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T _value;

        // Values outside the entry's range are clamped into it.
        public T Value
        {
            get => _value;
            set => _value = (T)(Description.AcceptableValues?.Clamp(value) ?? value);
        }

        public override object BoxedValue => Value;
    }

    // A key is written by its KeyCode name; Empty (None) is unbound and never fires.
    public struct KeyboardShortcut
    {
        public static readonly KeyboardShortcut Empty = new KeyboardShortcut(KeyCode.None);

        public KeyboardShortcut(KeyCode mainKey) => MainKey = mainKey;

        public KeyCode MainKey { get; }

        public bool IsDown() => MainKey != KeyCode.None && Input.GetKeyDown(MainKey);

        public override string ToString() => MainKey.ToString();

        public static KeyboardShortcut Deserialize(string str) => new KeyboardShortcut(Enum.TryParse(str, out KeyCode key) ? key : KeyCode.None);
    }

    // Values are read from the file when it exists; the file is written again after each Bind, with
    // every entry's section, description, default and value.
    public class ConfigFile
    {
        private readonly string _path;
        private readonly Dictionary<string, string> _read = new Dictionary<string, string>();
        private readonly List<ConfigEntryBase> _entries = new List<ConfigEntryBase>();

        public ConfigFile(string path)
        {
            _path = path;
            string section = "";
            foreach (string line in File.Exists(path) ? File.ReadAllLines(path) : new string[0])
            {
                string text = line.Trim();
                int equals = text.IndexOf('=');
                if (text.StartsWith("[") && text.EndsWith("]"))
                {
                    section = text.Substring(1, text.Length - 2);
                }
                else if (!text.StartsWith("#") && equals > 0)
                {
                    _read[section + "." + text.Substring(0, equals).Trim()] = text.Substring(equals + 1).Trim();
                }
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            return Bind(section, key, defaultValue, new ConfigDescription(description));
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription description)
        {
            ConfigEntry<T> entry = new ConfigEntry<T> { Section = section, Key = key, Description = description, DefaultValue = defaultValue };
            entry.Value = _read.TryGetValue(section + "." + key, out string text) ? Parse<T>(text) : defaultValue;
            _entries.Add(entry);
            Save();
            return entry;
        }

        private void Save()
        {
            List<string> lines = new List<string>();
            foreach (IGrouping<string, ConfigEntryBase> section in _entries.GroupBy(e => e.Section))
            {
                lines.Add("[" + section.Key + "]");
                foreach (ConfigEntryBase e in section)
                {
                    lines.Add("");
                    lines.Add("## " + e.Description.Description);
                    lines.Add("# Default value: " + Write(e.DefaultValue));
                    lines.Add(e.Key + " = " + Write(e.BoxedValue));
                }
                lines.Add("");
            }
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            File.WriteAllLines(_path, lines);
        }

        private static string Write(object value)
        {
            return value is bool b ? (b ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private static T Parse<T>(string text)
        {
            if (typeof(T) == typeof(KeyboardShortcut))
            {
                return (T)(object)KeyboardShortcut.Deserialize(text);
            }
            return (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
        }
    }
}
