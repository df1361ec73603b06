using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace StickySlots {
    [BepInPlugin(Guid, Name, Version)]
    public class Plugin : BaseUnityPlugin {
        public const string Guid = "stickfight.stickyslots";
        public const string Name = "Sticky Controller Slots";
        public const string Version = "1.0.2";

        internal static ManualLogSource Log;
        internal static ConfigEntry<bool> Enabled;

        void Awake() {
            Log = Logger;

            Enabled = SFQoL.QolConfig.Enabled(Config, "Slots", "A controller that reconnects gets its slot back. Same colour, same wins. Off = the game's normal joining.");
            // Turning the feature off drops every held slot, so switching it back on never
            // restores a slot or stats recorded before.
            Enabled.SettingChanged += (s, a) => { if (!Enabled.Value) Slots.Clear(); };
            SFQoL.QolConfig.DropOld(Config);

            // PatchAll scans this whole assembly, so both the RemovePlayer and CreatePlayer
            // patches below are applied here.
            new Harmony(Guid).PatchAll(typeof(Plugin).Assembly);
            SceneManager.sceneLoaded += (scene, mode) => {
                // Only a full scene load clears held slots; additively loaded scenes leave them in
                // place.
                if (mode == LoadSceneMode.Single) Slots.Clear();
            };
            Logger.LogInfo(Name + " " + Version + " loaded.");
        }
    }

    /// <summary>
    /// Holds at most one entry per slot id, because Left replaces any earlier entry for the same
    /// slot.
    /// </summary>
    internal static class Slots {
        // Slots held for controllers that disconnected.
        static readonly List<Away> away = new List<Away>();

        // Every public int stat is saved when a controller leaves and written
        // back when it returns.
        static readonly FieldInfo[] statFields = typeof(CharacterStats).GetFields(BindingFlags.Public | BindingFlags.Instance);

        sealed class Away {
            public int Id;
            public InControl.InputDevice Device;
            public string DeviceType, DeviceName;
            public int SortOrder;
            public Dictionary<FieldInfo, int> Stats;
        }

        public static void Clear() { away.Clear(); }

        /// <summary>
        /// Called from RemovePlayer's prefix, before the controller is torn
        /// down. Records who left, in which slot and with which stats. Bots
        /// are skipped.
        /// </summary>
        public static void Left(Controller c) {
            if (c == null || c.isAI || c.PlayerActions == null) return;
            InControl.InputDevice d = c.PlayerActions.Device;
            if (d == null || SFQoL.Compat.IsBotDevice(d)) return;
            // A second disconnect from the same slot overwrites the first record instead of adding
            // another.
            away.RemoveAll(a => a.Id == c.playerID);

            var entry = new Away {
                Id = c.playerID,
                Device = d,
                DeviceType = d.GetType().Name,
                DeviceName = d.Name,
                SortOrder = d.SortOrder,
                Stats = new Dictionary<FieldInfo, int>(),
            };
            CharacterStats cs = c.GetComponent<CharacterStats>();
            if (cs != null) {
                foreach (FieldInfo f in statFields) {
                    // Only int fields are captured; public fields of any other type are left as
                    // the new Controller has them.
                    if (f.FieldType == typeof(int)) entry.Stats[f] = (int)f.GetValue(cs);
                }
            }
            away.Add(entry);
            Plugin.Log.LogInfo("P" + (c.playerID + 1) + "'s controller disconnected; keeping the slot.");
        }

        // The same device object, or one that looks like the same physical
        // device after a reconnect: same type, name and sort order.
        static bool Same(Away a, InControl.InputDevice d) {
            if (d == null) return false;
            // The same object coming back matches at once; otherwise all three recorded properties
            // must be equal.
            if (a.Device == d) return true;
            return a.DeviceType == d.GetType().Name && a.DeviceName == d.Name
                   && a.SortOrder == d.SortOrder;
        }

        static bool Taken(List<Controller> players, int id, Controller except) {
            foreach (Controller o in players) if (o != null && o != except && o.playerID == id) return true;
            return false;
        }

        /// <summary>Lowest slot with nobody connected; kept slots are skipped when skipKept is set.</summary>
        static int Lowest(List<Controller> players, Controller c, bool skipKept) {
            // Slots run 0 to 3; -1 means every one is connected or, with skipKept, held.
            for (int id = 0; id < 4; id++) {
                if (Taken(players, id, c)) continue;
                bool keeping = false;
                if (skipKept) foreach (Away a in away) if (a.Id == id) keeping = true;
                if (!keeping) return id;
            }
            return -1;
        }

        /// <summary>
        /// Runs after CreatePlayer: whatever slot the game took, move to the
        /// one this device came from, if that one is free, and restore its
        /// stats. Otherwise keep clear of slots being held for others. The
        /// player list is then sorted by slot and the win counter refreshed.
        /// </summary>
        public static void Joined(ControllerHandler ch, Controller c, InControl.InputDevice device) {
            if (c == null || ch == null) return;
            List<Controller> players = ch.players;
            int id = c.playerID;

            Away restore = null;
            foreach (Away a in away) {
                // First matching entry wins, and only if nobody else has connected into its slot
                // meanwhile.
                if (Same(a, device) && !Taken(players, a.Id, c)) { restore = a; break; }
            }
            // The leaving entry is gone for good once its device is back.
            if (device != null) away.RemoveAll(a => Same(a, device));

            // Without a restore, the player is only moved when slots are being held or the game's
            // slot collides with another player.
            if (restore != null) {
                id = restore.Id;
            } else if (away.Count > 0 || Taken(players, id, c)) {
                // Prefer the lowest free slot nobody is waiting for; failing
                // that, any free slot.
                int free = Lowest(players, c, true);
                // The fallback may land on a held slot; that entry is then dropped below.
                if (free < 0) free = Lowest(players, c, false);
                // With all four slots occupied the player stays in the slot the game gave.
                if (free >= 0) {
                    id = free;
                    // Whoever was waiting for that slot no longer gets it back.
                    away.RemoveAll(a => a.Id == free);
                }
            }

            bool moved = id != c.playerID;
            if (moved) SetSlot(ch, c, id);
            // Stats are written after SetSlot, so they belong to the final slot.
            if (restore != null) {
                CharacterStats cs = c.GetComponent<CharacterStats>();
                if (cs != null) {
                    foreach (KeyValuePair<FieldInfo, int> p in restore.Stats) p.Key.SetValue(cs, p.Value);
                }
                Plugin.Log.LogInfo("P" + (id + 1) + "'s controller is back.");
            }
            // Null entries sort last: 99 is above any slot id 0 to 3.
            if (restore != null || moved) players.Sort((x, y) => (x == null ? 99 : x.playerID).CompareTo(y == null ? 99 : y.playerID));

            // Wins and slots may have changed, so the counter is redrawn on every join.
            WinCounterUI wc = UnityEngine.Object.FindObjectOfType<WinCounterUI>();
            if (wc != null) wc.RefreshWinTexts();
        }

        static void SetSlot(ControllerHandler ch, Controller c, int id) {
            c.playerID = id;
            c.SetCollision(true);
            // id comes from a restore or from Lowest, so it is 0 to 3; ch.colors is indexed
            // without a bounds check.
            UnityEngine.Material mat = ch.colors[id];
            foreach (UnityEngine.LineRenderer lr in c.GetComponentsInChildren<UnityEngine.LineRenderer>()) {
                // Anything under a Weapons component keeps its own material.
                if (lr.GetComponentInParent<Weapons>() == null) lr.sharedMaterial = mat;
            }
            foreach (UnityEngine.SpriteRenderer sr in c.GetComponentsInChildren<UnityEngine.SpriteRenderer>()) {
                // Sprites tagged DontChangeColor, and weapon sprites, keep their colour.
                if (sr.transform.tag != "DontChangeColor" && sr.GetComponentInParent<Weapons>() == null) sr.color = mat.color;
            }
            CharacterInformation info = c.GetComponent<CharacterInformation>();
            if (info != null) info.myMaterial = mat;
        }
    }

    // Leaving: record the slot before the game tears the controller down.
    [HarmonyPatch(typeof(ControllerHandler), "RemovePlayer")]
    static class RemovePlayerPatch {
        static void Prefix(Controller player) {
            // Network matches and the disabled setting leave the game's own removal untouched.
            if (MatchmakingHandler.IsNetworkMatch || !Plugin.Enabled.Value) return;
            Slots.Left(player);
        }
    }

    // Joining: after the game has built the Controller, take back the slot
    // this device held before, if it is free. Everything downstream reads
    // playerID, so slot, wins and colour all line up.
    [HarmonyPatch(typeof(ControllerHandler), "CreatePlayer")]
    static class CreatePlayerPatch {
        /// <summary>
        /// First priority makes this postfix run before other CreatePlayer postfixes, so they see
        /// the final slot.
        /// </summary>
        [HarmonyPriority(Priority.First)]
        static void Postfix(ControllerHandler __instance, InControl.InputDevice inputDevice, bool keyBoard, Controller __result) {
            if (MatchmakingHandler.IsNetworkMatch || __result == null || !Plugin.Enabled.Value) return;
            Slots.Joined(__instance, __result, inputDevice);
        }
    }
}
