using System;
using System.Collections.Generic;
using System.IO;
using HarmonyLib;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace StickySlots.Tests {
    public class PluginTests {
        /// <summary>
        /// Returns ids in list order, so comparing against {0, 1, 2} also checks that the players
        /// list is kept in slot order.
        /// </summary>
        static int[] Ids(List<Controller> players) { return players.ConvertAll(c => c.playerID).ToArray(); }

        static int Wins(Controller c) { return c.GetComponent<CharacterStats>().wins; }

        [Fact]
        public void LoadsAsBepInExLoadsIt() {
            Assert.Contains("[Info   :Sticky Controller Slots] Sticky Controller Slots 1.0.2 loaded.", Host.LoadLog);
            // The file's Enabled = false must win over the value bound in code.
            Assert.False(Host.EnabledAtLoad);
            Assert.Contains("[Slots]\n\n# A controller that reconnects gets its slot back.", Host.ConfigAfterLoad);
            Assert.Contains("Off = the game's normal joining.\nEnabled = false\n", Host.ConfigAfterLoad);
            // [Old] was in the file before load; it must be gone from the saved file afterwards.
            Assert.DoesNotContain("[Old]", Host.ConfigAfterLoad);
            Assert.Contains(Plugin.Guid, Harmony.GetPatchInfo(AccessTools.Method(typeof(ControllerHandler), "CreatePlayer")).Owners);
            Assert.Contains(Plugin.Guid, Harmony.GetPatchInfo(AccessTools.Method(typeof(ControllerHandler), "RemovePlayer")).Owners);
        }

        [Fact]
        public void ReconnectGetsTheSlotBack() {
            ControllerHandler game = Host.Game();
            TextWriter console = Console.Out;
            StringWriter log = new StringWriter();
            Console.SetOut(log);
            Host.Join("Pad1", 0);
            Controller pad2 = Host.Join("Pad2", 1);
            CharacterStats stats = pad2.GetComponent<CharacterStats>();
            stats.wins = 2;
            stats.kills = 5;
            stats.deaths = 1;
            // Pad2 leaves slot 1; Pad3 then gets 2, not the count-based 1, and Pad2 with sort
            // order 1 returns to slot 1 with wins 2, kills 5 and deaths 1.
            game.RemovePlayer(pad2);
            Host.Join("Pad3", 2);
            Controller back = Host.Join("Pad2", 1);
            Console.SetOut(console);

            Assert.Equal(1, back.playerID);
            Assert.Equal(new[] { 0, 1, 2 }, Ids(game.players));
            Assert.Same(game.colors[1], back.GetComponent<CharacterInformation>().myMaterial);
            Assert.Equal(game.colors[1].color, back.GetComponentInChildren<SpriteRenderer>().color);
            Assert.Same(game.colors[1], back.GetComponentInChildren<LineRenderer>().sharedMaterial);
            stats = back.GetComponent<CharacterStats>();
            Assert.Equal(new[] { 2, 5, 1 }, new[] { stats.wins, stats.kills, stats.deaths });
            // The counter text for slot 1 must show the restored wins, so the counter has been
            // refreshed after the rejoin.
            Assert.Equal("2", Host.Counter.texts[1]);
            Assert.Contains("P2's controller disconnected; keeping the slot.", log.ToString());
            Assert.Contains("P2's controller is back.", log.ToString());
        }

        [Fact]
        public void HeldSlotIsTakenOnlyWhenNoOtherIsFree() {
            ControllerHandler game = Host.Game();
            Host.Join("Pad1", 0);
            Controller pad2 = Host.Join("Pad2", 1);
            Controller pad3 = Host.Join("Pad3", 2);
            pad2.GetComponent<CharacterStats>().wins = 3;
            game.RemovePlayer(pad2);

            // Slots 0 and 2 are taken and 1 is held, so Pad4 gets 3; with everything else full,
            // Pad5 takes held slot 1. Later Pad2 gets the only free slot, 2, and starts from 0
            // wins.
            Assert.Equal(3, Host.Join("Pad4", 3).playerID);
            Assert.Equal(1, Host.Join("Pad5", 4).playerID);
            game.RemovePlayer(pad3);
            Controller back = Host.Join("Pad2", 1);
            Assert.Equal(2, back.playerID);
            Assert.Equal(0, Wins(back));
            Assert.Equal(new[] { 0, 1, 2, 3 }, Ids(game.players));
        }

        [Fact]
        public void OffAndClearingDropTheHolds() {
            ControllerHandler game = Host.Game();
            Plugin.Enabled.Value = false;
            Host.Join("Pad1", 0);
            game.RemovePlayer(Host.Join("Pad2", 1));
            Host.Join("Pad3", 2);
            // With the plug-in off, Pad3 takes slot 1 by count, as the game does.
            Assert.Equal(new[] { 0, 1 }, Ids(game.players));

            // Each drop below is followed by a rejoin that would get its wins back if the hold stood.
            game = Host.Game();
            Host.Join("Pad1", 0);
            Controller pad2 = Host.Join("Pad2", 1);
            pad2.GetComponent<CharacterStats>().wins = 2;
            game.RemovePlayer(pad2);
            // An Additive load keeps the hold (wins 2 come back); the Single load below and
            // switching Enabled off and on each drop it (wins 0).
            SceneManager.LoadScene("Map1", LoadSceneMode.Additive);
            pad2 = Host.Join("Pad2", 1);
            Assert.Equal(2, Wins(pad2));

            game.RemovePlayer(pad2);
            SceneManager.LoadScene("Map2", LoadSceneMode.Single);
            pad2 = Host.Join("Pad2", 1);
            Assert.Equal(0, Wins(pad2));

            pad2.GetComponent<CharacterStats>().wins = 2;
            game.RemovePlayer(pad2);
            Plugin.Enabled.Value = false;
            Plugin.Enabled.Value = true;
            Assert.Equal(0, Wins(Host.Join("Pad2", 1)));
        }

        [Fact]
        public void BotsAndNetworkPlayersAreNotHeld() {
            ControllerHandler game = Host.Game();
            Host.Join("Pad1", 0);
            // A BotDevice player and one marked isAI both leave slot 1 unheld, so the next pad
            // gets 1.
            game.RemovePlayer(game.CreatePlayer(new BotDevice { Name = "Bot" }, false));
            Controller ai = Host.Join("Pad2", 1);
            Assert.Equal(1, ai.playerID);
            ai.isAI = true;
            game.RemovePlayer(ai);
            Assert.Equal(1, Host.Join("Pad3", 2).playerID);

            MatchmakingHandler.IsNetworkMatch = true;
            game.RemovePlayer(game.players[0]);
            // Online, Pad4 gets id 1 although Pad3 has it; back offline, Pad1 gets 2, not its old
            // slot 0, because nothing was held for it.
            Controller online = Host.Join("Pad4", 3);
            Assert.Equal(1, online.playerID);
            MatchmakingHandler.IsNetworkMatch = false;
            Assert.Equal(2, Host.Join("Pad1", 0).playerID);
        }

        [Fact]
        public void MovingRecoloursTheBodyButNotWeaponsOrMarkedParts() {
            ControllerHandler game = Host.Game();
            Controller c = Host.Join("Pad1", 0);
            GameObject gun = new GameObject("Gun");
            gun.transform.SetParent(c.transform, false);
            gun.AddComponent<Weapons>();
            GameObject barrel = new GameObject("Barrel");
            barrel.transform.SetParent(gun.transform, false);
            SpriteRenderer barrelSprite = barrel.AddComponent<SpriteRenderer>();
            LineRenderer barrelLine = barrel.AddComponent<LineRenderer>();
            GameObject mark = new GameObject("Mark") { tag = "DontChangeColor" };
            mark.transform.SetParent(c.transform, false);
            SpriteRenderer markSprite = mark.AddComponent<SpriteRenderer>();

            // Calls the private Slots.SetSlot directly. The body sprite must take colors[2], while
            // parts under a Weapons object or tagged DontChangeColor keep white and a null
            // material.
            Traverse.Create(typeof(Slots)).Method("SetSlot", game, c, 2).GetValue();
            Assert.Equal(game.colors[2].color, c.GetComponentInChildren<SpriteRenderer>().color);
            Assert.Equal(Color.white, barrelSprite.color);
            Assert.Null(barrelLine.sharedMaterial);
            Assert.Equal(Color.white, markSprite.color);
        }

        [Fact]
        public void ALookAlikeWithAnotherSortOrderIsNotTheOneThatLeft() {
            ControllerHandler game = Host.Game();
            Host.Join("Pad1", 0);
            Controller pad2 = Host.Join("Pad2", 1);
            pad2.GetComponent<CharacterStats>().wins = 2;
            game.RemovePlayer(pad2);

            // Same name, sort order 7: the pad takes free slot 2 with 0 wins, and the hold on slot
            // 1 still gives the sort-order-1 pad its 2 wins back.
            Controller other = Host.Join("Pad2", 7);
            Assert.Equal(2, other.playerID);
            Assert.Equal(0, Wins(other));
            Assert.Equal(2, Wins(Host.Join("Pad2", 1)));
        }
    }
}
