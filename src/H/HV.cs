using Ads;
using i;
using Startup;

namespace H {
    /// <summary>
    /// Books one inventory transfer (items of one kind exchanged for another) on the shop server.
    /// </summary>
    public class HV : GhostData {
        public HV(SceneState l, string m, InAppInventory.InventoryTransfer n) : base(l, "inventorytransfer") {
            AddParameter("edition", m);
            AddParameter("installation", Core.Logger.f());
            AddParameter("sourceid", n.SourceId);
            AddParameter("sourcecount", n.SourceCount);
            AddParameter("destid", n.DestId);
            AddParameter("destcount", n.DestCount);
            AddParameter("timestamp", n.Timestamp);
        }
    }
}
