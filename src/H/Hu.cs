using i;
using Startup;

namespace H {
    /// <summary>
    /// Uploads the inventory (ItemCounts text) of an edition and installation to the shop server.
    /// </summary>
    public class Hu : GhostData {
        public Hu(SceneState l, string m, string n, bool o) : base(l, "setinventory") {
            AddParameter("edition", m);
            AddParameter("installation", Core.Logger.f());
            AddParameter("inventory", n);
            AddParameter("force", o);
        }
    }
}
