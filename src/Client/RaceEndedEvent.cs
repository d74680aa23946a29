using System;
using System.Globalization;
using i;
using Startup;

namespace Client {
    /// <summary>
    /// Asks for the server time (akC, from "servertime" in milliseconds since 1970-01-01 UTC).
    /// </summary>
    public class RaceEndedEvent : GhostData {
        public DateTime akC;

        public RaceEndedEvent(SceneState l) : base(l, "servertime") {
        }

        public override bool ParseResponse() {
            if (HasError()) {
                return false;
            }
            long milliseconds;
            if (GetResult("servertime", out milliseconds)) {
                akC = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(milliseconds).ToLocalTime();
            }
            return true;
        }
    }
}
