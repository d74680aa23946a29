// Stands in for the Flurry analytics native plugin. There is no analytics service: the session and each event are written to the log.
using System.Collections.Generic;
using UnityEngine;

namespace Plugins.Flurry {
    public static class FlurryAgent {
        private static string apiKey;

        public static void StartSession(string apiKey) {
            FlurryAgent.apiKey = apiKey;
            Debug.Log("Flurry session started for " + apiKey);
        }

        public static void LogEvent(string eventName, Dictionary<string, string> parameters, bool timed) {
            if (apiKey == null) {
                return;
            }
            Debug.Log("Flurry " + (timed ? "timed event " : "event ") + eventName + Describe(parameters));
        }

        public static void EndTimedEvent(string eventName) {
            if (apiKey == null) {
                return;
            }
            Debug.Log("Flurry end of timed event " + eventName);
        }

        private static string Describe(Dictionary<string, string> parameters) {
            if (parameters == null || parameters.Count == 0) {
                return string.Empty;
            }
            List<string> pairs = new List<string>();
            foreach (KeyValuePair<string, string> pair in parameters) {
                pairs.Add(pair.Key + "=" + pair.Value);
            }
            return " {" + string.Join(", ", pairs) + "}";
        }
    }
}
