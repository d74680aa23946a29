// Stands in for the desktop launcher's watchdog plugin. No watchdog process runs here, so opening the link fails and the game reads its launcher settings from the command line.
using UnityEngine;

namespace Plugins.Watchdog {
    public static class WatchdogPlugin {
        public static bool Initialize(string platform) {
            Debug.Log("watchdog (" + platform + "): no watchdog process to attach to");
            return false;
        }

        public static void Shutdown() {
        }

        public static bool Connect() {
            return false;
        }

        /// <summary>Pumps the link's messages; without a link there are none.</summary>
        public static void Update() {
        }

        /// <summary>A value the watchdog passes to the game; without a link there is none.</summary>
        public static string GetValue(string key) {
            return null;
        }
    }
}
