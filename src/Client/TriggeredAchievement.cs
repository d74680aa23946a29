using ProtoBuf;

namespace Client {
    /// <summary>
    /// An achievement reached by an event: id (aJW) and how often it was triggered (aJw).
    /// </summary>
    [ProtoContract(SkipConstructor = true)]
    public class TriggeredAchievement : IAchievementData {
        [ProtoMember(1)]
        private int id;
        [ProtoMember(2)]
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
