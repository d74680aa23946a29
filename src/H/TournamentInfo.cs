using i;
using Startup;

namespace H {
    /// <summary>
    /// Fetches the current round of a tournament: result "tournament" as "(id,state,weather)".
    /// </summary>
    public class TournamentInfo : GhostData {
        /// <summary>
        /// A tournament round: id (aLH), state (aLk, 0 = running), weather (aLl) and the player it
        /// was fetched for (LoginName).
        /// </summary>
        public class TournamentData {
            public int aLH;
            public int aLk;
            public int aLl;
            public string LoginName;
        }

        public TournamentData aLf;

        public TournamentInfo(SceneState l, int m, int n) : base(l, "tournamentinfo") {
            AddParameter("tournamentid", m);
            AddParameter("round", n);
        }

        public override bool ParseResponse() {
            if (HasError()) {
                return false;
            }
            string s;
            if (GetResult("tournament", out s)) {
                string[] f = Client.TupleTokenizer.Fields(s);
                aLf = new TournamentData();
                int.TryParse(f[0], out aLf.aLH);
                int.TryParse(f.Length > 1 ? f[1] : "0", out aLf.aLk);
                int.TryParse(f.Length > 2 ? f[2] : "0", out aLf.aLl);
            }
            return true;
        }
    }
}
