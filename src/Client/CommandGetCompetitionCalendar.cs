using System;
using i;
using Startup;

namespace Client {
    /// <summary>
    /// Fetches the competition calendar of an edition (Calendar, the encoded track activation XML)
    /// and the server time; SecondsSinceFetch is the game clock (Logger.i()) at the answer.
    /// </summary>
    public class CommandGetCompetitionCalendar : GhostData {
        public string Calendar;
        public DateTime ServerTime;
        public double SecondsSinceFetch;

        public CommandGetCompetitionCalendar(SceneState l, string m) : this(l, "competitioncalendar", m) {
        }

        protected CommandGetCompetitionCalendar(SceneState l, string m, string n) : base(l, m) {
            AddParameter("edition", n);
        }

        public override bool ParseResponse() {
            if (HasError()) {
                return false;
            }
            GetResult("calendar", out Calendar);
            long milliseconds;
            if (GetResult("servertime", out milliseconds)) {
                ServerTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(milliseconds).ToLocalTime();
            }
            SecondsSinceFetch = Core.Logger.i();
            return true;
        }
    }
}
