using Client;
using i;
using Startup;

namespace H {
    /// <summary>
    /// Fetches the duel record against a player (alP): result "stats" as "(name,wins,losses)".
    /// </summary>
    public class Hp : GhostData {
        /// <summary>
        /// The record against one player: the player (alq), own wins (alQ) and the player's (alp).
        /// </summary>
        public class HQ {
            public QualifyingEntry.RaceSetupInfo alq;
            public int alQ;
            public int alp;
        }

        public string alP;
        public HQ alo;

        public Hp(SceneState l, string m) : base(l, "duelstats") {
            alP = m;
            AddParameter("nickname", m);
        }

        public override bool ParseResponse() {
            if (HasError()) {
                return false;
            }
            string s;
            GetResult("stats", out s);
            string[] f = TupleTokenizer.Fields(s ?? alP);
            alo = new HQ();
            alo.alq = new QualifyingEntry.RaceSetupInfo();
            alo.alq.ajP = f[0];
            int.TryParse(f.Length > 1 ? f[1] : "0", out alo.alQ);
            int.TryParse(f.Length > 2 ? f[2] : "0", out alo.alp);
            return true;
        }
    }
}
