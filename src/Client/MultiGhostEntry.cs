/*
 * Requests several ghosts in one "multighost" command. One constructor uses start position and
 * private flag, the other position, weather and game mode; both send retry limit, ghost cap and
 * start delay. ParseResponse splits the "ghosts" result into tuples, parses each as a ghost, and
 * reads the "rank" line into aKf.
 */
using System.Collections.Generic;
using i;
using Magic.Game.Common.User;
using Startup;

namespace Client {
    /// <summary>
    /// Fetches several ghosts at once: the ghosts (aKF) and the leader's ranking line (aKf).
    /// </summary>
    public class MultiGhostEntry : GhostData {
        public List<Ghost.GhostEntryData> aKF;
        public QualifyingEntry.RaceSetupInfo aKf;

        public MultiGhostEntry(SceneState l, int m, bool n, int o, int p, int q) : base(l, "multighost") {
            AddParameter("startposition", m);
            AddParameter("private", n);
            AddParameter("retrylimit", o);
            AddParameter("maxghosts", p);
            AddParameter("startdelay", q);
        }

        public MultiGhostEntry(SceneState l, int m, int n, int o, int p, int q, GameMode r) : base(l, "multighost") {
            AddParameter("position", m);
            AddParameter("weather", n);
            AddParameter("retrylimit", o);
            AddParameter("maxghosts", p);
            AddParameter("startdelay", q);
            AddParameter("gamemode", (int)r);
        }

        public override bool ParseResponse() {
            if (HasError()) {
                return false;
            }
            // The list is created before the lookup, so a successful answer without "ghosts"
            // leaves it empty rather than null.
            aKF = new List<Ghost.GhostEntryData>();
            string s;
            if (GetResult("ghosts", out s)) {
                TupleTokenizer tokenizer = new TupleTokenizer(ref s);
                while (tokenizer.Next()) {
                    string inner = tokenizer.Current();
                    // The first and last character of each tuple are dropped before parsing, e.g.
                    // "(7,data,anna)" becomes "7,data,anna".
                    aKF.Add(Ghost.GhostEntryData.Parse(inner.Substring(1, inner.Length - 2)));
                }
            }
            if (GetResult("rank", out s)) {
                aKf = QualifyingEntry.RaceSetupInfo.Parse(s);
            }
            return true;
        }
    }
}
