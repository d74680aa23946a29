using i;
using Startup;

namespace H {
    /// <summary>
    /// Submits the race of a public duel (id, credit, race data, ranking entry "(competition,time)");
    /// answers whether the player won (alU).
    /// </summary>
    public class HS : GhostData {
        public bool alU;

        public HS(SceneState l, int m, int n, string o, string p) : base(l, "publicduelresult") {
            AddParameter("duelid", m);
            AddParameter("credit", n);
            AddParameter("data", o);
            AddParameter("entry", p);
        }

        public override bool ParseResponse() {
            if (HasError()) {
                return false;
            }
            GetResult("won", out alU);
            return true;
        }
    }
}
