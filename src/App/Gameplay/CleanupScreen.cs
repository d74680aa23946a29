/*
 * Scene state that, when the loading screen is not active, opens it, calls ResourceLoader.Z,
 * forces a garbage collection and then invokes OnCleanupComplete.
 */
namespace App.Gameplay
{
    using App.Configuration;
    using App.States;
    using Core;
    using Startup;
    using System;

    public class CleanupScreen : SceneState
    {
        public Action OnCleanupComplete;

        public CleanupScreen()
        {
        }

        public virtual void ReleaseResources()
        {
            if (!((ControlNode) SceneState.aM<LoadingScreen>()).IsActive())
            {
                this.ak<LoadingScreen>();
                ResourceLoader.Z();
                GC.Collect();
                // OnCleanupComplete must be assigned beforehand, since a null delegate throws
                // here.
                this.OnCleanupComplete();
            }
        }
    }
}
