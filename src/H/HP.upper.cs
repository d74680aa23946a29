using Client;
using i;
using Startup;

namespace H {
    /// <summary>
    /// Fetches the replay of a finished friend duel (aln): results "inviter" and "invitee" as
    /// "(racedata,ghostid,name,score)".
    /// </summary>
    public class HP : GhostData {
        public int aln;
        public HO alO;

        public HP(SceneState l, int m) : base(l, "duelreplay") {
            aln = m;
            AddParameter("duelid", m);
        }

        public override bool ParseResponse() {
            if (HasError()) {
                return false;
            }
            string s;
            alO = new HO();
            if (GetResult("inviter", out s)) {
                alO.alJ = HO.Side.Parse(s);
            }
            if (GetResult("invitee", out s)) {
                alO.alj = HO.Side.Parse(s);
            }
            alO.A();
            return true;
        }
    }
}
