// Stand-in for BepInEx 5, the mod loader that hosts the plug-in in the game:
// plug-in metadata, the plug-in base class, logging, and .cfg files on disk.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx {
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute {
        public readonly string GUID, Name;

        /// <summary>
        /// The version argument is ignored here, unlike BepInEx, whose attribute keeps it as a
        /// Version property.
        /// </summary>
        public BepInPlugin(string guid, string name, string version) {
            GUID = guid;
            Name = name;
        }
    }

    public class BaseUnityPlugin : UnityEngine.MonoBehaviour {
        protected ManualLogSource Logger;
        protected ConfigFile Config;

        protected BaseUnityPlugin() {
            BepInPlugin meta = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Logger = new ManualLogSource(meta.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, meta.GUID + ".cfg"));
        }
    }

    public class PluginInfo {
        public BaseUnityPlugin Instance;
    }

    public static class Paths {
        public static string ConfigPath = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
    }
}

namespace BepInEx.Bootstrap {
    public static class Chainloader {
        /// <summary>Loaded plug-ins by GUID.</summary>
        public static readonly Dictionary<string, PluginInfo> PluginInfos = new Dictionary<string, PluginInfo>();
    }
}

namespace BepInEx.Logging {
    public class ManualLogSource {
        readonly string name;

        public ManualLogSource(string name) { this.name = name; }

        /// <summary>
        /// Writes straight to standard output, where BepInEx passes the message to its registered
        /// log listeners.
        /// </summary>
        public void LogInfo(object data) { Console.WriteLine("[Info   :" + name + "] " + data); }
    }
}

namespace BepInEx.Configuration {
    public sealed class ConfigDefinition {
        public readonly string Section, Key;

        public ConfigDefinition(string section, string key) {
            Section = section;
            Key = key;
        }

        public override bool Equals(object o) {
            ConfigDefinition d = o as ConfigDefinition;
            return d != null && d.Section == Section && d.Key == Key;
        }

        public override int GetHashCode() { return (Section + "\n" + Key).GetHashCode(); }
    }

    public abstract class ConfigEntryBase {
        internal ConfigFile File;
        internal string Description;
        internal abstract string Text { get; }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase {
        public event EventHandler SettingChanged;
        T value;

        internal ConfigEntry(T value) { this.value = value; }

        public T Value {
            get { return value; }
            set {
                if (Equals(this.value, value)) return;
                this.value = value;
                if (SettingChanged != null) SettingChanged(this, EventArgs.Empty);
                File.Save();
            }
        }

        // Booleans are written true/false, as a hand-edited file has them.
        internal override string Text {
            get {
                string s = Convert.ToString(value, CultureInfo.InvariantCulture);
                return value is bool ? s.ToLowerInvariant() : s;
            }
        }
    }

    /// <summary>A .cfg file: [Section] headers, Key = value lines, # comments.</summary>
    public class ConfigFile {
        readonly string path;
        readonly Dictionary<ConfigDefinition, ConfigEntryBase> entries = new Dictionary<ConfigDefinition, ConfigEntryBase>();

        /// <summary>Values read from the file that nothing has bound yet.</summary>
        Dictionary<ConfigDefinition, string> OrphanedEntries { get; } = new Dictionary<ConfigDefinition, string>();

        public ConfigFile(string path) {
            this.path = path;
            if (!System.IO.File.Exists(path)) return;
            string section = "";
            foreach (string raw in System.IO.File.ReadAllLines(path)) {
                string line = raw.Trim();
                int eq = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (line.Length > 0 && !line.StartsWith("#") && eq > 0)
                    OrphanedEntries[new ConfigDefinition(section, line.Substring(0, eq).Trim())] = line.Substring(eq + 1).Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) {
            ConfigDefinition def = new ConfigDefinition(section, key);
            ConfigEntryBase known;
            if (entries.TryGetValue(def, out known)) return (ConfigEntry<T>)known;
            T value = defaultValue;
            string text;
            if (OrphanedEntries.TryGetValue(def, out text)) {
                value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
                OrphanedEntries.Remove(def);
            }
            ConfigEntry<T> entry = new ConfigEntry<T>(value) { File = this, Description = description };
            entries[def] = entry;
            Save();
            return entry;
        }

        /// <summary>Writes the bound entries under their descriptions, then the orphans still waiting.</summary>
        public void Save() {
            // Each entry is written with only its description above it, unlike BepInEx, which also
            // writes the setting type and default value as comments, and a header naming the
            // plug-in.
            SortedDictionary<string, StringBuilder> sections = new SortedDictionary<string, StringBuilder>();
            foreach (KeyValuePair<ConfigDefinition, ConfigEntryBase> e in entries)
                Section(sections, e.Key).Append("# ").Append(e.Value.Description).Append('\n')
                    .Append(e.Key.Key).Append(" = ").Append(e.Value.Text).Append("\n\n");
            foreach (KeyValuePair<ConfigDefinition, string> o in OrphanedEntries)
                Section(sections, o.Key).Append(o.Key.Key).Append(" = ").Append(o.Value).Append("\n\n");
            StringBuilder all = new StringBuilder();
            foreach (KeyValuePair<string, StringBuilder> s in sections) all.Append('[').Append(s.Key).Append("]\n\n").Append(s.Value);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            System.IO.File.WriteAllText(path, all.ToString());
        }

        static StringBuilder Section(SortedDictionary<string, StringBuilder> sections, ConfigDefinition def) {
            StringBuilder sb;
            if (!sections.TryGetValue(def.Section, out sb)) sections[def.Section] = sb = new StringBuilder();
            return sb;
        }
    }
}
