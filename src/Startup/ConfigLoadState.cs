/*
 * Drives the config-loading step of startup. Activation attaches the config, resource loader and
 * update manager nodes to the root. Loading then starts either at once, when GsEnableUpdateManager
 * is off, or from Tick, once the update manager's conditions hold or a 4 second wait runs out.
 * When all loads finish, the config is reloaded and finished, the string table is built and
 * control passes to LoadWaitState; load errors push ErrorState.
 */
using System.Runtime.CompilerServices;
using App.Configuration;
using ClientUpdate;
using UnityEngine;

namespace Startup
{
	public class ConfigLoadState : SceneState
	{
		private float startTime;
		protected UpdateManager versionLoader;

		public ConfigLoadState()
		{
		}

		/// <summary>
		/// Removal of any child, such as a dismissed ErrorState, starts loading again.
		/// </summary>
		public override void OnChildRemoved(Core.ControlNode stateToSkip)
		{
			base.OnChildRemoved(stateToSkip);
			this.StartLoading();
		}

		public override void OnActivate()
		{
			base.OnActivate();

			Core.ControlNode.GetRoot().AddChild(SceneState.GetState<AppConfig>());
			Core.ControlNode.GetRoot().AddChild(SceneState.GetState<ResourceLoader>());
			Core.ControlNode.GetRoot().AddChild(versionLoader = SceneState.GetState<UpdateManager>());

			this.startTime = Core.Logger.GetRealTime();
			if (!Core.Logger.GetGameSettings().GsEnableUpdateManager)
			{
				this.versionLoader = null;
				this.StartLoading();
			}
		}


		protected override void OnAllLoaded()
		{
			base.OnAllLoaded();

			AppConfigLoader.Reload(true);
			SceneState.GetState<AppConfig>().Finish();

			App2.StringTable.Create();
			this.ChangeToState(SceneState.GetState<LoadWaitState>());
		}

		protected override void OnChildRemoved(App2.LoadErrors type)
		{
			Core.Logger.LogError(type.ToString());
			this.PushState<ErrorState>();
		}

		public override void Tick()
		{
			base.Tick();

			if (this.versionLoader != null)
			{
				if (this.versionLoader.IsEnabled() && !this.versionLoader.GetActivationLevel() && this.versionLoader.GetPreviousSibling())
				{
					if (!SceneState.GetState<ErrorState>().IsActive())
					{
						Core.Logger.LogError("StateInitLoad: no version history");
						this.PushState<ErrorState>();
					}
				}

				const float maxVersionHistoryDelay = 4 /* seconds */;
				var currentVersionHistoryDelay = Core.Logger.GetRealTime() - this.startTime;
				// Example: at 4.2 s elapsed, with GetParent() false and GetActivationLevel() true,
				// stillWaiting is false, so loading starts and the cached-history warning is
				// logged.
				var stillWaiting = currentVersionHistoryDelay < maxVersionHistoryDelay && !this.versionLoader.GetPreviousSibling();

				if (this.versionLoader.GetParent() || (!stillWaiting && this.versionLoader.GetActivationLevel()))
				{
					if (!this.versionLoader.GetParent())
					{
						Core.Logger.LogWarning(
							$"could not load latest version history from server withing {currentVersionHistoryDelay}s, continuing with cached version history");
					}

					if (!this.versionLoader.IsSafeMode())
					{
						this.versionLoader.SetOnlineMode();
					}

					this.StartLoading();
					// Clearing the field stops Tick from running this block again.
					this.versionLoader = null;
				}
			}
		}

		protected virtual void StartLoading()
		{
			Core.Logger.Log(LogCat.STREAMING, "StateInitLoad.StartLoading()");
			this.DumpTree("AppConfig");
			this.DumpTree("Strings");
			this.DumpTree("Gui");
			this.DumpTree("Fonts");
		}
	}
}
