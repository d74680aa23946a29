using ProtoBuf;

namespace Client {
    /// <summary>
    /// A tournament medal: id (aJW), count (aJw), medal level (aJy), track id (aJx) and the
    /// competition it was won in (aJX).
    /// </summary>
    [ProtoContract(SkipConstructor = true)]
    public class TournamentMedal : IAchievementData {
        [ProtoMember(1)]
        private int id;
        [ProtoMember(2)]
        private int count;
        [ProtoMember(3)]
        public int aJy;
        [ProtoMember(4)]
        public int aJx;
        [ProtoMember(5)]
        public int aJX;

        public TournamentMedal(int l, int m, int n, int o, int p) {
            id = l;
            count = m;
            aJy = n;
            aJx = o;
            aJX = p;
        }

        public int aJW {
            get { return id; }
        }

        public int aJw {
            get { return count; }
        }

        public int TypeId {
            get { return id; }
        }
    }
}
