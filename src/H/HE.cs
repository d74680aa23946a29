using i;
using Startup;

namespace H {
    /// <summary>
    /// Changes a player's membership in a group: the change (He), group id and nickname.
    /// </summary>
    public class HE : GhostData {
        /// <summary>
        /// Membership changes: none (aLB), add (aLE), remove (aLd), refuse (aLD).
        /// </summary>
        public enum He {
            aLB = 0,
            aLE = 1,
            aLd = 2,
            aLD = 3
        }

        public HE(SceneState l, He m, int n, string o) : base(l, "groupmember") {
            AddParameter("change", (int)m);
            AddParameter("groupid", n);
            AddParameter("nickname", o);
        }
    }
}
