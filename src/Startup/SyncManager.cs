/*
 * A SceneState that collects other SceneStates as members and, when enabled, runs a sync pass. The
 * pass notifies the registered listeners and then adds the first member as a child. Each time a
 * member child is removed, the next member is added, and the pass ends when no members remain.
 * isSyncing stops a second pass from starting while one runs. Listeners join through
 * OnChildRemoved(Action) and leave through RemoveSyncListener, both made Synchronized.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using Core;

namespace Startup {
    public class SyncManager : SceneState
    {
        protected bool isSyncing = false;
        private Action<SyncManager>     mManagerRegisterWithSyncManager;
        protected List<SceneState> members = new List<SceneState>();
        
        public SyncManager() {}

	    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]  
		public void OnChildRemoved(Action<SyncManager> value) { 
			mManagerRegisterWithSyncManager += value; 
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] 
		public void RemoveSyncListener(Action<SyncManager> value) { 
			mManagerRegisterWithSyncManager -= value; 
		}

		/// <summary>
		/// With members A and B, removing A adds B as a child, and removing B then ends the pass.
		/// </summary>
		public override void OnChildRemoved(ControlNode aComponent) {
            var manager = aComponent as SceneState;
            if (manager != null && members.Contains(manager)) {
                members.Remove(manager);
                if (members.Count == 0) {
                    EndSync();
                } else {
					AddChild(members.First());
                }
            }
            base.OnChildRemoved(aComponent);
        }

        protected override void OnLateEnable() {
            base.OnLateEnable();
            OnAllLoaded();
        }

	    public void ChangeToState(SceneState manager)
		{
			// Duplicates and states that are already active are logged as unexpected and not
			// added.
			if (members.Contains(manager)) {
	            Core.Logger.LogUnexpected();
				return;
			}
			if (manager.IsActive()) {
	            Core.Logger.LogUnexpected();
				return;
			}
			members.Add(manager);
		}
		
		public void OnAllLoaded() {
			// Without listeners no pass starts, even when members are waiting.
			if (mManagerRegisterWithSyncManager == null) {
				return;
			}
			
			if (!IsActive()) {
                Core.Logger.LogError("sync manager not enabled", null);
				return;
			}
			
			if (isSyncing) {
				return;
			}
			isSyncing = true;

			mManagerRegisterWithSyncManager(this);
			if (members.Count > 0) {
				AddChild(members.First());
				return;
			}
			EndSync();
		}

		private void EndSync() {
			isSyncing = false;
		}
    }
}
