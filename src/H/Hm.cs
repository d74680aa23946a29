using System.Collections.Generic;
using Client;
using i;
using Startup;

namespace H {
    /// <summary>
    /// Fetches the duel ranking of a lap limit, by season or by location: global (alc, result
    /// "global") and friends (alD, result "friends"), tuples as QualifyingEntry.RaceSetupInfo.
    /// </summary>
    public class Hm : GhostData {
        public enum HN {
            ald = 0,
            SEASON = 1,
            LOCATIONS = 2
        }

        public List<QualifyingEntry.RaceSetupInfo> alc;
        public List<QualifyingEntry.RaceSetupInfo> alD;

        public Hm(SceneState l, int m, HN n) : base(l, "duelranking") {
            AddParameter("laplimit", m);
            AddParameter("kind", (int)n);
        }

        public override bool ParseResponse() {
            if (HasError()) {
                return false;
            }
            string s;
            GetResult("global", out s);
            alc = QualifyingEntry.RaceSetupInfo.ParseList(s);
            GetResult("friends", out s);
            alD = QualifyingEntry.RaceSetupInfo.ParseList(s);
            return true;
        }
    }
}
