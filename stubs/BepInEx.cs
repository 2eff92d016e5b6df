// Stand-in for BepInEx: the plugin base class and attribute, the .cfg settings file, the log, the
// keyboard input and the chain loader that loads every DLL in BepInEx/plugins. Only what the plugin
// and the stand-in game use.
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
    public sealed class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; this.Version = Version; }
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
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"), info);
        }

        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }
    }

    public static class Paths
    {
        public static string ConfigPath { get; internal set; } = "";
    }

    /// <summary>The keyboard and mouse keys, as the game's input system reports them.</summary>
    public static class UnityInput
    {
        public static IInputSystem Current { get; } = new InputSystem();

        public interface IInputSystem
        {
            bool GetKey(KeyCode key);
            bool GetKeyDown(KeyCode key);
        }

        private sealed class InputSystem : IInputSystem
        {
            /// <summary>
            /// Keys are read here by their KeyCode name through the game's ZInput, not from Unity's
            /// Input as BepInEx's UnityInput reads them.
            /// </summary>
            public bool GetKey(KeyCode key) => global::ZInput.Held(key.ToString());
            public bool GetKeyDown(KeyCode key) => global::ZInput.Down(key.ToString());
        }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        /// <summary>Loads every DLL in the game's BepInEx/plugins and adds each [BepInPlugin] class to
        /// one GameObject.</summary>
        public static GameObject Start(string gameRoot)
        {
            string pluginPath = Path.Combine(gameRoot, "BepInEx", "plugins");
            Paths.ConfigPath = Path.Combine(gameRoot, "BepInEx", "config");
            Directory.CreateDirectory(pluginPath);
            GameObject manager = new GameObject("BepInEx_Manager");
            // Assemblies load in ordinal file-name order and every plugin type is added at once,
            // with no sorting by declared dependencies and no skipping of a plugin whose load
            // fails, as BepInEx's chain loader would do.
            foreach (string path in Directory.GetFiles(pluginPath, "*.dll").OrderBy(path => path, StringComparer.Ordinal))
            {
                Type[] plugins = Assembly.LoadFile(Path.GetFullPath(path)).GetTypes()
                    .Where(type => typeof(BaseUnityPlugin).IsAssignableFrom(type) && type.GetCustomAttribute<BepInPlugin>() != null).ToArray();
                foreach (Type type in plugins) manager.AddComponent(type);
            }
            return manager;
        }
    }
}

namespace BepInEx.Logging
{
    public sealed class ManualLogSource
    {
        private readonly string _name;

        public ManualLogSource(string sourceName) { _name = sourceName; }

        /// <summary>
        /// Lines go only to Debug.UnityLog here, not to BepInEx's log listeners and log file.
        /// </summary>
        public void LogInfo(object data) { Log("Info   ", data); }
        public void LogError(object data) { Log("Error  ", data); }

        private void Log(string level, object data) { Debug.UnityLog?.Invoke("[" + level + ":" + _name + "] " + data); }
    }
}

namespace BepInEx.Configuration
{
    public sealed class ConfigDefinition
    {
        public ConfigDefinition(string section, string key) { Section = section; Key = key; }
        public string Section { get; }
        public string Key { get; }
    }

