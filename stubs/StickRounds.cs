// Stand-in for StickRounds, an optional mod of this family that can't be had here.
// src/ never refers to it: Compat finds it by reflection, by these names.
using BepInEx;

namespace StickRounds {
    [BepInPlugin("stickfight.stickrounds", "StickRounds", "1.0.0")]
    public class Plugin : BaseUnityPlugin { }

    public static class RoundsMode {
        public static bool Active;
        public static bool Armed { get; set; }
    }

    public static class CardPick {
        public static bool Picking;
    }
}
