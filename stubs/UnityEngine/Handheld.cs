// Stand-in for the Unity engine's UnityEngine.Handheld: device features; the stand-in has no device.
namespace UnityEngine {
    public static class Handheld {
        /// Vibrates a phone; there is nothing to vibrate here.
        public static void Vibrate() {
        }
    }
}
