using App.Achievements;
using i;
using Magic.Game.Common.User;
using Startup;

namespace Client {
    /// <summary>
    /// Fetches the record to race against: the recorded race (akH) and its driver (akh).
    /// </summary>
    public class RaceResultEntry : GhostData {
        public RaceRecord akH;
        public QualifyingEntry.RaceSetupInfo akh;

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
            string s;
            if (GetResult("record", out s) && !string.IsNullOrEmpty(s)) {
                RaceRecord.TryLoad(s, out akH);
            }
            if (GetResult("rank", out s)) {
                akh = QualifyingEntry.RaceSetupInfo.Parse(s);
            }
            return true;
        }
    }
}
