using System;
using i;
using Startup;

namespace Client {
    /// <summary>
    /// Activates the tracks of the current season: the competition calendar (ajb), the server time
    /// (ajB) and the game clock at the answer (ajC).
    /// </summary>
    public class gL : CommandGetCompetitionCalendar {
        public string ajb {
            get { return Calendar; }
        }

        public DateTime ajB {
            get { return ServerTime; }
        }

        public double ajC {
            get { return SecondsSinceFetch; }
        }

        public gL(SceneState l, string m) : base(l, "activatetracks", m) {
        }
    }
}
