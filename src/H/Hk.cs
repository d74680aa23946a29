using i;
using Startup;

namespace H {
    /// <summary>
    /// Asks for a public duel; answers with the duel (aLV), result "duel" (Hl tuple).
    /// </summary>
    public class Hk : GhostData {
        public Hl aLV;

        public Hk(SceneState l) : base(l, "publicduel") {
        }

        public override bool ParseResponse() {
            if (HasError()) {
                return false;
            }
            string s;
            aLV = new Hl();
            if (GetResult("duel", out s)) {
                aLV.Fill(s);
            }
            return true;
        }
    }
}
