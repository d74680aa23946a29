/*
 * Sends "getranks" and builds aKr from integer triples, keyed by competition id.
 */
using System.Collections.Generic;
using i;
using Startup;

namespace Client {
    /// <summary>
    /// Fetches the player's ranks per competition (aKr), result "ranks" as tuples
    /// "(competition,rank,score)".
    /// </summary>
    public class ProfileDialogRequest : GhostData {
        public Dictionary<int, AchievementValue> aKr;

        public ProfileDialogRequest(SceneState l) : base(l, "getranks") {
        }

        public override bool ParseResponse() {
            if (HasError()) {
                return false;
            }
            aKr = new Dictionary<int, AchievementValue>();
            // Each array is read at indexes 0 to 2: competition into aKs, rank into aKU, score
            // into aKu.
            foreach (int[] f in gI.ParseInts(this, "ranks", 3)) {
                AchievementValue value = new AchievementValue();
                value.aKs = f[0];
                value.aKU = f[1];
                value.aKu = f[2];
                // A repeated competition id overwrites the earlier entry, so the last triple wins.
                aKr[f[0]] = value;
            }
            return true;
        }
    }
}
