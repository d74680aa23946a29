using i;
using Startup;

namespace H {
    /// <summary>
    /// Submits the race of a friend duel (id, credit, race data, ranking entry, whether it starts
    /// the duel); answers with the outcome (alu).
    /// </summary>
    public class DuelRequest : GhostData {
        /// <summary>
        /// The outcome of a duel race: whether the player won (alw).
        /// </summary>
        public class HT {
            public bool alw;
        }

        public HT alu;

        public DuelRequest(SceneState l, int m, int n, string o, string p, bool q) : base(l, "duelresult") {
            AddParameter("duelid", m);
            AddParameter("credit", n);
            AddParameter("data", o);
            AddParameter("entry", p);
            AddParameter("start", q);
        }

        public override bool ParseResponse() {
            if (HasError()) {
                return false;
            }
            alu = new HT();
            GetResult("won", out alu.alw);
            return true;
        }
    }
}
