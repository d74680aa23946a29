namespace Ads {
    /// <summary>
    /// Synchronize shop with economy server.
    /// </summary>
    public class NetworkTransferState
      : Startup.SceneState {
        private int completedCount;
        private i.CommandList commandQueue;
        private bool hasError;
        private bool isStopped;
        private J.DigaCommandSender commandGroup;
        /// <summary>
        /// The first command queued after a deactivation starts a fresh queue, so results of the
        /// previous run remain readable until then.
        /// </summary>
        private bool resetQueue = true;
        /// <summary>
        /// Initializes a new instance of the <see cref="NetworkTransferState"/> class.
        /// </summary>
        public NetworkTransferState()
          : base() {
        }

        [System.Runtime.CompilerServices.SpecialName]
        public i.CommandList GetCommandQueue() {
            return this.commandQueue;
        }
        [System.Runtime.CompilerServices.SpecialName]
        private void SetCommandQueue(i.CommandList q) {
            this.commandQueue = q;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public bool GetHasError() {
            return this.hasError;
        }
        [System.Runtime.CompilerServices.SpecialName]
        private void SetHasError(bool q) {
            this.hasError = q;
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

        /// <summary>
        /// Awake this instance.
        /// </summary>
        public override void Awake() {
            base.Awake();
            this.SetCommandQueue(new i.CommandList());
        }

        /// <summary>
        /// Gets the callback for child states.
        /// </summary>
        /// <param name='q'>
        /// Child state that caused the callback.
        /// </param>
        public override void OnChildRemoved(Core.ControlNode q) {
            base.OnChildRemoved(q);
            if (q is global::App.States.VersionCheckState) {
                this.RemoveSelf();
            }
        }

        /// <summary>
        /// Removes the state from the stack.
        /// </summary>
        public override void OnDeactivate() {
            // The completed count is cleared after deactivation, but the queue is kept for
            // FindCommand calls made by the parent when this child is removed.
            Timers.A();
            global::Startup.SceneState.TickGuarded<global::Client.MenuBarManager>().RequestStateChange(this);
            base.OnDeactivate();
            this.completedCount = 0;
            this.resetQueue = true;
        }

        /// <summary>
        /// Start state.
        /// </summary>
        public override void OnActivate() {
            base.OnActivate();
            this.StartTransfer();
        }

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
            // Any of these sender events is treated as an error that stops and removes the
            // transfer.
            if (q is J.ConnectFailedEvent || q is J.InvalidAnswerEvent || q is J.ConnectionLostEvent || q is J.LoginRefusedEvent) {
                this.SetIsStopped(true);
                this.SetHasError(true);
                this.Finish();
            }
            if (this.GetIsStopped()) {
                this.SetRegistered(false);
            }
        }

        /// <summary>
        /// Parses the result of the executed command.
        /// </summary>
        /// <param name='q'>
        /// Executed command.
        /// </param>
        public override void OnChildRemoved(object q) {
            i.GhostData r = (i.GhostData)q;
            // Only commands belonging to this queue are counted; a command with an error stops the
            // transfer but counting goes on.
            for (int s = 0; s < this.GetCommandQueue().a(); s++) {
                if (this.GetCommandQueue().A(s) == r) {
                    this.completedCount++;
                    if (r.E()) {
                        this.SetIsStopped(true);
                        global::Core.Logger.a(LogCat.NETWORK, r.b() + ": (" + r.a() + ") " + r.B(), null);
                    }
                    break;
                }
            }
            // The transfer ends when the count reaches the queue size, e.g. 3 queued commands
            // finish on the third result. An empty queue never ends here.
            if (this.GetCommandQueue().a() > 0 && this.GetCommandQueue().a() == this.completedCount) {
                this.Finish();
            }
            base.OnChildRemoved(q);
        }

        /// <summary>
        /// Queues a command.
        /// </summary>
        /// <param name='q'>
        /// Command to queue.
        /// </param>
        public void AddCommand(i.GhostData q) {
            // Adding while active only logs; the command is still queued but the running batch was
            // handed to the sender already.
            if (this.IsActive()) {
                global::Core.Logger.A("StateNetworkTransfer.AddCommand: don't add commands, if the state is active!");
            }
            this.QueueCommand(q);
        }

        /// <summary>
        /// Queues the handshake command.
        /// </summary>
        public void AddHandshakeCommand() {
            AppSettings q_ = global::Startup.SceneState.TickGuarded<AppSettings>();
            string r_ = q_.edition.Id;
            this.AddCommand(new H.Ht(this, r_));
        }

        /// <summary>
        /// Queues the register command.
        /// </summary>
        public void AddRegisterCommand() {
            Magic.Game.Common.User.XmlUserConfig q_ = global::Startup.SceneState.TickGuarded<global::App.Gameplay.UserConfigStore>().GetConfig();
            AppSettings r_ = global::Startup.SceneState.TickGuarded<AppSettings>();
            // The push token is sent only when marked valid; otherwise null is passed.
            this.AddCommand(new H.HU(this, r_.edition.Id, q_.Language, q_.PushMessageTokenValid ? q_.PushMessageToken : null));
        }

        /// <summary>
        /// Queues an inventory command.
        /// </summary>
        public void AddInventoryCommand(ItemCounts q, string r, bool s = false) {
            AppSettings t_ = global::Startup.SceneState.TickGuarded<AppSettings>();
            this.AddCommand(new H.Hu(this, t_.edition.Id, q.Serialize(r), s));
        }

        /// <summary>
        /// Queues commands.
        /// </summary>
        /// <param name='q'>
        /// Commands to queue.
        /// </param>
        public void OnChildRemoved(System.Collections.Generic.List<i.GhostData> q) {
            foreach (i.GhostData r in q) {
                this.AddCommand(r);
            }
        }

        /// <summary>
        /// Queues a command.
        /// </summary>
        /// <param name='q'>
        /// Command to queue.
        /// </param>
        public void AddOfflineCommand(i.GhostData q) {
            if (this.IsActive()) {
                global::Core.Logger.A("StateNetworkTransfer.AddOfflineCommand: don't add commands, if the state is active!");
            }
            this.QueueCommand(q);
        }

        /// <summary>
        /// Query for a command of the specified type.
        /// </summary>
        public TCommand FindCommand<TCommand
            >() where TCommand : i.GhostData {
            // Returns the first match in queue order, or null when no command of that type is
            // queued.
            for (int q = 0; q < this.GetCommandQueue().a(); q++) {
                if (this.GetCommandQueue().A(q) is TCommand) {
                    return this.GetCommandQueue().A(q) as TCommand;
                }
            }
            return default(TCommand);
        }
        /// <summary>
        /// Query for many commands of the specified type.
        /// </summary>
        public System.Collections.Generic.List<TCommand> FindCommands<TCommand
            >() where TCommand : i.GhostData {
            System.Collections.Generic.List<TCommand> q = new System.Collections.Generic.List<TCommand>();
            for (int r = 0; r < this.GetCommandQueue().a(); r++) {
                if (this.GetCommandQueue().A(r) is TCommand) {
                    q.Add(this.GetCommandQueue().A(r) as TCommand);
                }
            }
            return q;
        }

        private void CreateCommandGroup() {
            this.DisposeCommandGroup();
            AppSettings q_ = global::Startup.SceneState.TickGuarded<AppSettings>();
            // The sender is always created for step 1 of the settings; any existing sender is
            // disposed first.
            this.SetCommandGroup(new J.DigaCommandSender(new J.DigaCallback(this), q_.b(1), 0, q_.edition.FacebookGame));
            this.GetCommandGroup().A(false);
        }

        private void QueueCommand(i.GhostData q) {
            if (q != null) {
                q.asl = this;
                // The reset happens lazily here rather than on deactivation, so a deactivated
                // state still exposes its last queue.
                if (this.resetQueue) {
                    this.SetCommandQueue(new i.CommandList());
                    this.resetQueue = false;
                }
                this.GetCommandQueue().A(q);
            }
        }

        private void DisposeCommandGroup() {
            if (this.GetCommandGroup() != null) {
                this.GetCommandGroup().a();
                this.SetCommandGroup(null);
            }
        }

        private void Finish() {
            Timers.A();
            this.RemoveSelf();
        }

        private void StartTransfer() {
            this.SetIsStopped(false);
            this.SetHasError(false);
            this.SetRegistered(true);
            // An empty queue finishes at once without creating a sender.
            if (this.GetCommandQueue().a() == 0) {
                this.Finish();
                return;
            }
            // A connection that failed sends no more: a retry opens a fresh one.
            if (this.GetCommandGroup() == null || !this.GetCommandGroup().C()) {
                this.CreateCommandGroup();
            }
            this.completedCount = 0;
            if (this.GetCommandGroup() != null && this.GetCommandQueue().a() > 0) {
                this.GetCommandGroup().A(this.GetCommandQueue());
            }
        }
    }
}
