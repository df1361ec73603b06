using System;
using System.IO;
using BepInEx;
using BepInEx.Bootstrap;
using StickySlots;
using UnityEngine;
using Xunit;

// The plug-in keeps static state and Harmony patches the process once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace StickySlots.Tests {
    /// <summary>
    /// Plays the host once per run: the game, and the plug-in loaded as BepInEx
    /// loads it, over a .cfg that says Enabled = false and holds an old entry.
    /// </summary>
    static class Host {
        public static readonly string LoadLog, ConfigAfterLoad;
        public static readonly bool EnabledAtLoad;
        public static readonly ControllerHandler Handler;
        public static readonly WinCounterUI Counter;

        static Host() {
            // A fresh directory each run, set before the plug-in exists, since its base
            // constructor reads this path for its .cfg.
            Paths.ConfigPath = Path.Combine(Path.GetTempPath(), "stickyslots-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Paths.ConfigPath);
            string cfg = Path.Combine(Paths.ConfigPath, Plugin.Guid + ".cfg");
            // Enabled = false shows whether the file beats the default; [Old] holds an entry
            // nothing binds.
            File.WriteAllText(cfg, "[Old]\nKey = 1\n\n[Slots]\nEnabled = false\n");

            Handler = new GameObject("ControllerHandler").AddComponent<ControllerHandler>();
            Handler.colors = new Material[] {
                new Material { name = "Red", color = new Color(1f, 0f, 0f) },
                new Material { name = "Blue", color = new Color(0f, 0f, 1f) },
                new Material { name = "Yellow", color = new Color(1f, 1f, 0f) },
                new Material { name = "Green", color = new Color(0f, 1f, 0f) },
            };
            Counter = new GameObject("WinCounter").AddComponent<WinCounterUI>();

            TextWriter console = Console.Out;
            StringWriter log = new StringWriter();
            // Awake runs inside AddComponent and logs to standard output, so the capture has to
            // span the creation.
            Console.SetOut(log);
            Plugin plugin = new GameObject("BepInEx_Manager").AddComponent<Plugin>();
            Chainloader.PluginInfos[Plugin.Guid] = new PluginInfo { Instance = plugin };
            Console.SetOut(console);
            LoadLog = log.ToString();
            ConfigAfterLoad = File.ReadAllText(cfg);
            // Read now, before any test's Game sets it to true.
            EnabledAtLoad = Plugin.Enabled.Value;
        }

        /// <summary>The game with no players and nothing held, the plug-in on, offline.</summary>
        public static ControllerHandler Game() {
            // Emptied directly, not through RemovePlayer, which the plug-in patches.
            Handler.players.Clear();
            Slots.Clear();
            Plugin.Enabled.Value = true;
            MatchmakingHandler.IsNetworkMatch = false;
            return Handler;
        }

        /// <summary>A controller connects; the same name and sort order is the same physical pad.</summary>
        public static Controller Join(string name, int sortOrder) {
            return Handler.CreatePlayer(new InControl.InputDevice { Name = name, SortOrder = sortOrder }, false);
        }
    }
}
