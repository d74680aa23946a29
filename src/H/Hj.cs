using System.Collections.Generic;
using Client;
using i;
using Magic.Game.Common.User;

namespace H {
    /// <summary>
    /// Fetches the ranking of the player's Facebook friends (ids; the first is the player's own)
    /// for a tournament start position, or a track position, weather and game mode: aLp, result
    /// "ranking".
    /// </summary>
    public class Hj : GhostData {
        public List<QualifyingEntry.RaceSetupInfo> aLp;

        public Hj(int l, List<string> m) : base(null, "friendranking") {
            AddParameter("startposition", l);
            AddParameter("friends", string.Join(",", m));
        }

        public Hj(int l, int m, GameMode n, List<string> o) : base(null, "friendranking") {
            AddParameter("position", l);
            AddParameter("weather", m);
            AddParameter("gamemode", (int)n);
            AddParameter("friends", string.Join(",", o));
        }

        public override bool ParseResponse() {
            if (HasError()) {
                return false;
            }
            string s;
            GetResult("ranking", out s);
            aLp = QualifyingEntry.RaceSetupInfo.ParseList(s);
            return true;
        }
    }
}
