/*
 * Tests the shared QoL helpers against a throwaway config file and stubbed game state. The config
 * test follows one file through binding, reading and writing orphans, saving and two rounds of
 * pruning. The compat test flips plugin, mode and menu flags one at a time and checks every
 * derived flag after each change.
 */
using System;
using System.IO;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using SFQoL;
using UnityEngine;
using Xunit;

namespace StickySlots.Tests {
    public class SharedTests {
        [Fact]
        public void QolConfigCarriesAndDropsOldEntries() {
            // A new temp path on each run means the test controls the whole file.
            string path = Path.Combine(Path.GetTempPath(), "qolconfig-" + Guid.NewGuid().ToString("N") + ".cfg");
            // Slots.Enabled gets bound below, while the Old and Keep entries are never bound and
            // so stay orphans.
            File.WriteAllText(path, "[Slots]\nEnabled = false\n\n[Old]\n# was here\nA = 1\n\n[Keep]\nB = 2\n");
            ConfigFile config = new ConfigFile(path);

            // An unbound new section falls back to the default of true, but Slots takes false from
            // the file.
            Assert.True(QolConfig.Enabled(config, "Fresh", "New section.").Value);
            Assert.False(QolConfig.Enabled(config, "Slots", "Read from the file.").Value);
            Assert.Equal("1", QolConfig.Old(config, "Old", "A"));
            // Old only sees orphans, so a missing key and the now-bound Slots.Enabled both give
            // null.
            Assert.Null(QolConfig.Old(config, "Old", "Missing"));
            Assert.Null(QolConfig.Old(config, "Slots", "Enabled"));
            QolConfig.SetOld(config, "Moved", "C", "3");
            config.Save();
            Assert.Contains("[Moved]\n\nC = 3", File.ReadAllText(path));

            // Keeping only the Keep section removes every other orphan, including C set just
            // above, but leaves bound entries alone.
            QolConfig.DropOld(config, "Keep");
            string kept = File.ReadAllText(path);
            Assert.Contains("[Keep]\n\nB = 2", kept);
            Assert.DoesNotContain("A = 1", kept);
            Assert.DoesNotContain("C = 3", kept);
            Assert.Contains("Enabled = false", kept);

            // With no section named, the remaining orphans go as well.
            QolConfig.DropOld(config);
            Assert.DoesNotContain("B = 2", File.ReadAllText(path));
            Assert.Null(QolConfig.Old(config, "Keep", "B"));
        }

        [Fact]
        public void CompatFindsStickRoundsOnlyOnceItIsLoaded() {
            // At frame 1 no StickRounds plugin is registered, so every flag is false.
            Time.frameCount = 1;
            Assert.False(Compat.Rounds);
            Assert.False(Compat.RoundsMatch);
            Assert.False(Compat.CardScreen);

            StickRounds.Plugin rounds = new GameObject("StickRounds").AddComponent<StickRounds.Plugin>();
            Chainloader.PluginInfos["stickfight.stickrounds"] = new BepInEx.PluginInfo { Instance = rounds };
            // The frame moves on after the plugin is registered and before the plugin is expected
            // to be found.
            Time.frameCount = 2;
            StickRounds.RoundsMode.Armed = true;
            Assert.True(Compat.Rounds);
            Assert.False(Compat.RoundsMatch);
            StickRounds.RoundsMode.Armed = false;
            // Rounds holds while the mode is armed or active, but RoundsMatch also needs the game
            // to be out of the menu.
            StickRounds.RoundsMode.Active = true;
            GameManager.stillInMenu = true;
            Assert.True(Compat.Rounds);
            Assert.False(Compat.RoundsMatch);
            GameManager.stillInMenu = false;
            Assert.True(Compat.RoundsMatch);
            StickRounds.RoundsMode.Active = false;
            Assert.False(Compat.Rounds);
            Assert.False(Compat.CardScreen);
            StickRounds.CardPick.Picking = true;
            Assert.True(Compat.CardScreen);

            // Only an actual BotDevice counts, and null gives false.
            Assert.True(Compat.IsBotDevice(new BotDevice()));
            Assert.False(Compat.IsBotDevice(new InControl.InputDevice()));
            Assert.False(Compat.IsBotDevice(null));
        }
    }
}
