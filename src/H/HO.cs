using Client;
using ProtoBuf;

namespace H {
    /// <summary>
    /// The two recorded races of a finished friend duel: the inviter's (alJ) and the invitee's
    /// (alj). Stored with the offline profile's duel replays.
    /// </summary>
    [ProtoContract]
    public class HO {
        /// <summary>
        /// One side: race data (alk), ghost id (alK), driver (alm) and score (alM, none when the
        /// side has not raced).
        /// </summary>
        [ProtoContract]
        public class Side {
            [ProtoMember(1)]
            public string alk;
            [ProtoMember(2)]
            public int alK;
            [ProtoMember(3)]
            public QualifyingEntry.RaceSetupInfo alm;
            [ProtoMember(4)]
            public int? alM;

            public static Side Parse(string l) {
                string[] f = TupleTokenizer.Fields(l);
                Side side = new Side();
                side.alk = f.Length > 0 ? f[0] : null;
                int value;
                side.alK = f.Length > 1 && int.TryParse(f[1], out value) ? value : 0;
                side.alm = new QualifyingEntry.RaceSetupInfo();
                side.alm.ajP = f.Length > 2 ? f[2] : string.Empty;
                side.alM = f.Length > 3 && int.TryParse(f[3], out value) ? value : (int?)null;
                return side;
            }
        }

        [ProtoMember(1)]
        public Side alJ;
        [ProtoMember(2)]
        public Side alj;

        /// <summary>
        /// Makes both sides readable after loading: absent sides, drivers and scores are created
        /// empty (score 0).
        /// </summary>
        public void A() {
            alJ = Complete(alJ);
            alj = Complete(alj);
        }

        private static Side Complete(Side l) {
            if (l == null) {
                l = new Side();
            }
            if (l.alm == null) {
                l.alm = new QualifyingEntry.RaceSetupInfo();
                l.alm.ajP = string.Empty;
            }
            if (!l.alM.HasValue) {
                l.alM = 0;
            }
            return l;
        }
    }
}
