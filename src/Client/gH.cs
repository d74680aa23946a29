using System.Collections.Generic;
using i;

namespace Client {
    /// <summary>
    /// Fetches the requirements of all collectible levels (aJP), result "levels" as tuples
    /// "(type,level,index,needed,next)".
    /// </summary>
    public class gH : GhostData {
        public List<AchievementLevelRecord> aJP;

        public gH() : base(null, "achievementlevels") {
        }

        public override bool ParseResponse() {
            if (HasError()) {
                return false;
            }
            aJP = new List<AchievementLevelRecord>();
            foreach (int[] f in gI.ParseInts(this, "levels", 5)) {
                aJP.Add(new AchievementLevelRecord(f[0], f[1], f[2], f[3], f[4]));
            }
            return true;
        }
    }
}
