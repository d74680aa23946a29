using App.Achievements;
using i;
using Magic.Game.Common.User;
using Startup;

namespace Client {
    /// <summary>
    /// Enters the race at the server: the credit of the entry (akH) and the seconds left to race
    /// on it (akh), which the callers start the race countdown with.
    /// </summary>
    public class RaceResultEntry : GhostData {
        public int akH;
        public float akh;

        public RaceResultEntry(SceneState l, int m, bool n) : base(l, "raceresult") {
            AddParameter("startposition", m);
            AddParameter("private", n);
        }

        public RaceResultEntry(SceneState l, int m, int n, GameMode o) : base(l, "raceresult") {
            AddParameter("position", m);
            AddParameter("weather", n);
            AddParameter("gamemode", (int)o);
        }

        public override bool ParseResponse() {
            if (HasError()) {
                return false;
            }
            GetResult("credit", out akH);
            GetResult("time", out akh);
            return true;
        }
    }
}
