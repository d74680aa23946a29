/*
 * Builds a "tournamententry" command from a TournamentEntryData and sends its four fields as the
 * credit, data, time and bike parameters. The protected constructor lets a subclass send the same
 * parameters under another command name. ParseResponse stops on an error; otherwise it reads the
 * track and weather strings and splits the newline-separated errors text into a list. It then
 * turns the comma-separated shared and unlocked results into integer lists through ParseIds.
 */
using System.Collections.Generic;
using System.Globalization;
using i;
using Startup;

namespace Client {
    /// <summary>
    /// Submits a tournament race; answers with the next track and weather, error texts, shared
    /// race ids and unlocked ids.
    /// </summary>
    public class TournamentEntry : GhostData {
        /// <summary>
        /// The submitted race: credit (akV), race data (akv), total time (aLA), bike index (akW).
        /// </summary>
        public class TournamentEntryData {
            public int akV;
            public string akv;
            public int aLA;
            public int akW;
        }

        public string akT;
        public List<string> akt;
        public string aks;
        public List<int> akU;
        public List<int> aku;

        public TournamentEntry(SceneState l, TournamentEntryData m) : this(l, "tournamententry", m) {
        }

        protected TournamentEntry(SceneState l, string m, TournamentEntryData n) : base(l, m) {
            AddParameter("credit", n.akV);
            AddParameter("data", n.akv);
            AddParameter("time", n.aLA);
            AddParameter("bike", n.akW);
        }

        public override bool ParseResponse() {
            if (HasError()) {
                return false;
            }
            string s;
            GetResult("track", out akT);
            GetResult("weather", out aks);
            // The list is created before reading, so after a successful parse it is empty, not
            // null, when no errors text comes back.
            akt = new List<string>();
            if (GetResult("errors", out s) && !string.IsNullOrEmpty(s)) {
                akt.AddRange(s.Split('\n'));
            }
            akU = ParseIds("shared");
            aku = ParseIds("unlocked");
            return true;
        }

        /// <summary>
        /// Entries that fail to parse are dropped; NumberStyles.Integer accepts surrounding
        /// whitespace. For example, "12,abc, 7" gives [12, 7], and a missing or empty result gives
        /// an empty list.
        /// </summary>
        protected List<int> ParseIds(string l) {
            List<int> ids = new List<int>();
            string s;
            if (GetResult(l, out s) && !string.IsNullOrEmpty(s)) {
                foreach (string id in s.Split(',')) {
                    int value;
                    if (int.TryParse(id, NumberStyles.Integer, CultureInfo.InvariantCulture, out value)) {
                        ids.Add(value);
                    }
                }
            }
            return ids;
        }
    }
}
