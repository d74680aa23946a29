/*
 * Submits a qualifying race through "qualifyingentry" and turns the answer's "global" and
 * "friends" strings into lists of RaceSetupInfo. RaceSetupInfo is a protobuf-serializable ranking
 * line. Parse fills it by position from comma fields and tolerates short tuples, leaving missing
 * fields at defaults. ParseList applies Parse to every tuple a TupleTokenizer yields. The two
 * constructors choose the parameter set: start position, or position with weather and game mode;
 * both also send lap limit and location flag.
 */
using System.Collections.Generic;
using System.Globalization;
using i;
using Magic.Game.Common.User;
using ProtoBuf;
using Startup;

namespace Client {
    /// <summary>
    /// Submits a qualifying race and answers with the global (ajk) and friends' (ajK) rankings.
    /// </summary>
    public class QualifyingEntry : GhostData {
        /// <summary>
        /// Sent as its integer value in the "location" parameter.
        /// </summary>
        public enum EntryLocationFlag {
            DISABLED = 0,
            ENABLED = 1
        }

        /// <summary>
        /// One line of a ranking, also the player data of a duel: "(name,rank,score,wins,edition,location,socialname,percent,bike)".
        /// </summary>
        [ProtoContract]
        public class RaceSetupInfo {
            /// <summary>Nickname.</summary>
            [ProtoMember(1)]
            public string ajP;
            /// <summary>Rank (1 = first, 0 = none).</summary>
            [ProtoMember(2)]
            public int ajQ;
            /// <summary>Score or time.</summary>
            [ProtoMember(3)]
            public int ajR;
            /// <summary>Wins.</summary>
            [ProtoMember(4)]
            public int ajS;
            /// <summary>Edition.</summary>
            [ProtoMember(5)]
            public string ajN;
            /// <summary>Home location.</summary>
            [ProtoMember(6)]
            public int ajo;
            /// <summary>Social network name.</summary>
            [ProtoMember(7)]
            public string ajq;
            /// <summary>Percentile of the score (negative when unknown).</summary>
            [ProtoMember(8)]
            public float ajp;
            /// <summary>Bike index.</summary>
            [ProtoMember(9)]
            public int ajn;

            public string Name {
                get { return ajP; }
                set { ajP = value; }
            }

            public int Wins {
                get { return ajS; }
            }

            /// <summary>
            /// Name and TrackName both read and write ajP, so setting one changes the other.
            /// </summary>
            public string TrackName {
                get { return ajP; }
                set { ajP = value; }
            }

            /// <summary>
            /// Shares ajR with the score, so it always equals the parsed third field.
            /// </summary>
            public int CheckpointTotal {
                get { return ajR; }
                set { ajR = value; }
            }

            /// <summary>
            /// Another accessor of ajN, the fifth field.
            /// </summary>
            public string LevelName {
                get { return ajN; }
                set { ajN = value; }
            }

            /// <summary>
            /// Fields are read by position. For example, the fields {"anna","3","1250"} give name
            /// anna, rank 3, score 1250, wins 0, location 0, bike 0, an empty social name and
            /// percentile -1. An unparsable number becomes 0, because TryParse stores 0 on failure.
            /// </summary>
            public static RaceSetupInfo Parse(string l) {
                string[] fields = TupleTokenizer.Fields(l);
                RaceSetupInfo info = new RaceSetupInfo();
                // Read without a length check, so an empty field array throws here.
                info.ajP = fields[0];
                if (fields.Length > 1) {
                    int.TryParse(fields[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out info.ajQ);
                }
                if (fields.Length > 2) {
                    int.TryParse(fields[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out info.ajR);
                }
                if (fields.Length > 3) {
                    int.TryParse(fields[3], NumberStyles.Integer, CultureInfo.InvariantCulture, out info.ajS);
                }
                if (fields.Length > 4) {
                    info.ajN = fields[4];
                }
                if (fields.Length > 5) {
                    int.TryParse(fields[5], NumberStyles.Integer, CultureInfo.InvariantCulture, out info.ajo);
                }
                // A missing social name becomes an empty string, while a missing edition (ajN)
                // stays null.
                info.ajq = fields.Length > 6 ? fields[6] : string.Empty;
                // Set before the TryParse as the default for a short tuple. A present but
                // unparsable eighth field makes TryParse store 0, not -1.
                info.ajp = -1f;
                if (fields.Length > 7) {
                    float.TryParse(fields[7], NumberStyles.Float, CultureInfo.InvariantCulture, out info.ajp);
                }
                if (fields.Length > 8) {
                    int.TryParse(fields[8], NumberStyles.Integer, CultureInfo.InvariantCulture, out info.ajn);
                }
                return info;
            }

            /// <summary>
            /// A null string gives an empty list. Otherwise each tuple the tokenizer yields goes to
            /// Parse as it is, without dropping any outer characters.
            /// </summary>
            public static List<RaceSetupInfo> ParseList(string l) {
                List<RaceSetupInfo> list = new List<RaceSetupInfo>();
                if (l == null) {
                    return list;
                }
                TupleTokenizer tokenizer = new TupleTokenizer(ref l);
                while (tokenizer.Next()) {
                    list.Add(Parse(tokenizer.Current()));
                }
                return list;
            }
        }

        /// <summary>Friends' ranking.</summary>
        public List<RaceSetupInfo> ajK;
        /// <summary>Global ranking.</summary>
        public List<RaceSetupInfo> ajk;

        /// <summary>
        /// Start-position form; the location flag is sent as its integer.
        /// </summary>
        public QualifyingEntry(SceneState l, int m, int n, EntryLocationFlag o) : base(l, "qualifyingentry") {
            AddParameter("startposition", m);
            AddParameter("laplimit", n);
            AddParameter("location", (int)o);
        }

        /// <summary>
        /// Position form with weather and game mode; the game mode is sent as its integer.
        /// </summary>
        public QualifyingEntry(SceneState l, int m, int n, int o, GameMode p, EntryLocationFlag q) : base(l, "qualifyingentry") {
            AddParameter("position", m);
            AddParameter("weather", n);
            AddParameter("laplimit", o);
            AddParameter("gamemode", (int)p);
            AddParameter("location", (int)q);
        }

        /// <summary>
        /// On an error answer both lists stay as they were.
        /// </summary>
        public override bool ParseResponse() {
            if (HasError()) {
                return false;
            }
            string s;
            // The bools from GetResult are not checked; ParseList turns a null string into an
            // empty list.
            GetResult("global", out s);
            ajk = RaceSetupInfo.ParseList(s);
            GetResult("friends", out s);
            ajK = RaceSetupInfo.ParseList(s);
            return true;
        }
    }
}
