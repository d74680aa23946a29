using i;
using Startup;

namespace H {
    /// <summary>
    /// Challenges a player (alC) to a duel; answers with the new duel (alb), result "duel".
    /// </summary>
    public class HM : GhostData {
        public string alC;
        public DuelStatus alb;

        public HM(SceneState l, string m) : base(l, "challenge") {
            alC = m;
            AddParameter("nickname", m);
        }

        public override bool ParseResponse() {
            if (HasError()) {
                return false;
            }
            string s;
            alb = new DuelStatus();
            if (GetResult("duel", out s)) {
                alb.Fill(s);
            }
            return true;
        }
    }
}
