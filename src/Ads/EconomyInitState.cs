/*
 * Registers the client with the economy server and brings the shop inventory into line with it,
 * then hands over to login. When ShopServerRegistered is already set it finishes at once.
 * Otherwise it downloads live assets, then runs a NetworkTransferState child with register,
 * optional inventory-reset and handshake commands. Each time that child is removed, OnChildRemoved
 * looks at which commands it held to choose the next step. If the local inventory is empty, that
 * step is to apply the server inventory, or to upload and then apply an initial one. A login child
 * follows when a token arrived. Finish marks the config as registered and moves on to the
 * push-message screen, except after a connection error.
 */
using System.Linq;

namespace Ads {
    /// <summary>
    /// Initialize economy state.
    /// </summary>
    public class EconomyInitState
      : Startup.SceneState {
        /// <summary>
        /// When true, OnAssetsDownloaded queues an inventory command with an empty ItemCounts
        /// between the register and handshake commands.
        /// </summary>
        public bool resetInventory = false;

        /// <summary>
        /// Set by ShowConnectionError and cleared on activation; it makes Cancel call
        /// Core.Logger.M() and stops Finish from opening the push-message screen.
        /// </summary>
        private bool connectionFailed = false;
        private global::App2.LiveAssets liveAssets;
        /// <summary>
        /// Handshake token; an empty value makes ContinueWithLogin finish without a login child.
        /// </summary>
        private string loginToken;
        /// <summary>
        /// Inventory taken from GO.R() when the server has none; UploadInitialInventory sends it,
        /// and the later Hu result applies the same object locally.
        /// </summary>
        private ItemCounts initialItems;
        private global::App.States.NetworkTransferState transferScreen;
        /// <summary>
        /// Initializes a new instance of the <see cref="EconomyInitState"/> class.
        /// </summary>
        public EconomyInitState()
          : base() {
        }

        /// <summary>
        /// Gets the callback for child states.
        /// </summary>
        /// <param name='q'>
        /// Child state that caused the callback.
        /// </param>
        public override void OnChildRemoved(Core.ControlNode q) {
            base.OnChildRemoved(q);
            // The login child leaving means the whole sequence is done.
            Go r_ = q as Go;
            if (r_ != null) {
                this.Finish();
                return;
            }
            NetworkTransferState s_ = q as NetworkTransferState;
            if (s_ == null) {
                return;
            }
            // Connection-level errors come first; a command error shows the first non-empty
            // message that any command reports.
            if (s_.GetHasError()) {
                this.ShowConnectionError();
            }
            else if (s_.GetIsStopped()) {
                // Takes B() from every queued command and keeps the first that isn't empty; null
                // here makes ShowTransferError fall back to the translated connection-failed text.
                string t_ = s_.FindCommands<i.GhostData>().Where (u_ => !string.IsNullOrEmpty(u_.B())).Select (u_ => u_.B()).FirstOrDefault<string>();
                this.ShowTransferError(t_);
            }
            else {
                // A handshake result means this was the first transfer run; its queue can also
                // hold Hu when resetInventory was set, which is why Ht is checked before Hu.
                H.Ht u_ = s_.FindCommand<H.Ht>();
                if (u_ != null) {
                    global::Startup.SceneState.TickGuarded<GO>().aIU = true;
                    this.loginToken = u_.alx;
                    ItemCounts v_ = null;
                    // The server inventory is only applied when nothing is stored locally, so a
                    // non-empty local inventory is never merged over.
                    if (global::Startup.SceneState.TickGuarded<H.IViewHost>().aF().IsEmpty()) {
                        if (!string.IsNullOrEmpty(u_.alX)) {
                            string y_;
                            // Parsing may return null together with a message; the message goes to
                            // GO.f, and the null result takes the initial-inventory path below.
                            v_ = ItemCounts.Parse(u_.alX, out y_);
                            if (!string.IsNullOrEmpty(y_)) {
                                global::Startup.SceneState.TickGuarded<GO>().f(y_);
                            }
                        }
                        if (v_ == null) {
                            // no user inventory on server, probably because of first login. Use cached inventory, if available
                            global::Core.Logger.B(LogCat.IN_APP_PURCHASE, "empty inventory, creating initial inventory", null);
                            this.initialItems = global::Startup.SceneState.TickGuarded<GO>().R();
                            // The upload is handed to Timers.A with argument 1 rather than run
                            // inline from this removal callback.
                            Timers.A(this.UploadInitialInventory, 1);
                        }
                        else {
                            // there is an existing user inventory, use it
                            global::Core.Logger.B(LogCat.IN_APP_PURCHASE, "9", null);
                            this.ApplyInventory(v_);
                        }
                    }
                    else {
                        global::Core.Logger.B(LogCat.IN_APP_PURCHASE, "local inventory already existing", null);
                        this.ContinueWithLogin();
                    }
                    return;
                }
                // Only reached when the queue held no handshake, that is, the run started by
                // UploadInitialInventory.
                H.Hu z_ = s_.FindCommand<H.Hu>();
                if (z_ != null) {
                    // the initial inventory was uploaded, apply it locally
                    this.ApplyInventory(this.initialItems);
                    return;
                }
            }
        }

        /// <summary>
        /// Start state.
        /// </summary>
        public override void OnActivate() {
            base.OnActivate();
            this.connectionFailed = false;
            Magic.Game.Common.User.XmlUserConfig q_ = global::Startup.SceneState.TickGuarded<global::App.Gameplay.UserConfigStore>().GetConfig();
            // An earlier registration skips all network work, and Finish saves the same flag
            // again.
            if (q_.ShopServerRegistered) {
                this.Finish();
            }
            else {
                this.transferScreen = this.PreUpdate<global::App.States.NetworkTransferState>();
                // Ok and Cancel share one handler, and Retry restarts this state as root through
                // EnsureRoot.
                this.transferScreen.OkAction = this.transferScreen.CancelAction = this.OnCancel;
                this.transferScreen.RetryAction = this.OnRetry;
                this.transferScreen.SetText(global::App2.StringTable.Translate("StateInitEconomy.Text"));
                this.transferScreen.ShowCancel(true, true, false);
                this.liveAssets = global::Startup.SceneState.TickGuarded<global::App2.LiveAssets>();
                this.liveAssets.Download(this.OnAssetsDownloaded);
            }
        }

        /// <summary>
        /// Draw the ui for the state.
        /// </summary>
        public override void ResetSubstate() {
            base.ResetSubstate();
            if (!global::Core.Logger.A(global::App2.DebugFlags.aap)) {
                return;
            }
            // Debug-only IMGUI button across the middle half of the screen width and the top tenth
            // of its height: a TargetWidth of 1000 gives x 250 and width 500. It applies GO.R()
            // locally without any network traffic.
            if (UnityEngine.GUI.Button(new UnityEngine.Rect(global::App2.GameRoot.TargetWidth() * 0.25f, 0f, global::App2.GameRoot.TargetWidth() * 0.5f, UnityEngine.Screen.height * 0.1f), "Skip")) {
                ItemCounts q_ = global::Startup.SceneState.TickGuarded<GO>().R();
                global::Startup.SceneState.TickGuarded<H.IViewHost>().aF().Items().MergeFrom(q_);
                global::Startup.SceneState.TickGuarded<H.IViewHost>().aF().Save();
                this.Finish();
                // Finish does not remove this state, so it is removed here when it is still
                // active.
                if (this.IsActive()) {
                    this.RemoveSelf();
                }
            }
        }

        private void ApplyInventory(ItemCounts q) {
            global::Startup.SceneState.TickGuarded<H.IViewHost>().aF().Items().MergeFrom(q);
            global::Startup.SceneState.TickGuarded<H.IViewHost>().aF().Save();
            // The root event goes out only after Save, so listeners see the stored inventory.
            global::Core.ControlNode.RaiseRootEvent(new H.IViewHost.hc(), true);
            this.ContinueWithLogin();
        }

        private void ContinueWithLogin() {
            if (string.IsNullOrEmpty(this.loginToken)) {
                this.Finish();
                return;
            }
            Go q_ = global::Startup.SceneState.TickGuarded<Go>();
            q_.aIu = this.loginToken;
            this.AddChild(q_);
        }

        private void OnCancel() {
            // When GO.q() returns true, Cancel is ignored; otherwise the first Cancel shows the
            // error screen and a second one calls Core.Logger.M().
            if (global::Startup.SceneState.TickGuarded<GO>().q()) {
                return;
            }
            if (this.connectionFailed) {
                global::Core.Logger.M();
                return;
            }
            this.ShowConnectionError();
        }

        private void OnRetry() {
            this.EnsureRoot<EconomyInitState>();
        }

        private void OnAssetsDownloaded(bool q) {
            // A true result is handled as a failed download; false queues register, optional reset
            // and handshake commands, in that order.
            if (q) {
                this.ShowConnectionError();
            }
            else {
                NetworkTransferState r = global::Startup.SceneState.TickGuarded<NetworkTransferState>();
                r.AddRegisterCommand();
                if (this.resetInventory) {
                    r.AddInventoryCommand(new ItemCounts(), string.Empty, false);
                }
                r.AddHandshakeCommand();
                this.AddChild(r);
            }
        }

        private void ShowTransferError(string q) {
            if (string.IsNullOrEmpty(q)) {
                q = global::App2.StringTable.Translate("StateNetworkTransfer.Text.ConnectionFailed");
            }
            this.transferScreen.SetText(q);
            this.transferScreen.ShowCancel(false, true, true);
        }

        private void ShowConnectionError() {
            this.connectionFailed = true;
            this.transferScreen.SetText(global::App2.StringTable.Translate("StateInitEconomy.Text.ConnectionError"));
            // The second flag depends on whether Core.Logger.C() reports an iPhone build target.
            this.transferScreen.ShowCancelRetry(false, global::Core.Logger.C() != MagicBuildTarget.iPhone, true);
        }

        private void Finish() {
            // The registered flag is saved before anything else, so even a finish after a
            // connection error skips the network steps on the next activation.
            global::Startup.SceneState.TickGuarded<global::App.Gameplay.UserConfigStore>().GetConfig().ShopServerRegistered = true;
            global::Startup.SceneState.TickGuarded<global::App.Gameplay.UserConfigStore>().SaveConfig();
            global::Startup.SceneState.TickGuarded<GO>().a(true);
            if (this.connectionFailed) {
                return;
            }
            this.EnsureRoot<global::App.States.PushMessageScreen>();
        }

        private void UploadInitialInventory() {
            // The inventory is serialized with GO.r(), the same value ConfigCommandState uses for
            // its upload.
            NetworkTransferState q = global::Startup.SceneState.TickGuarded<NetworkTransferState>();
            string r = global::Startup.SceneState.TickGuarded<GO>().r();
            q.AddInventoryCommand(this.initialItems, r);
            this.AddChild(q);
        }
    }
}
