using i;
using Startup;

namespace H {
    /// <summary>
    /// Accepts or ends a friendship with a player (nickname).
    /// </summary>
    public class Hd : GhostData {
        public Hd(SceneState l, string m, bool n) : base(l, "friend") {
            AddParameter("nickname", m);
            AddParameter("accept", n);
        }
    }
}
