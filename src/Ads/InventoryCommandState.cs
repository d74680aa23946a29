using System.Collections.Generic;
using System.Linq;

namespace Ads {
    /// <summary>
    /// execute sales
    /// </summary>
    public class InventoryCommandState
      : NetworkCommandState {
        /// <summary>
        /// Item shopping cart
        /// </summary>
        private List<InAppInventory.InventoryTransfer> pendingTransfers;
        /// <summary>
        /// Initializes a new instance of the <see cref="InventoryCommandState"/> class.
        /// </summary>
        public InventoryCommandState()
          : base() {
        }

        /// <summary>
        /// Resets handled item from cart.  Only invoked once per item card
        /// </summary>
        /// <param name="q"></param>
        protected override void RunCommand(i.GhostData q) {
            // Results are assumed to arrive in queue order, so the oldest pending transfer is
            // taken for each result.
            InAppInventory.InventoryTransfer r = this.pendingTransfers.First();
            this.pendingTransfers.RemoveAt(0);
            global::Startup.SceneState.TickGuarded<H.IViewHost>().aF().Transfers().Remove(r);
            // When the last transfer is done the state ends through OnFailed; stopped is false
            // then, so nothing is dropped.
            if (this.pendingTransfers.Count == 0) {
                this.OnFailed();
            }
        }

        /// <summary>
        /// Start state.
        /// </summary>
        public override void OnActivate() {
            base.OnActivate();
            this.stepIndex = 1;
            InAppInventory q_ = Startup.SceneState.TickGuarded<H.IViewHost>().aF();
            if (q_.Transfers().Count == 0) {
                // this can happen when the player has no items to collect, so we consider it to be done
                // no network command will be send
                this.OnFailed();
                return;
            }
            // A copy is taken so removing transfers from the inventory does not change the list
            // being iterated.
            this.pendingTransfers = new List<InAppInventory.InventoryTransfer>(q_.Transfers());
            AppSettings r_ = Startup.SceneState.TickGuarded<AppSettings>();
            string s_ = r_.edition.Id;
            foreach (InAppInventory.InventoryTransfer t_ in this.pendingTransfers) {
                this.AddCommand(new H.HV(this, s_, t_));
            }
            this.ProcessQueue();
        }

        /// <summary>
        /// Ends the network operation; on a command error the cart items are dropped.
        /// </summary>
        protected override void OnFailed() {
            base.OnFailed();
            // Only a command error drops the remaining transfers; a stop from a sender event keeps
            // them for a later try.
            if (!this.GetIsStopped() || this.GetHasFailed()) {
                return;
            }
            global::Core.Logger.a(this.GetType().Name + " failed, command error", null);
            H.IViewHost inventory = global::Startup.SceneState.TickGuarded<H.IViewHost>();
            this.pendingTransfers.ForEach(delegate(InAppInventory.InventoryTransfer q) {
                inventory.aF().Transfers().Remove(q);
            });
        }
    }
}
