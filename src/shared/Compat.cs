using System;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;

namespace SFQoL {
    /// <summary>
    /// Finds another installed mod without a compile-time reference.
    ///
    /// Two things forbid that. `using ThatMod;` compiles against its DLL and
    /// breaks for everyone who doesn't run that mod, which is most of them.
    /// And `typeof(...)` names the type in the IL, so any code that mentions
    /// it throws TypeLoadException the moment the method is JITted even with
    /// the dependency absent.
    ///
    /// Reflection takes both away. We look the type up by name at runtime;
    /// when it isn't there we get null and everything involved stays cold.
    ///
    /// The names are XOR'd at rest: a type name appearing as a string in a
    /// DLL suggests a dependency the mod doesn't actually have.
    /// </summary>
    internal static class Compat {
        /// <summary>
        /// Each byte is one character XOR 0x5A; Name turns them back into the strings looked up
        /// below.
        /// </summary>
        static readonly byte[] OtherMod = { 41, 46, 51, 57, 49, 60, 51, 61, 50, 46, 116, 41, 46, 51, 57, 49, 40, 53, 47, 52, 62, 41 };
        static readonly byte[] ModeType = { 9, 46, 51, 57, 49, 8, 53, 47, 52, 62, 41, 116, 8, 53, 47, 52, 62, 41, 23, 53, 62, 63 };
        static readonly byte[] PickType = { 9, 46, 51, 57, 49, 8, 53, 47, 52, 62, 41, 116, 25, 59, 40, 62, 10, 51, 57, 49 };

        static string Name(byte[] b) {
            char[] c = new char[b.Length];
            // One byte gives one char, so the result has exactly as many chars as the table has
            // bytes.
            for (int i = 0; i < b.Length; i++) c[i] = (char)(b[i] ^ 0x5A);
            return new string(c);
        }

        static bool searched, cardSearched;
        static FieldInfo modeActive;
        static PropertyInfo modeArmed;
        static FieldInfo cardPicking;

        static Type OtherType(byte[] name) {
            PluginInfo info;
            // The other plugin must be both registered and instantiated; otherwise nothing is
            // looked up.
            if (!Chainloader.PluginInfos.TryGetValue(Name(OtherMod), out info)
                || info.Instance == null) return null;
            // throwOnError false: a missing type yields null instead of an exception.
            return info.Instance.GetType().Assembly.GetType(Name(name), false);
        }

        static void Find() {
            if (searched) return;
            Type t = OtherType(ModeType);
            // A miss on the first frame is retried, since the other plugin may not be up yet;
            // after that a miss is final.
            searched = t != null || UnityEngine.Time.frameCount > 1;
            if (t == null) return;
            // Lookups accept public and non-public statics; either may come back null.
            modeActive = t.GetField("Active", BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic);
            modeArmed = t.GetProperty("Armed", BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic);
        }

        /// <summary>True while a rounds mode is active or armed for the next match.</summary>
        public static bool Rounds {
            get {
                Find();
                try {
                    // Armed counts first, then Active. Any reflection or cast failure falls
                    // through to false.
                    if (modeArmed != null && (bool)modeArmed.GetValue(null, null)) return true;
                    if (modeActive != null && (bool)modeActive.GetValue(null)) return true;
                } catch { }
                return false;
            }
        }

        /// <summary>True while the rounds card-pick screen is on.</summary>
        public static bool CardScreen {
            get {
                if (!cardSearched) {
                    Type t = OtherType(PickType);
                    // Same first-frame retry rule as Find.
                    cardSearched = t != null || UnityEngine.Time.frameCount > 1;
                    if (t != null) cardPicking = t.GetField("Picking", BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic);
                }
                try { return cardPicking != null && (bool)cardPicking.GetValue(null); }
                catch { return false; }
            }
        }

        /// <summary>True while a rounds mode is carrying the current match.</summary>
        public static bool RoundsMatch {
            get {
                Find();
                // Active alone is not enough: the match must also have left the menu.
                try { return modeActive != null && (bool)modeActive.GetValue(null) && !GameManager.stillInMenu; }
                catch { return false; }
            }
        }

        /// <summary>True for the input device the game hands to its bots.</summary>
        public static bool IsBotDevice(InControl.InputDevice d) {
            // Matched by type name, so no compile-time reference to the bot device type is needed.
            return d != null && d.GetType().Name == "BotDevice";
        }
    }
}
