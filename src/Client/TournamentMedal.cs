namespace Client {
    /// <summary>
    /// A tournament medal: id (aJW), count (aJw), medal level (aJy), track id (aJx) and the
    /// competition it was won in (aJX).
    /// </summary>
    public class TournamentMedal : IAchievementData {
        private int id;
        private int count;
        public int aJy;
        public int aJx;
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
