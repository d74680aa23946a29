// Stands in for the HasOffers MobileAppTracking native plugin. There is no tracking service: each tracked action is written to the log.
using UnityEngine;

namespace Plugins.HasOffers {
    public static class MobileAppTracker {
        private static string advertiserId;

        public static void Init(string advertiserId, string conversionKey) {
            MobileAppTracker.advertiserId = advertiserId;
        }

        public static void TrackAction(string action) {
            if (advertiserId == null) {
                return;
            }
            Debug.Log("MobileAppTracker " + advertiserId + ": " + action);
        }
    }
}
