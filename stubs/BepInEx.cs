// Stand-in for BepInEx, the game's plug-in loader: the plug-in attributes, BaseUnityPlugin and a
// ConfigFile that reads the plug-in's .cfg file. The loader itself is played by example/.
using BepInEx.Configuration;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        /// <summary>
        /// Name and Version are dropped in this stub, unlike BepInEx, whose attribute keeps them.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
        }

        public string GUID { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public BepInDependency(string DependencyGUID)
        {
        }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var plugin = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Config = new ConfigFile(Path.Combine("BepInEx", "config", plugin.GUID + ".cfg"));
        }

        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Configuration
{
    /// <summary>
    /// Reads "[Section]" headers and "Key = Value" lines; "#" lines are comments. Nothing is written.
    /// </summary>
    public class ConfigFile
    {
        private readonly Dictionary<string, string> saved = new Dictionary<string, string>();

        public ConfigFile(string path)
        {
            if (!File.Exists(path))
                return;
            var section = "";
            foreach (var raw in File.ReadAllLines(path))
            {
                var line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                    section = line.Substring(1, line.Length - 2).Trim();
                else if (!line.StartsWith("#") && line.Contains("="))
                {
                    var split = line.IndexOf('=');
                    saved[section + "\n" + line.Substring(0, split).Trim()] = line.Substring(split + 1).Trim();
                }
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            return Bind(section, key, defaultValue, new ConfigDescription(description, null));
        }

        /// <summary>
        /// Each call builds a new entry in this stub, unlike BepInEx, which returns the entry
        /// already bound to the same section and key; the saved text is parsed with
        /// Convert.ChangeType rather than BepInEx's own type converters.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            var value = saved.TryGetValue(section + "\n" + key, out var text) ? (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture) : defaultValue;
            return new ConfigEntry<T>(value, configDescription);
        }
    }

    public class ConfigDescription
    {
        /// <summary>
        /// The description and acceptableValues are ignored in this stub, unlike BepInEx, which
        /// keeps them.
        /// </summary>
        public ConfigDescription(string description, object acceptableValues, params object[] tags)
        {
            Tags = tags;
        }

        public object[] Tags { get; }
    }

    public abstract class ConfigEntryBase
    {
        protected ConfigEntryBase(ConfigDescription description)
        {
            Description = description;
        }

        public ConfigDescription Description { get; }

        public abstract object BoxedValue { get; set; }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T value;

        public ConfigEntry(T value, ConfigDescription description) : base(description)
        {
            this.value = value;
        }

        public event EventHandler SettingChanged;

        /// <summary>
        /// Setting a different value raises SettingChanged.
        /// </summary>
        public T Value
        {
            get { return value; }
            set
            {
                if (Equals(this.value, value))
                    return;
                this.value = value;
                SettingChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public override object BoxedValue
        {
            get { return Value; }
            set { Value = (T)value; }
        }
    }
}