    public class ConfigDescription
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
        public abstract string ToDescriptionString();
    }

    public sealed class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        /// <summary>
        /// No check that the minimum is not above the maximum, unlike BepInEx, which throws for
        /// such a range.
        /// </summary>
        public AcceptableValueRange(T minValue, T maxValue) { MinValue = minValue; MaxValue = maxValue; }
        public T MinValue { get; }
        public T MaxValue { get; }

        public override object Clamp(object value) =>
            MinValue.CompareTo(value) > 0 ? MinValue : MaxValue.CompareTo(value) < 0 ? MaxValue : value;

        public override string ToDescriptionString() =>
            "# Acceptable value range: From " + ConfigFile.Write(MinValue) + " to " + ConfigFile.Write(MaxValue);
    }

    public abstract class ConfigEntryBase
    {
        private protected ConfigEntryBase(ConfigFile file, ConfigDefinition definition, ConfigDescription description, object defaultValue)
        {
            ConfigFile = file;
            Definition = definition;
            Description = description;
            DefaultValue = defaultValue;
        }

        public ConfigFile ConfigFile { get; }
        public ConfigDefinition Definition { get; }
        public ConfigDescription Description { get; }
        public object DefaultValue { get; }
        public abstract object BoxedValue { get; set; }
        public abstract Type SettingType { get; }

        /// <summary>Takes a value as the file writes it; one that does not parse is left out.</summary>
        internal void SetSerializedValue(string text)
        {
            // A value that fails to parse is dropped silently here, where BepInEx logs a warning
            // for it.
            try { BoxedValue = ConfigFile.Read(text, SettingType); }
            catch (Exception exception) when (exception is FormatException or ArgumentException or OverflowException) { }
        }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T _value;

        internal ConfigEntry(ConfigFile file, ConfigDefinition definition, T defaultValue, ConfigDescription description)
            : base(file, definition, description, defaultValue)
        {
            _value = defaultValue;
        }

        public T Value
        {
            get => _value;
            set
            {
                _value = Description.AcceptableValues == null ? value : (T)Description.AcceptableValues.Clamp(value);
                // The file is written on every set, even when the value does not change, and no
                // SettingChanged event is raised, unlike BepInEx, which skips equal values and
                // saves only when SaveOnConfigSet is on.
                ConfigFile.Save();
            }
        }

        public override object BoxedValue { get => Value; set => Value = (T)value; }
        public override Type SettingType => typeof(T);
    }

    /// <summary>A settings file: every bound entry is written with its section, description and value;
    /// values already in the file are taken when an entry is bound.</summary>
    public sealed class ConfigFile
    {
        private readonly List<ConfigEntryBase> _entries = new List<ConfigEntryBase>();
        private readonly BepInPlugin _owner;
        private Dictionary<string, string> _fileValues;

        public ConfigFile(string configPath, BepInPlugin ownerMetadata)
        {
            ConfigFilePath = configPath;
            _owner = ownerMetadata;
            _fileValues = ReadFile();
        }

        public string ConfigFilePath { get; }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            ConfigEntry<T> entry = new ConfigEntry<T>(this, new ConfigDefinition(section, key), defaultValue, configDescription ?? new ConfigDescription(""));
            // Binding the same section and key twice adds a second entry here, where BepInEx
            // returns the entry already bound.
            _entries.Add(entry);
            TakeFileValue(entry);
            Save();
            return entry;
        }

        /// <summary>Reads the file back into the entries already bound.</summary>
        public void Reload()
        {
            _fileValues = ReadFile();
            foreach (ConfigEntryBase entry in _entries) TakeFileValue(entry);
        }

        private void TakeFileValue(ConfigEntryBase entry)
        {
            if (_fileValues.TryGetValue(entry.Definition.Section + "." + entry.Definition.Key, out string text))
                entry.SetSerializedValue(text);
        }

        public void Save()
        {
            List<string> lines = new List<string>
            {
                "## Settings file was created by plugin " + _owner.Name + " v" + _owner.Version,
                "## Plugin GUID: " + _owner.GUID
            };
            foreach (IGrouping<string, ConfigEntryBase> section in _entries.GroupBy(entry => entry.Definition.Section))
            {
                lines.Add("");
                lines.Add("[" + section.Key + "]");
                foreach (ConfigEntryBase entry in section)
                {
                    lines.Add("");
                    lines.Add("## " + entry.Description.Description);
                    lines.Add("# Setting type: " + entry.SettingType.Name);
                    lines.Add("# Default value: " + Write(entry.DefaultValue));
                    if (entry.SettingType.IsEnum) lines.Add("# Acceptable values: " + string.Join(", ", Enum.GetNames(entry.SettingType)));
                    if (entry.Description.AcceptableValues != null) lines.Add(entry.Description.AcceptableValues.ToDescriptionString());
                    lines.Add(entry.Definition.Key + " = " + Write(entry.BoxedValue));
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            File.WriteAllLines(ConfigFilePath, lines);
        }

        internal static string Write(object value) => value switch
        {
            float number => number.ToString(CultureInfo.InvariantCulture),
            KeyboardShortcut shortcut => shortcut.Serialize(),
            _ => Convert.ToString(value, CultureInfo.InvariantCulture)
        };

        internal static object Read(string text, Type type) =>
            type.IsEnum ? Enum.Parse(type, text, true)
            : type == typeof(KeyboardShortcut) ? KeyboardShortcut.Deserialize(text)
            : Convert.ChangeType(text, type, CultureInfo.InvariantCulture);

        private Dictionary<string, string> ReadFile()
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            if (!File.Exists(ConfigFilePath)) return values;
            string section = "";
            foreach (string raw in File.ReadAllLines(ConfigFilePath))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2).Trim();
                else if (!line.StartsWith("#") && line.IndexOf('=') is int split and > 0)
                    values[section + "." + line.Substring(0, split).Trim()] = line.Substring(split + 1).Trim();
            }
            return values;
        }
    }

    /// <summary>A main key and the modifiers held with it, written like "F8 + LeftControl"; empty for
    /// none.</summary>
    public struct KeyboardShortcut
    {
        private readonly KeyCode[] _keys;

        public KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers)
        {
            _keys = new[] { mainKey }.Concat(modifiers).ToArray();
        }

        public static readonly KeyboardShortcut Empty = new KeyboardShortcut(KeyCode.None);
        public KeyCode MainKey => _keys?.FirstOrDefault() ?? KeyCode.None;
        public IEnumerable<KeyCode> Modifiers => _keys?.Skip(1) ?? Enumerable.Empty<KeyCode>();

        public string Serialize() => MainKey == KeyCode.None ? "" : string.Join(" + ", _keys);

        public static KeyboardShortcut Deserialize(string text)
        {
            // A key name that does not parse throws here, where BepInEx logs the error and returns
            // Empty.
            KeyCode[] keys = text.Split(new[] { '+' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(key => (KeyCode)Enum.Parse(typeof(KeyCode), key.Trim(), true)).ToArray();
            return keys.Length == 0 ? Empty : new KeyboardShortcut(keys[0], keys.Skip(1).ToArray());
        }
    }
}
