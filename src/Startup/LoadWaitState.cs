/*
 * Waits, after config loading, for the app context to finish. Once a skin exists, it attaches the
 * context to the root when the context is inactive. It removes itself when the root reaches
 * LoadingPhase.FINISHED with no error shown.
 */
using System;
using UnityEngine;

namespace Startup
{
	public class LoadWaitState : SceneState
	{
		public bool retryRequested;
		private bool errorShown;

		public LoadWaitState()
		{
		}

		public override void PreLateUpdate()
		{
			base.Tick();

			if (App2.AppContext.GetInstance().Skin == null)
			{
				return;
			}

			bool hasChildren = this.Children.Count != 0;
			bool contextActive = App2.AppContext.GetInstance().IsActive();

			if (!contextActive)
			{
				if (!hasChildren || retryRequested)
					Core.ControlNode.Root.AddChild(App2.AppContext.GetInstance());
			}

			if (hasChildren)
				return;

			if (Core.ControlNode.Root.GetLoadingPhase() == LoadingPhase.FINISHED && !errorShown)
			{
				this.RemoveSelf();
			}
		}

		public override void OnChildRemoved(Core.ControlNode stateToSkip)
		{
			base.OnChildRemoved(stateToSkip);

			if (stateToSkip is ErrorState)
				this.ChangeToState(this);
		}

		public override void OnActivate()
		{
			base.OnActivate();
			retryRequested = false;
			errorShown = false;
		}

		public override void OnEvent(object C, ref bool q)
		{
			base.OnEvent(C, ref q);

			// A load error detaches the context and shows ErrorState as a child. Removing that
			// child re-enters this state, and OnActivate clears both flags for a new attempt.
			if (C is App2.LoadErrors)
			{
				this.AddChild(SceneState.GetState<ErrorState>());
				var context = SceneState.GetState<App2.AppContext>();
				if (context.IsActive())
					Core.ControlNode.Root.RemoveChild(SceneState.GetState<App2.AppContext>());
				errorShown = true;
			}
		}
	}
}
