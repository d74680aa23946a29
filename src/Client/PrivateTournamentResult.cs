/*
 * Submits a private tournament race as "privatetournamentresult" with start position and lap
 * limit, and parses the "ranking" result into aKi.
 */
using System.Collections.Generic;
using i;
using Startup;

namespace Client {
    /// <summary>
    /// Submits a private tournament race; answers with its ranking (aKi).
    /// </summary>
    public class PrivateTournamentResult : GhostData {
        public List<QualifyingEntry.RaceSetupInfo> aKi;

        public PrivateTournamentResult(SceneState l, int m, int n) : base(l, "privatetournamentresult") {
            AddParameter("startposition", m);
            AddParameter("laplimit", n);
        }

        public override bool ParseResponse() {
            if (HasError()) {
                return false;
            }
            string s;
            // The bool from GetResult is not checked; ParseList turns a null string into an empty
            // list.
            GetResult("ranking", out s);
            aKi = QualifyingEntry.RaceSetupInfo.ParseList(s);
            return true;
        }
    }
}
