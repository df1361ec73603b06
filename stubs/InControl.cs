// Stand-in for InControl, the game's controller library: a connected input device.
namespace InControl {
    public class InputDevice {
        public string Name;
        /// <summary>The order InControl gives a physical device; it survives a reconnect.</summary>
        public int SortOrder;
    }
}
