using System.Collections.Generic;
using BepInEx.Configuration;
using HarmonyLib;

namespace SFQoL {
    /// <summary>
    /// Config helpers shared by every QoL mod.
    /// </summary>
    internal static class QolConfig {
        public static ConfigEntry<bool> Enabled(ConfigFile config, string section, string description) {
            // Key "Enabled", defaulting to true.
            return config.Bind(section, "Enabled", true, description);
        }

        // ConfigFile keeps an "orphaned entries" table: values from an earlier
        // build that nothing binds any more. Reading and editing it is the
        // same channel a player can reach by hand-editing the cfg, and lets us
        // carry a setting across a migration without ever writing back to a
        // section we no longer own.
        static Dictionary<ConfigDefinition, string> Orphans(ConfigFile config) {
            // Read by name through Traverse; every caller treats a null result as no table.
            return Traverse.Create(config).Property("OrphanedEntries").GetValue<Dictionary<ConfigDefinition, string>>();
        }

        public static string Old(ConfigFile config, string section, string key) {
            Dictionary<ConfigDefinition, string> o = Orphans(config);
            string v;
            // Null when there is no table or the key has no orphaned value.
            return o != null && o.TryGetValue(new ConfigDefinition(section, key), out v) ? v : null;
        }

        public static void SetOld(ConfigFile config, string section, string key, string value) {
            Dictionary<ConfigDefinition, string> o = Orphans(config);
            // Changes the in-memory table only; it reaches disk on the next Save.
            if (o != null) o[new ConfigDefinition(section, key)] = value;
        }

        /// <summary>
        /// Drop orphaned entries that used to live under one of our sections.
        /// Called once the values have been carried over; this is what makes a
        /// moved setting move rather than linger in the old section.
        /// </summary>
        public static void DropOld(ConfigFile config) {
            Dictionary<ConfigDefinition, string> o = Orphans(config);
            if (o == null || o.Count == 0) return;
            // Every orphaned entry is cleared. Save runs only when something was dropped, so an
            // untouched cfg is never rewritten.
            o.Clear();
            config.Save();
        }

        /// <summary>
        /// Drop orphaned entries under our sections, except any still wanted.
        /// The source bundles every section into one cfg, so a setting whose
        /// current home is inside that file must survive the clean-up.
        /// </summary>
        public static void DropOld(ConfigFile config, params string[] keep) {
            Dictionary<ConfigDefinition, string> o = Orphans(config);
            if (o == null || o.Count == 0) return;
            var drop = new List<ConfigDefinition>();
            // Sections are compared exactly and case-sensitively; with no keep names every orphan
            // is dropped.
            foreach (ConfigDefinition k in o.Keys) if (System.Array.IndexOf(keep, k.Section) < 0) drop.Add(k);
            if (drop.Count == 0) return;
            foreach (ConfigDefinition k in drop) o.Remove(k);
            config.Save();
        }
    }
}
