/*
 * Runs the menu shown before a race, with start, back, settings and ghost buttons. OnActivate
 * stores the user's multi-ghost settings, shows the ad banner and builds the menu in
 * ResetSubstate; if the loading screen is up, that call is queued until loading finishes.
 * ResetSubstate loads the GUI layout, wires the buttons, puts the world camera on a "StartMenuCam"
 * object for its fly-in animation and starts music or ambient sound. OnDeactivate gives the camera
 * back its old parent and hides the banner. Start leads through BeginLaunch to LaunchRace, which
 * compares the stored ghost settings with the current config to choose the next root state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using Startup;
using App;
using App2;
using App.Configuration;
using App.Achievements;
using Client;
using App.States;
using App.Gameplay;
using Ads;
using Core;
using i;
using Callbacks;
using App.Hud;

using Magic.Gui.Unity;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

namespace App.RaceResults
{
	public class RaceStartMenu : OnlineProfileSyncer 
	{
		public Button ButtonBack;
		public Button ButtonGhost;
		public Button ButtonSettings;
		public Button ButtonStart;
		
		/// <summary>
		/// Once true, LaunchRace stops re-checking the config. OnDeactivate resets it to false.
		/// </summary>
		public bool GhostsChanged = false;
		
		#region Internals
		
		private AdMobPluginManager adManager = null;
		
		private AvatarOptionsMenu avatarMenu;
		private GameObject cameraObject;
		/// <summary>
		/// Last GetParent() result; Tick toggles the menu bar only when this value changes.
		/// </summary>
		private bool lastActive;
		private MenuBarManager menuBar;
		/// <summary>
		/// Snapshot of the multi-ghost settings taken in OnActivate; HaveGhostsChanged compares the
		/// live config against it.
		/// </summary>
		private bool multiGhost;
		private bool multiModeManual;
		private List<string> multiGhostNames;
		private Transform cameraParent;
		
		/// <summary>
		/// Tick keeps the banner's visibility equal to this flag. It is false after ReplaceState or
		/// deactivation, and true on activation or after a successful GoBack.
		/// </summary>
		protected bool MenuActive;
		private GameObject startMenuCam;
		
		#endregion
		
		#region Protected
		
		protected override void ReplaceState(SceneState state)
		{
			base.ReplaceState(state);
			
			this.MenuActive = false;
		}
		
		protected override void OnOpened()
		{
			// If GoBack finds nothing to go back to, OnFixedUpdate is queued after the pop. It
			// releases resources through CleanupScreen only while no loading screen is active.
			if (GoBack() == false)
			{
				// Go back to previous Menu
				Action action = OnFixedUpdate;
				
				InvokeAfterPop(action, true);
			}
		}
		
		#endregion
		
		#region ControlNode Overrides
		
		public override void OnChildRemoved(ControlNode child)
		{
			base.OnChildRemoved(child);
			
			// Only a finished StateNetworkTransfer child hands its result to the
			// AchievementManager; other children are ignored.
			StateNetworkTransfer transfer = child as StateNetworkTransfer;
			if (transfer != null)
			{
				TickGuarded<AchievementManager>().HandleCommandResult(transfer);
			}
		}
		
		public override void OnDeactivate()
		{
			TickGuarded<MenuBarManager>().RequestStateChange(this);
			
			base.OnDeactivate();
			
			this.GhostsChanged = false;
			
			// The camera was moved only when ResetSubstate found StartMenuCam. Its animation is
			// stopped, and its former parent and camera following are restored before the
			// references are cleared.
			if (startMenuCam != null)
			{
				// cancel the intro
				startMenuCam.animation.Stop();
				
				// give the camera back its parent
				cameraObject.transform.parent = this.cameraParent;
				cameraObject.GetComponent<TargetCameraBase>().Pause = false;
			}
			
			cameraObject = null;
			
			cameraParent = null;
			
			startMenuCam = null;
			
			this.MenuActive = false;
			
			
			adManager.SetBannerVisible(false);
			
		}
		
		public override void OnActivate()
		{
			// base
			base.OnActivate();
			
			// refs
			this.menuBar = TickGuarded<MenuBarManager>();
			this.menuBar.ChangeToState(this);
			
			// init
			this.lastActive = GetParent();

            this.PreUpdate<UserBarMenu>();
			
			this.avatarMenu = TickGuarded<AvatarOptionsMenu>();
			
			XmlGameUserConfig it = (XmlGameUserConfig) TickGuarded<UserConfigStore>().GetConfig();
			this.multiGhost = it.MultiGhost;
			this.multiModeManual = it.MultiModeManual;
			// Names are copied in config order, and HaveGhostsChanged compares them by index, so
			// reordering the ghosts counts as a change.
			this.multiGhostNames = new List<string>();
			
			foreach (XmlReplayGhost ui in it.MultiGhosts)
			{
				this.multiGhostNames.Add(ui.Name);
			}
			
			adManager = TickGuarded<AdMobPluginManager>();
			this.MenuActive = true;
			
			adManager.SetBannerVisible(true);
			
			TickGuarded<AdMobPluginManager>().LoadBanner();
			
			((RaceState)TickGuarded<RaceManager>()).SetTimeScale(1f);
			
			LoadingScreen loadingScreen = TickGuarded<LoadingScreen>();
			
			// ResetSubstate does nothing and returns false while the world is missing or not
			// ready. So during loading it is queued under "InitScene" instead of being called at
			// once.
			if (loadingScreen.IsActive())
			{
				TickGuarded<RaceManager>().QueuePostLoadingAction("InitScene", new Callback(this.ResetSubstate));
			}
			else
			{
				this.ResetSubstate();
			}
			
			// When the race manager returns false, a single ghost and a list of ghosts from the
			// AchievementManager are queued on the StateNetworkTransfer. That state is pushed only
			// if at least one was added, and its result comes back through
			// OnChildRemoved(ControlNode) when it is removed.
			if (TickGuarded<RaceManager>().OnFixedUpdate() == false)
			{
				GhostData ghost = TickGuarded<AchievementManager>().CreateScriptProxy();
				
				if (ghost != null)
				{
					TickGuarded<StateNetworkTransfer>().AddCommand(ghost);
				}
				
				List<GhostData> ghosts = TickGuarded<AchievementManager>().AddSingletonChild();
				
				if (ghosts.Count > 0)
				{
					TickGuarded<StateNetworkTransfer>().OnChildRemoved(ghosts);
				}
				
				if (ghost != null || ghosts.Count > 0)
				{
					this.PreUpdate<StateNetworkTransfer>();
				}
			}
		}

		/// <summary>
		/// While the canvas menu bar is visible, this returns with handled untouched, so the input
		/// is not claimed. Otherwise it claims the input and runs the same back behaviour as the
		/// Back button.
		/// </summary>
		public override void OnChildRemoved(ref bool handled)
		{
			#region Disable GUI Input over Menubar
			
			// for now block all
			if (CanvasMenuBar.IsVisible == true)
			{
				return;
			}
			
			handled = true;
			
			#endregion

			this.OnOpened();
		}
		
		protected override void OnLateEnable()
		{
			base.OnLateEnable();
			
			LogStateMessage("racestartmenu", null);
		}
		
		#endregion
		
		#region ControlNode/SceneState Hooks (called internally)
		
		protected override bool GoBack()
		{
			// The current sub-state is read before base.GoBack, so the AvatarOptionsMenu check
			// tests the state being left.
			SceneState current = CurrentState();
			
			if (base.GoBack() == true)
			{
				this.MenuActive = true;
				
				if (current is AvatarOptionsMenu)
				{
					TickGuarded<RaceManager>().GetDepth();
				}
				
				return true;
			}
			
			return false;
		}

		public override void Tick()
		{
			#region Super
			
			// super !
			base.Tick();
			
			#endregion
			
			// update
			if (adManager.IsBannerVisible() != MenuActive)
			{
				// Calling only on a mismatch avoids setting the banner again every frame.
				adManager.SetBannerVisible(MenuActive);
			}

			#region notify extensions
			
			// notify extensions, but only when we're still the current menu
			if (((SceneState) this).GetNextSibling() != null && CurrentState() == null)
			{
				// Applies only when there is a next sibling and no sub-state. The menu bar is
				// shown when GetParent() is false and hidden when it is true.
				if (this.lastActive != GetParent())
				{
					bool visible = GetParent() == false;
					
					this.lastActive = GetParent();
					
					this.menuBar.SetBarVisible(this, visible);
				}
			}
			
			#endregion
			
			#region autorevert ?
			
			// The avatar menu is attached whenever no sub-state is current and detached while one
			// is, so it only appears on the bare start menu.
			if (this.avatarMenu != null)
			{
				if (CurrentState() == null && avatarMenu.IsActive() == false)
				{
					this.AddChild(avatarMenu);
				}
				else if (CurrentState() != null && avatarMenu.IsActive() == true)
				{
					this.RemoveChild(avatarMenu);
				}
			}
			
			#endregion
		}
		
		#endregion
		
		#region Virtual
		
		protected virtual void OnAllLoaded()
		{
			// The race manager's flag decides whether the ghost button opens the intro screen or
			// the loading screen.
			if (TickGuarded<RaceManager>().OnFixedUpdate())
			{
				ReplaceState(TickGuarded<RaceIntroScreen>());
			}
			else
			{
				ReplaceState(TickGuarded<RaceLoadingScreen>());
			}
		}
		
		protected virtual void BeginLaunch()
		{
			// Launching waits until after the pop; ContinueLaunch then calls LaunchRace.
			Action action = ContinueLaunch;
			
			InvokeAfterPop(action, true);
		}
		
		protected virtual void HandleButtonClick(Button button)
		{
			// Settings opens the options menu and Ghost goes to OnAllLoaded. Any other button only
			// dismisses its hint.
			this.DismissHintFor(button);
			
			if (button == this.ButtonSettings)
			{
				#region Settings
				
				ReplaceState(TickGuarded<OptionsMenu>());
				
				#endregion
			}
			else if (button == this.ButtonGhost)
			{
				#region Ghosts
				
				OnAllLoaded();
				
				#endregion
			}
		}
		
		protected virtual List<string> GetLoadingPhase()
		{
			XmlGameEdition edition = (XmlGameEdition) TickGuarded<AppSettings>().edition;
			
			String variant;
			
			// The single entry is passed to GuiReader.Load as the loading phase: "avatar" when the
			// edition allows dress customization, else "non-avatar".
			if (edition.DressCustomization)
				variant = "avatar";
			else
				variant = "non-avatar";
			
			return new List<string>()
			{
				variant,
			};
		}

        protected void OnFixedUpdate()
        {
            if (TickGuarded<LoadingScreen>().IsActive() == false)
            {
                TickGuarded<CleanupScreen>().ReleaseResources();
            }
        }
		
		protected virtual bool ResetSubstate()
		{
			RaceManager raceManager = TickGuarded<RaceManager>();
			
			// Nothing is built until the world exists and reports ready; the caller in OnActivate
			// ignores the false result.
			if (raceManager.GetWorld() == null || raceManager.GetWorld().IsReady == false)
			{
				return false;
			}
			
			raceManager.Begin();
			
			raceManager.OnLoadedChanged(false);
			raceManager.ghostManager.Clear();
			
			TickGuarded<RaceHud>().Reset();
			
			ChangeActiveSubstate((GuiLayout) GuiReader.Load(this, "StateGameRaceStartMenu", this.GetLoadingPhase()));
			
			this.SetupMenu();
			
			// 1. Play
			ButtonStart.OnClick = this.OnStartClicked;

			// When the race manager reports true, Start is enabled only if the current profile has
			// starts left at the race's start position. Otherwise its enabled state is left as it
			// is.
			if (raceManager.GetLoadingPhase())
			{
				ButtonStart.SetEnabledSelf(TickGuarded<ProfileStore>().GetCurrentProfile().StartsLeft(raceManager.StartPosition) > 0);
			}
			
			// 2. Back
			ButtonBack.OnClick = this.OnBackClicked;
			
			// 3. Settings
			ButtonSettings.OnClick = this.OnSettingsClicked;
			
			// 4. Ghosts
			ButtonGhost.OnClick = this.HandleButtonClick;
			
			GetNextSibling().Notify();
			
			// When StartMenuCam exists, the world camera is parented to it with zero local offset,
			// identity rotation and unit scale, so it follows the animated object exactly. Pausing
			// TargetCameraBase keeps the camera's own control from fighting the animation.
			startMenuCam = GameObject.Find("StartMenuCam");

            if(startMenuCam!=null)
			{
				TargetCameraBase targetCamera;
				
				this.cameraObject = raceManager.GetWorld().CameraObject;
				this.cameraParent = this.cameraObject.transform.parent;
				this.cameraObject.transform.parent = this.startMenuCam.transform;
				this.cameraObject.transform.localPosition = Vector3.zero;
				this.cameraObject.transform.localRotation = Quaternion.identity;
				this.cameraObject.transform.localScale = Vector3.one;
				
				targetCamera = this.cameraObject.GetComponent<TargetCameraBase>();
				
				targetCamera.Pause = true;
				
				// fly in
				startMenuCam.animation.Play();
			}
			TickGuarded<AdMobPluginManager>().ShowAd(AdMobPluginManager.AdPlacement.DuelStart, AdMobPluginManager.AdFormat.Standard);
			
			// play music
			if (raceManager != null && raceManager.GetWorld() != null)
			{
				// Track music plays when it exists and the music volume is above 0. Otherwise the
				// ambient sound plays, if it exists and is not already playing.
				bool musicEnabled = TickGuarded<SoundGroupManager>().GetVolume(SoundGroupManager.SoundGroup.MUSIC) > 0;
				if (raceManager.GetWorld().TrackMusic != null && musicEnabled == true)
				{
					if (raceManager.GetWorld().TrackMusic.IsPlaying == false)
					{
						raceManager.GetWorld().TrackMusic.Play();
					}
				}
				else if (raceManager.GetWorld().AmbientSound != null && raceManager.GetWorld().AmbientSound.IsPlaying == false)
				{
					raceManager.GetWorld().AmbientSound.Play();
				}
			}
			
			return true;
		}
		
		#endregion
		
		#region Privates & Callbacks
		
		private bool HaveGhostsChanged()
		{
			XmlGameUserConfig it = (XmlGameUserConfig) TickGuarded<UserConfigStore>().GetConfig();
			
			// Checked cheapest first: the two flags, then the list length, then the names in
			// order. The first difference returns true.
			if (this.multiGhost != it.MultiGhost ||
			    this.multiModeManual != it.MultiModeManual)
			{
				return true;
			}
			
			if (this.multiGhostNames.Count != it.MultiGhosts.Count)
			{
				return true;
			}
			
			// count == count
			for (int i = 0; i < it.MultiGhosts.Count; i++)
			{
				XmlReplayGhost ui = it.MultiGhosts[i];
				
				if (ui.Name != this.multiGhostNames[i])
				{
					return true;
				}
			}
			
			return false;
		}
		
		private void LaunchRace()
		{
			RaceManager raceManager = TickGuarded<RaceManager>();
			
			// With |= the flag stays true once set, so a change seen earlier is not lost before
			// OnDeactivate resets it.
			if (this.GhostsChanged == false)
			{
				this.GhostsChanged |= this.HaveGhostsChanged();
			}
			
			if (raceManager.OnFixedUpdate() == false)
			{
				// The entry state is used when ghosts must be loaded again or have changed;
				// otherwise, and whenever the race manager returns true, the race goes straight to
				// the racing state.
				if (raceManager.GetChildrenOfType() == false ||
				    raceManager.ghostManager.NeedsReload ||
				    GhostsChanged == true)
				{
					EnsureRoot<RaceEntryState>();
				}
				else
				{
					EnsureRoot<RaceRacingState>();
				}
			}
			else
			{
				EnsureRoot<RaceRacingState>();
			}

            // Unused resources are unloaded after the next state has been chosen.
            global::App.Configuration.ResourceLoader.UnloadUnused();
		}
		
		private void ContinueLaunch()
		{
			this.LaunchRace();
		}
		
		private void OnStartClicked(Button button)
		{
			#region Start

            BeginLaunch();
			
			#endregion

           
		}

		private void OnBackClicked(Button button)
		{
			#region -> Back
			
			OnOpened();
			
			#endregion
		}
		
		private void OnSettingsClicked(Button button)
		{
			this.HandleButtonClick(button);
		}
		
		#endregion
	}
}
