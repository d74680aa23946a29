/*
 * Boots the application. Activation runs the optional run check, enables background running,
 * registers build resources outside the editor, initializes Core.Logger and runs AppBootstrap. It
 * then adds AppInitState to the root before adding the splash and config-loading children. The
 * removal of any child removes this state too, and initDone is set only when it deactivates with
 * no children left.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Startup
{
	public class InitState : SceneState
	{
		public bool initDone;

		public InitState()
		{
		}

		public override void OnChildRemoved(Core.ControlNode stateToSkip)
		{
			base.OnChildRemoved(stateToSkip);
			this.RemoveSelf();
		}

		public override void OnDeactivate()
		{
			base.OnDeactivate();

			if (Children.Count == 0)
			{
				initDone = true;
			}
		}

		public override void OnActivate()
		{
			base.OnActivate();

			if (Core.Logger.HasCommandLineArg("-runcheck") || Core.Logger.IsFlagSet(App2.DebugFlags.RunCheck))
				SceneState.GetState<App2.AppContext>().RunCheck();

			Application.runInBackground = true;

			this.SetRegistered(true);

			if (!UnityEngine.Application.isEditor)
			{
				Core.Logger.RegisterBuildResources();
			}

			Core.Logger.Initialize();
			App2.AppBootstrap.Run();

			if (Core.Logger.IsFlagSet(App2.DebugFlags.ScriptProxy))
			{
				Core.ControlNode.Root.CreateScriptProxy();
			}

			if (Core.Logger.RequiresEmptySkin())
				App2.AppContext.GetInstance().Skin = ScriptableObject.CreateInstance<UnityEngine.GUISkin>();

			Core.ControlNode.GetRoot().AddChild(SceneState.GetState<App2.AppInitState>());

			this.LoadStartupStates();
		}

		protected virtual void LoadStartupStates()
		{
			this.AddChild(SceneState.GetState<SplashScreenState>()); //see some texture on the screen as soon as possible
			this.AddChild(SceneState.GetState<ConfigLoadState>()); //load the remaining stuff
		}
	}
}
