using System.Linq;

namespace Core {
    /// <summary>
    /// Platform lists of the config (file mappings, packages).
    /// </summary>
    public static class PlatformFilter {
        /// <summary>
        /// True when target is one of platforms, or the list names the active platform.
        /// </summary>
        public static bool Matches(MagicBuildTarget[] platforms, MagicBuildTarget target) {
            return platforms.Contains(target) || platforms.Contains(MagicBuildTarget.ActivePlatform);
        }
    }
}
