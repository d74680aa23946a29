using i;
using Startup;

namespace H {
    /// <summary>
    /// Announces a race start; answers with the number of pending duel challenges (alt).
    /// </summary>
    public class RaceStartedEvent : GhostData {
        public int alt;

        public RaceStartedEvent(SceneState l) : base(l, "racestart") {
        }

        public override bool ParseResponse() {
            if (HasError()) {
                return false;
            }
            GetResult("challenges", out alt);
            return true;
        }
    }
}
