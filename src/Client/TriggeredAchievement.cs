namespace Client {
    /// <summary>
    /// An achievement reached by an event: id (aJW) and how often it was triggered (aJw).
    /// </summary>
    public class TriggeredAchievement : IAchievementData {
        private int id;
        private int count;

        public TriggeredAchievement(int l, int m) {
            id = l;
            count = m;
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
