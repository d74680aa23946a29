using System.Collections.Generic;
using System.Globalization;
using i;
using Magic.Game.Common.User;
using Startup;

namespace Client {
    /// <summary>
    /// Fetches one ghost to race against (by mode: name, rank, time, ...): the ghost (ajE) and the
    /// ghost driver's ranking line (ajF).
    /// </summary>
    public class Ghost : GhostData {
        public enum GhostModes {
            UNKNOWN = 0,
            NAME = 1,
            RANK = 2,
            TIME = 3,
            BEST = 4,
            NEXT = 5,
            OWN = 6
        }

        /// <summary>
        /// A ghost: its recorded race (Base64 RaceRecord) and its driver.
        /// </summary>
        public class GhostEntryData {
            /// <summary>Recorded race data.</summary>
            public string ajg;
            /// <summary>Ghost id.</summary>
            public int ajf;
            /// <summary>The ghost is the rival.</summary>
            public bool ajG;
            /// <summary>Driver.</summary>
            public QualifyingEntry.RaceSetupInfo ajH;
            public bool IsTrainer;

            public string RecordData {
                get { return ajg; }
                set { ajg = value; }
            }

            public string Data {
                get { return ajg; }
                set { ajg = value; }
            }

            public QualifyingEntry.RaceSetupInfo SetupInfo {
                get { return ajH; }
                set { ajH = value; }
            }

            /// <summary>
            /// "(id,data,driver tuple...)": id, race data, then the driver's fields.
            /// </summary>
            public static GhostEntryData Parse(string l) {
                string[] fields = TupleTokenizer.Fields(l);
                GhostEntryData entry = new GhostEntryData();
                int.TryParse(fields[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out entry.ajf);
                entry.ajg = fields.Length > 1 ? fields[1] : null;
                entry.ajH = QualifyingEntry.RaceSetupInfo.Parse(fields.Length > 2 ? string.Join(",", fields, 2, fields.Length - 2) : string.Empty);
                return entry;
            }
        }

        public GhostEntryData ajE;
        public QualifyingEntry.RaceSetupInfo ajF;

        /// <summary>
        /// The downloaded ghost.
        /// </summary>
        public GhostEntryData Right {
            get { return ajE; }
        }

        public Ghost(SceneState l, GhostModes m, string n, int o, bool p) : base(l, "ghost") {
            AddParameter("mode", (int)m);
            AddParameter("name", n);
            AddParameter("startposition", o);
            AddParameter("private", p);
        }

        public Ghost(SceneState l, GhostModes m, string n, int o, int p, GameMode q) : base(l, "ghost") {
            AddParameter("mode", (int)m);
            AddParameter("name", n);
            AddParameter("position", o);
            AddParameter("weather", p);
            AddParameter("gamemode", (int)q);
        }

        public override bool ParseResponse() {
            if (HasError()) {
                return false;
            }
            string s;
            if (GetResult("ghost", out s)) {
                ajE = GhostEntryData.Parse(s);
            }
            if (GetResult("rank", out s)) {
                ajF = QualifyingEntry.RaceSetupInfo.Parse(s);
            }
            return true;
        }
    }
}
