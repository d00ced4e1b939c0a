// Stand-in for the BepInEx mod loader (BepInEx, BepInEx.Configuration, BepInEx.Logging), written
// for this project: plug-in base class, config files, log sources and the loading of plug-ins.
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
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; this.Version = Version; }
        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
    }

    public static class Paths
    {
        /// <summary>BepInEx/config under the working folder.</summary>
        public static string ConfigPath { get { return Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config"); } }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        /// <summary>
        /// A class without [BepInPlugin] still gets a logger and a config file here, both named
        /// after its type, whereas BepInEx throws InvalidOperationException for it.
        /// </summary>
        protected BaseUnityPlugin()
        {
            BepInPlugin info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(info != null ? info.Name : GetType().Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, (info != null ? info.GUID : GetType().FullName) + ".cfg"));
        }

        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Bootstrap
{
    /// <summary>Stand-in only: loads plug-ins as the loader does.</summary>
    public static class Chainloader
    {
        /// <summary>Each BaseUnityPlugin subclass with [BepInPlugin] goes on a new GameObject, its Awake run.</summary>
        public static List<BaseUnityPlugin> Load(params Assembly[] assemblies)
        {
            var loaded = new List<BaseUnityPlugin>();
            // Plug-ins start here in assembly and type order, with no check for a repeated GUID,
            // while BepInEx orders them by declared dependencies and skips a GUID already loaded.
            foreach (Type type in assemblies.SelectMany(a => a.GetTypes()))
            {
                BepInPlugin info = type.GetCustomAttribute<BepInPlugin>();
                if (info == null || type.IsAbstract || !typeof(BaseUnityPlugin).IsAssignableFrom(type)) continue;
                Console.WriteLine("[Info   :   BepInEx] Loading [" + info.Name + " " + info.Version + "]");
                loaded.Add((BaseUnityPlugin)new GameObject(info.GUID).AddComponent(type));
            }
            return loaded;
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public ManualLogSource(string sourceName) { SourceName = sourceName; }
        public string SourceName { get; }
        public void LogInfo(object data) { Write("Info   ", data); }
        public void LogWarning(object data) { Write("Warning", data); }
        public void LogError(object data) { Write("Error  ", data); }
        private void Write(string level, object data) { Console.WriteLine("[" + level + ":" + SourceName + "] " + data); }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigDescription
    {
        public ConfigDescription(string description) { Description = description; }
        public string Description { get; }
    }

    public abstract class ConfigEntryBase
    {
        internal string Section, Key, Description;
        internal abstract string Text { get; }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private readonly ConfigFile _file;
        private T _value;
        internal ConfigEntry(ConfigFile file, T value) { _file = file; _value = value; }
        public T DefaultValue { get; internal set; }
        /// <summary>Setting it saves the file.</summary>
        public T Value
        {
            get { return _value; }
            // Saves on every set, even to the same value, and raises no SettingChanged event,
            // unlike BepInEx.
            set { _value = value; _file.Save(); }
        }
        internal override string Text
        {
            get { return _value is bool b ? (b ? "true" : "false") : Convert.ToString(_value, CultureInfo.InvariantCulture); }
        }
    }

    /// <summary>A .cfg file: sections [X], lines Key = value, comments ##. Values not bound yet are kept.</summary>
    public class ConfigFile
    {
        private readonly List<ConfigEntryBase> _entries = new List<ConfigEntryBase>();
        private readonly List<string[]> _unbound = new List<string[]>();
        public ConfigFile(string configPath)
        {
            ConfigFilePath = configPath;
            if (!File.Exists(configPath)) return;
            string section = "";
            foreach (string raw in File.ReadAllLines(configPath))
            {
                string line = raw.Trim();
                int eq = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (!line.StartsWith("#") && eq > 0)
                    _unbound.Add(new[] { section, line.Substring(0, eq).Trim(), line.Substring(eq + 1).Trim() });
            }
        }
        public string ConfigFilePath { get; }

        /// <summary>The value in the file when there is one, the default otherwise; the file is then written.</summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            T value = defaultValue;
            // Binding the same section and key twice adds a second entry here, while BepInEx
            // returns the entry already bound.
            string[] read = _unbound.LastOrDefault(u => u[0] == section && u[1] == key);
            if (read != null)
            {
                try { value = (T)Convert.ChangeType(read[2], typeof(T), CultureInfo.InvariantCulture); }
                catch (Exception) { value = defaultValue; }
                _unbound.RemoveAll(u => u[0] == section && u[1] == key);
            }
            var entry = new ConfigEntry<T>(this, value) { Section = section, Key = key, Description = description, DefaultValue = defaultValue };
            _entries.Add(entry);
            Save();
            return entry;
        }

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            var all = _entries.Select(e => new[] { e.Section, e.Key, e.Text, e.Description }).Concat(_unbound);
            var lines = new List<string>();
            foreach (var group in all.GroupBy(e => e[0]))
            {
                lines.Add("[" + group.Key + "]");
                lines.Add("");
                foreach (string[] e in group)
                {
                    if (e.Length > 3) lines.Add("## " + e[3]);
                    lines.Add(e[1] + " = " + e[2]);
                    lines.Add("");
                }
            }
            File.WriteAllLines(ConfigFilePath, lines);
        }
    }
}
