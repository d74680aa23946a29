namespace Client {
    /// <summary>
    /// The player's standing in one competition: rank (aKU), score (aKu), race id (aKs) and two
    /// flags set by the result screens (aKT, aKt).
    /// </summary>
    public class AchievementValue {
        public int aKU;
        public int aKu;
        public int aKs;
        public bool aKT;
        public bool aKt;
    }
}
