using i;
using Startup;

namespace H {
    /// <summary>
    /// Shop-server handshake for an edition and installation: answers with the shop login token
    /// (alx) and the inventory stored on the server (alX, ItemCounts text).
    /// </summary>
    public class Ht : GhostData {
        public string alx;
        public string alX;

        public Ht(SceneState l, string m) : base(l, "shophandshake") {
            AddParameter("edition", m);
            AddParameter("installation", Core.Logger.f());
        }

        public override bool ParseResponse() {
            if (HasError()) {
                return false;
            }
            GetResult("token", out alx);
            GetResult("inventory", out alX);
            return true;
        }
    }
}
