namespace Ads {
    /// <summary>
    /// Background state to update ShopInventory with a remote version. This is needed
    /// because of potential inventory lost when switching between from test to prod environment. 
    /// </summary>
    public class ConfigCommandState
      : NetworkCommandState {
        /// <summary>
        /// Set only after a command error; the next activation then removes the state without
        /// uploading.
        /// </summary>
        private bool failed;
        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigCommandState"/> class.
        /// </summary>
        public ConfigCommandState()
          : base() {
        }

        /// <summary>
        /// Handles the result of the inventory upload.
        /// </summary>
        /// <param name="q"></param>
        protected override void RunCommand(i.GhostData q) {
            H.Hu r = q as H.Hu;
            if (r == null) {
                global::Core.Logger.A("10" + q);
            }
            // Any result, expected or not, ends the state because only one command is queued.
            this.OnFailed();
        }

        /// <summary>
        /// Start state.
        /// </summary>
        public override void OnActivate() {
            base.OnActivate();
            if (this.failed) {
                this.RemoveSelf();
                return;
            }
            // The inventory is marked clean before upload; a stopped run marks it dirty again so
            // the change is not lost.
            global::Startup.SceneState.TickGuarded<H.IViewHost>().aF().IsDirty = false;
            this.stepIndex = 1;
            AppSettings q = global::Startup.SceneState.TickGuarded<AppSettings>();
            InAppInventory r_ = global::Startup.SceneState.TickGuarded<H.IViewHost>().aF();
            string r = q.edition.Id;
            string s_ = global::Startup.SceneState.TickGuarded<GO>().r();
            string t_ = r_.Items().Serialize(s_);
            this.AddCommand(new H.Hu(this, r, t_, false));
            this.ProcessQueue();
        }

        /// <summary>
        /// Ends the network operation and remembers a command error.
        /// </summary>
        protected override void OnFailed() {
            base.OnFailed();
            // A normal end keeps the inventory clean; any stop sets it dirty before the command
            // error check.
            if (!this.GetIsStopped()) {
                return;
            }
            global::Startup.SceneState.TickGuarded<H.IViewHost>().aF().IsDirty = true;
            if (this.GetHasFailed()) {
                return;
            }
            global::Core.Logger.a(this.GetType().Name + " failed, command error", null);
            this.failed = true;
        }
    }
}
