namespace Client {
    /// <summary>
    /// The requirement of one collectible level: type id (aJr), level (aJQ), index (aJS), the
    /// amount needed (aJq) and the amount for the next level (aJs).
    /// </summary>
    public class AchievementLevelRecord {
        public int aJr;
        public int aJQ;
        public int aJS;
        public int aJq;
        public int aJs;

        public AchievementLevelRecord(int l, int m, int n, int o, int p) {
            aJr = l;
            aJQ = m;
            aJS = n;
            aJq = o;
            aJs = p;
        }
    }
}
