// Stands in for the AdMob native plugin (banner and full-screen ads). No ad network is reachable: every ad request ends with "no fill", so no ad or paid content is ever shown.
using System;

namespace Plugins.AdMob {
    public static class AdMobPlugin {
        private static string publisherId;
        private static bool testing;

        public static void Init(string publisherId, bool testing) {
            AdMobPlugin.publisherId = publisherId;
            AdMobPlugin.testing = testing;
        }

        /// <summary>Shows or hides the banner view; with no banner loaded nothing appears.</summary>
        public static void SetBannerVisible(bool visible) {
        }

        /// <summary>
        /// Requests a banner. onLoaded would get the banner's height in pixels; here the request
        /// always fails.
        /// </summary>
        public static void LoadBanner(Action<int> onLoaded, Action<string> onFailed) {
            onFailed(NoFill("banner"));
        }

        public static void ShowAd(string placement, string format, Action<string> onFailed) {
            onFailed(NoFill(format + " ad for " + placement));
        }

        private static string NoFill(string request) {
            if (string.IsNullOrEmpty(publisherId)) {
                return "not initialised: " + request;
            }
            return "no fill: " + request + " (publisher " + publisherId + (testing ? ", test ads" : string.Empty) + ")";
        }
    }
}
