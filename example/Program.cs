// Plays the host's part for StickySlots: BepInEx loading the plug-in, and the
// game creating and removing players as controllers join and leave. Events
// come one a line on standard input; see the README.
using System;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Bootstrap;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Example {
    static class Program {
        static void Main() {
            // The game.
            ControllerHandler handler = new GameObject("ControllerHandler").AddComponent<ControllerHandler>();
            // CreatePlayer indexes this array by playerID, and in the stub playerID runs 0 to 3
            // because it refuses a fifth player, so four materials are needed here.
            handler.colors = new Material[] {
                new Material { name = "Red", color = new Color(0.8f, 0.2f, 0.2f) },
                new Material { name = "Blue", color = new Color(0.2f, 0.4f, 0.8f) },
                new Material { name = "Yellow", color = new Color(0.9f, 0.8f, 0.2f) },
                new Material { name = "Green", color = new Color(0.3f, 0.7f, 0.3f) },
            };
            new GameObject("WinCounter").AddComponent<WinCounterUI>();

            // BepInEx loads the plug-in onto its manager object.
            StickySlots.Plugin plugin = new GameObject("BepInEx_Manager").AddComponent<StickySlots.Plugin>();
            Chainloader.PluginInfos[StickySlots.Plugin.Guid] = new PluginInfo { Instance = plugin };

            // InControl gives a physical controller the same sort order each time it connects.
            Dictionary<string, int> sortOrders = new Dictionary<string, int>();
            // map is incremented before the name is built, so the first scene event loads "Map1",
            // the next "Map2", and so on.
            int map = 0;
            string line;
            while ((line = Console.ReadLine()) != null) {
                // Empty entries are dropped, so "join   Pad1" still splits into exactly two words.
                string[] words = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0) continue;
                Console.WriteLine("> " + line);
                // Only a two-word line carries a name; "join" alone or "join a b" leaves name null
                // and ends up at "Unknown event".
                string name = words.Length == 2 ? words[1] : null;
                Controller player = handler.players.Find(c => c.PlayerActions.Device.Name == name);
                // This check runs before dispatch, so RemovePlayer and GetComponent are never
                // reached with a null player.
                if ((words[0] == "leave" || words[0] == "win") && name != null && player == null) {
                    Console.WriteLine(name + " is not playing; skipped.");
                    continue;
                }
                if (words[0] == "join" && name != null) {
                    // A name seen for the first time takes the next order (0, 1, 2 ...) and keeps
                    // it, so "join Pad2" after "leave Pad2" arrives with the same SortOrder a
                    // reconnect would have.
                    if (!sortOrders.ContainsKey(name)) sortOrders[name] = sortOrders.Count;
                    // The returned Controller is not used; when the stub refuses a fifth player,
                    // the listing below just prints the unchanged players.
                    handler.CreatePlayer(new InControl.InputDevice { Name = name, SortOrder = sortOrders[name] }, false);
                } else if (words[0] == "leave" && name != null) {
                    handler.RemovePlayer(player);
                } else if (words[0] == "win" && name != null) {
                    player.GetComponent<CharacterStats>().wins++;
                } else if (words[0] == "scene" && words.Length == 1) {
                    SceneManager.LoadScene("Map" + ++map, LoadSceneMode.Single);
                } else {
                    Console.WriteLine("Unknown event; skipped.");
                    continue;
                }
                // Players print in list order, not slot order, e.g. "  P2 Pad2 Blue 0" for
                // playerID 1.
                foreach (Controller c in handler.players) {
                    Console.WriteLine("  P" + (c.playerID + 1) + " " + c.PlayerActions.Device.Name + " "
                        + c.GetComponent<CharacterInformation>().myMaterial.name + " " + c.GetComponent<CharacterStats>().wins);
                }
            }
        }
    }
}
