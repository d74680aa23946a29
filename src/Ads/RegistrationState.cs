/*
 * Sends a handshake with the edition Id once the state activates, and starts a Go login child when
 * the answer carries a token. Its removal ends the state. A command error is remembered, so later
 * activations remove the state at once.
 */
namespace Ads {
    public class RegistrationState
      : NetworkCommandState {
        private bool failed = false;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public RegistrationState()
          : base() {
        }

        /// <summary>
        /// Gets the callback for child states.
        /// </summary>
        /// <param name="q">Child state that caused the callback</param>
        public override void OnChildRemoved(Core.ControlNode q) {
            Go r_ = q as Go;
            if (r_ != null) {
                // The login child leaving ends the network operation.
                this.OnFailed();
            }
        }

        protected override void RunCommand(i.GhostData q) {
            H.Ht r_ = q as H.Ht;
            if (r_ == null) {
                global::Core.Logger.A("8" + q);
                this.OnFailed();
                return;
            }
            // aIU is set for every handshake answer, with or without a token.
            global::Startup.SceneState.TickGuarded<GO>().aIU = true;
            if (string.IsNullOrEmpty(r_.alx)) {
                this.OnFailed();
                return;
            }
            else {
                Go s_ = global::Startup.SceneState.TickGuarded<Go>();
                s_.aIu = r_.alx;
                this.AddChild(s_);
                return;
            }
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
            this.stepIndex = 1;
            AppSettings q_ = global::Startup.SceneState.TickGuarded<AppSettings>();
            string r_ = q_.edition.Id;
            this.AddCommand(new H.Ht(this, r_));
            this.ProcessQueue();
        }

        /// <summary>
        /// Ends the network operation and remembers a command error.
        /// </summary>
        protected override void OnFailed() {
            base.OnFailed();
            // Connection failures set hasFailed and return here, so only command errors set
            // failed.
            if (!this.GetIsStopped() || this.GetHasFailed()) {
                return;
            }
            global::Core.Logger.a(this.GetType().Name + " failed, command error", null);
            this.failed = true;
        }
    }
}
