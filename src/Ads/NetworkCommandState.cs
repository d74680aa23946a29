namespace Ads {
    /// <summary>
    /// generic network transfer state.
    /// </summary>
    public abstract class NetworkCommandState
      : Startup.SceneState {
        /// <summary>
        /// Selects which endpoint of the settings the sender uses; subclasses set it before
        /// ProcessQueue.
        /// </summary>
        protected int stepIndex = 0;

        private i.CommandList primaryQueue;
        private i.CommandList secondaryQueue;
        private bool isStopped;
        private bool hasFailed;
        private J.DigaCommandSender commandGroup;
        /// <summary>
        /// Initializes a new instance of the <see cref="NetworkCommandState"/> class.
        /// </summary>
        protected NetworkCommandState()
          : base() {
        }
        /// <summary>
        /// Command that is parsed.
        /// </summary>
        protected abstract void RunCommand(i.GhostData q);


        /// <summary>
        /// Processes a command in every registered state.
        /// If one state returns true on paused, the iteration is interrupted.
        /// </summary>
        /// <param name='q'>
        /// Command to process.
        /// </param>
        /// <param name='r'>
        /// True if one fo the states invoked the command.
        /// </param>
        public override void OnEvent(object q, ref bool r) {
            base.OnEvent(q, ref r);
            // These sender events mark the run both stopped and failed, which subclasses read in
            // OnFailed to skip their command error handling.
            if (q is J.ConnectFailedEvent || q is J.InvalidAnswerEvent || q is J.ConnectionLostEvent || q is J.LoginRefusedEvent) {
                this.SetIsStopped(true);
                this.SetHasFailed(true);
                this.OnFailed();
            }
        }

        /// <summary>
        /// Parses the result of the executed command.
        /// </summary>
        /// <param name='q'>
        /// Executed command.
        /// </param>
        public override void OnChildRemoved(object q) {
            base.OnChildRemoved(q);
            // After a stop, later results are ignored, so RunCommand never runs for a stopped
            // state.
            if (this.GetIsStopped()) {
                return;
            }
            i.GhostData r = q as i.GhostData;
            if (r == null) {
                return;
            }
            if (r.E()) {
                this.SetIsStopped(true);
                this.OnFailed();
                return;
            }
            this.RunCommand(r);
        }

        /// <summary>
        /// Queues a command.
        /// </summary>
        /// <param name='q'>
        /// Command to queue.
        /// </param>
        protected void AddCommand(i.GhostData q) {
            if (q == null) {
                // A null command is logged and dropped without queuing.
                global::Core.Logger.j();
                return;
            }
            q.asl = this;
            if (this.GetPrimaryQueue() == null) {
                this.SetPrimaryQueue(new i.CommandList());
            }
            this.GetPrimaryQueue().A(q);
        }
        /// <summary>
        /// Ends the network operation and removes the state.
        /// </summary>
        protected virtual void OnFailed() {
            this.DisposeCommandGroup();
            this.SetSecondaryQueue(this.GetPrimaryQueue());
            this.SetPrimaryQueue(null);
            this.RemoveSelf();
        }

        protected void ProcessQueue() {
            this.SetIsStopped(false);
            this.SetHasFailed(false);
            // The primary queue must have been created by AddCommand before this call; a null
            // queue is not handled.
            if (this.GetPrimaryQueue().a() == 0) {
                // this can happen when the operation emmits no commands, so we consider it to be done
                this.OnFailed();
                return;
            }
            // A sender is reused across runs until OnFailed disposes it; its endpoint follows the
            // stepIndex at creation.
            if (this.GetCommandGroup() == null) {
                AppSettings q_ = global::Startup.SceneState.TickGuarded<AppSettings>();
                this.SetCommandGroup(new J.DigaCommandSender(new J.DigaCallback(this), q_.b(this.stepIndex), 0, q_.edition.FacebookGame));
                this.GetCommandGroup().A(false);
            }
            if (this.GetCommandGroup() != null) {
                this.GetCommandGroup().A(this.GetPrimaryQueue());
            }
        }

        private void DisposeCommandGroup() {
            if (this.GetCommandGroup() != null) {
                this.GetCommandGroup().a();
                this.SetCommandGroup(null);
            }
        }

        [System.Runtime.CompilerServices.SpecialName]
        public i.CommandList GetPrimaryQueue() {
            return this.primaryQueue;
        }
        [System.Runtime.CompilerServices.SpecialName]
        private void SetPrimaryQueue(i.CommandList q) {
            this.primaryQueue = q;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public i.CommandList GetSecondaryQueue() {
            return this.secondaryQueue;
        }
        [System.Runtime.CompilerServices.SpecialName]
        private void SetSecondaryQueue(i.CommandList q) {
            this.secondaryQueue = q;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public bool GetHasFailed() {
            return this.hasFailed;
        }
        [System.Runtime.CompilerServices.SpecialName]
        private void SetHasFailed(bool q) {
            this.hasFailed = q;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public bool GetIsStopped() {
            return this.isStopped;
        }
        [System.Runtime.CompilerServices.SpecialName]
        private void SetIsStopped(bool q) {
            this.isStopped = q;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public J.DigaCommandSender GetCommandGroup() {
            return this.commandGroup;
        }
        [System.Runtime.CompilerServices.SpecialName]
        private void SetCommandGroup(J.DigaCommandSender q) {
            this.commandGroup = q;
        }
    }
}
