using ProtoBuf;

namespace Client {
    /// <summary>
    /// A collectible achievement: type id (aJW), collected amount (aJw), level (aJy), index within
    /// the type (ajA) and the amounts needed for this (aJZ) and the next level (aJz).
    /// </summary>
    [ProtoContract(SkipConstructor = true)]
    public class CollectibleAchievement : IAchievementData {
        [ProtoMember(1)]
        private int id;
        [ProtoMember(2)]
        private int count;
        [ProtoMember(3)]
        public int aJy;
        [ProtoMember(4)]
        public int ajA;
        [ProtoMember(5)]
        public int aJZ;
        [ProtoMember(6)]
        public int aJz;

        public CollectibleAchievement(int l, int m, int n, int o, int p, int q) {
            id = l;
            count = m;
            aJy = n;
            ajA = o;
            aJZ = p;
            aJz = q;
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

        public int Level {
            get { return aJy; }
        }

        public int Index {
            get { return ajA; }
        }

        public override bool Equals(object l) {
            CollectibleAchievement other = l as CollectibleAchievement;
            return other != null && other.id == id && other.ajA == ajA && other.aJy == aJy;
        }

        public override int GetHashCode() {
            return (id * 397 + ajA) * 397 + aJy;
        }
    }
}
