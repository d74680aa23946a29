using Client;
using i;
using Startup;

namespace H {
    /// <summary>
    /// Accepts or declines a duel challenge. An accepted duel answers with: accepted (aLR), own
    /// ghost id and score (aLr, aLS), the opponent's ghost data and id (aLT, aLs), both players
    /// (aLU own, aLu opponent, tuples "(name,rank,score,wins)") and the opponent's score (aLt).
    /// </summary>
    public class HK : GhostData {
        public bool aLR;
        public int aLr;
        public int aLS;
        public string aLT;
        public int aLs;
        public QualifyingEntry.RaceSetupInfo aLU;
        public QualifyingEntry.RaceSetupInfo aLu;
        public int? aLt;

        public HK(SceneState l, int m, bool n) : base(l, "answerchallenge") {
            AddParameter("duelid", m);
            AddParameter("accept", n);
        }

        public override bool ParseResponse() {
            if (HasError()) {
                return false;
            }
            GetResult("accepted", out aLR);
            GetResult("ghostid", out aLr);
            GetResult("score", out aLS);
            GetResult("opponentghost", out aLT);
            GetResult("opponentghostid", out aLs);
            string s;
            if (GetResult("player", out s)) {
                aLU = QualifyingEntry.RaceSetupInfo.Parse(s);
            }
            if (GetResult("opponent", out s)) {
                aLu = QualifyingEntry.RaceSetupInfo.Parse(s);
            }
            int score;
            aLt = GetResult("opponentscore", out score) ? score : (int?)null;
            return true;
        }
    }
}
