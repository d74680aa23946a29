/*
 * Runs the pre-race duel screen. OnActivate registers with the menu bar, sets ads on and time
 * scale to 1, and builds the layout, queuing that until loading ends if the loading screen is
 * active. InitializeScreen wires the buttons, fills in names and win counts, and moves the race
 * camera under an animated "StartMenuCam" object; OnDeactivate returns it to its saved parent.
 * Each Tick passes showAds to the ad manager and, while no substate is open, updates the menu bar
 * and the countdown. When the countdown expires, DuelSetupScreen takes over. Starting the duel
 * opens RaceRacingState with the same end time.
 */
namespace App.Achievements
{
	using System;
	using System.Collections.Generic;
	using UnityEngine;
	
	public class DuelStartScreen : App.OnlineProfileSyncer
	{
		[Core.Platform(new MagicPlatform[] { })]
		public Magic.Gui.Unity.Controls.Button ButtonAvatar;
		
		public Magic.Gui.Unity.Controls.Button ButtonBack;
		
		public Magic.Gui.Unity.Controls.Button ButtonSettings;
		
		public Magic.Gui.Unity.Controls.Button ButtonSki;
		
		public Magic.Gui.Unity.Controls.Button ButtonStartDuel;
		
		public Magic.Gui.Unity.Controls.Button ButtonSurrender;
		
		public bool IsFinished;
		
		public Magic.Gui.Unity.Controls.Label LabelCountdown;
		
		public Magic.Gui.Unity.Controls.Label LabelP1;
		
		public Magic.Gui.Unity.Controls.Label LabelP2;
		
		public Magic.Gui.Unity.Controls.Label LabelWinsP1;
		
		public Magic.Gui.Unity.Controls.Label LabelWinsP2;
		
		private AdMobPluginManager adManager;
		
		private GameObject raceCamera;
		
		/// <summary>
		/// Set once the race manager reports a positive countdown end time. It is cleared on each
		/// activation so the end time is read again.
		/// </summary>
		private bool countdownInitialized;
		
		/// <summary>
		/// The last GetParent() value seen by Tick. The menu bar's visibility is changed only when
		/// this value differs.
		/// </summary>
		private bool lastBarState;
		
		private Client.MenuBarManager menuBar;
		
		/// <summary>
		/// The race camera's parent before it was attached to StartMenuCam. OnDeactivate puts the
		/// camera back under it.
		/// </summary>
		private Transform cameraParent;
		
		private App.Hud.RaceManager raceManager;
		
		/// <summary>
		/// The desired ad state. Tick pushes it to the ad manager whenever ai() reports a different
		/// value.
		/// </summary>
		private bool showAds;
		
		private GameObject startMenuCamera;
		
		/// <summary>
		/// The absolute time at which the countdown reaches zero, on the clock read by
		/// Core.Logger.i().
		/// </summary>
		private float countdownEndTime;
		
		public DuelStartScreen() : 
				base()
		{
		}
		
		/// <summary>
		/// Opening a substate turns ads off and, when a substate is current, shows Back in place of
		/// Surrender.
		/// </summary>
		protected override void ReplaceState(Startup.SceneState q)
		{
			base.ReplaceState(q);
			this.showAds = false;
			if (this.CurrentState() != null)
			{
				this.ButtonSurrender.IsVisible = false;
				this.ButtonBack.IsVisible = true;
			}
		}
		
		/// <summary>
		/// Only when GoBack returns true is the content canvas shown again and Surrender restored
		/// in place of Back. This undoes what ReplaceState and OnButtonClicked hid.
		/// </summary>
		protected override void OnOpened()
		{
			if (this.GoBack())
			{
				if (this.CanvasContent != null)
				{
					this.CanvasContent.IsVisible = true;
				}
				this.ButtonSurrender.IsVisible = true;
				this.ButtonBack.IsVisible = false;
			}
		}
		
		public override void OnChildRemoved(Core.ControlNode q)
		{
			base.OnChildRemoved(q);
			// Transfer results go to the achievement manager. A confirmed ConfirmScreen, such as
			// the surrender prompt from AskSurrender, opens DuelSetupScreen.
			if (q as App.Gameplay.StateNetworkTransfer != null)
			{
				Startup.SceneState.TickGuarded<App.Gameplay.AchievementManager>().HandleCommandResult(q as App.Gameplay.StateNetworkTransfer);
			}
			if (q is App.States.ConfirmScreen)
			{
				App.States.ConfirmScreen s = q as App.States.ConfirmScreen;
				if (s.IsConfirmed())
				{
					this.PreUpdate<DuelSetupScreen>();
				}
			}
		}
		
		public override void OnDeactivate()
		{
			Startup.SceneState.TickGuarded<Client.MenuBarManager>().RequestStateChange(this);
			base.OnDeactivate();
			this.IsFinished = false;
			// The camera is restored only if InitializeScreen found StartMenuCam. It goes back
			// under its saved parent with an identity local transform, is unpaused and is reset to
			// time 0.
			if (this.startMenuCamera != null)
			{
				this.startMenuCamera.animation.Stop();
				this.raceCamera.transform.parent = this.cameraParent;
				this.raceCamera.transform.localPosition = Vector3.zero;
				this.raceCamera.transform.localRotation = Quaternion.identity;
				this.raceCamera.transform.localScale = Vector3.one;
				TargetCameraBase q = this.raceCamera.GetComponent<TargetCameraBase>();
				q.Pause = false;
				q.Reset();
				q.ApplyTransformAt(0F);
			}
			// Clearing these references means a later deactivation skips the restore unless
			// InitializeScreen runs again.
			this.raceCamera = null;
			this.cameraParent = null;
			this.startMenuCamera = null;
			this.showAds = false;
			this.adManager.D(false);
		}
		
		public override void OnActivate()
		{
			base.OnActivate();
			this.countdownInitialized = false;
			this.menuBar = Startup.SceneState.TickGuarded<Client.MenuBarManager>();
			this.menuBar.ChangeToState(this);
			// Seeds lastBarState so the first Tick leaves the bar alone unless GetParent() has
			// changed.
			this.lastBarState = this.GetParent();
			this.adManager = Startup.SceneState.TickGuarded<AdMobPluginManager>();
			this.showAds = true;
			this.adManager.D(true);
			Startup.SceneState.TickGuarded<AdMobPluginManager>().aJ();
			this.raceManager = Startup.SceneState.TickGuarded<App.Hud.RaceManager>();
			((App.Gameplay.RaceState)this.raceManager).SetTimeScale(1F);
			App.States.LoadingScreen q = Startup.SceneState.TickGuarded<App.States.LoadingScreen>();
			// While loading is shown, InitializeScreen is queued under "InitScene" to run after
			// loading. Otherwise it runs now.
			if (((Core.ControlNode)q).IsActive())
			{
				this.raceManager.QueuePostLoadingAction("InitScene", new Callbacks.Callback(this.InitializeScreen));
			}
			else
			{
				this.InitializeScreen();
			}
			// When OnFixedUpdate returns false, pending achievement data is queued: one GhostData
			// and a list. The transfer is opened only if at least one of them produced something.
			if (!this.raceManager.OnFixedUpdate())
			{
				i.GhostData r = Startup.SceneState.TickGuarded<App.Gameplay.AchievementManager>().CreateScriptProxy();
				if (r != null)
				{
					Startup.SceneState.TickGuarded<App.Gameplay.StateNetworkTransfer>().AddCommand(r);
				}
				List<i.GhostData> s = Startup.SceneState.TickGuarded<App.Gameplay.AchievementManager>().AddSingletonChild();
				if (s.Count > 0)
				{
					Startup.SceneState.TickGuarded<App.Gameplay.StateNetworkTransfer>().OnChildRemoved(s);
				}
				if ((r != null || s.Count > 0) == true)
				{
					this.PreUpdate<App.Gameplay.StateNetworkTransfer>();
				}
			}
		}
		
		/// <summary>
		/// Ignored while the menu bar canvas is hidden. Otherwise q is set to true and the Back
		/// button's path runs.
		/// </summary>
		public override void OnChildRemoved(ref bool q)
		{
			if (!this.CanvasMenuBar.IsVisible)
			{
				return;
			}
			q = true;
			this.OnOpened();
		}
		
		protected override bool GoBack()
		{
			// The current substate is read before base.GoBack runs, so the check sees the one
			// being left. Returning from AvatarOptionsMenu also calls GetDepth on the race
			// manager.
			Startup.SceneState q = this.CurrentState();
			if (base.GoBack())
			{
				this.showAds = true;
				if (q is App.AvatarOptionsMenu)
				{
					this.raceManager.GetDepth();
				}
				return true;
			}
			return false;
		}
		
		public override void Tick()
		{
			base.Tick();
			if (this.adManager.ai() != this.showAds)
			{
				this.adManager.D(this.showAds);
			}
			// The bar and countdown update only while GetNextSibling() is non-null and no substate
			// is open. The bar is shown when GetParent() is false.
			if (((Startup.SceneState)this).GetNextSibling() != null && this.CurrentState() == null)
			{
				if (this.lastBarState != this.GetParent())
				{
					bool q = !this.GetParent();
					this.lastBarState = this.GetParent();
					this.menuBar.SetBarVisible(this, q);
				}
				this.UpdateCountdown();
			}
		}
		
		protected virtual void StartDuelRequest()
		{
			this.InvokeAfterPop(new Action(this.OnStartDuelDeferred), true);
		}
		
		/// <summary>
		/// The content canvas is hidden and the button's hint dismissed first. ButtonSki is wired
		/// straight to this method but matches neither branch, so a click on it only hides the
		/// content.
		/// </summary>
		protected virtual void OnButtonClicked(Magic.Gui.Unity.Controls.Button q)
		{
			if (this.CanvasContent != null)
			{
				this.CanvasContent.IsVisible = false;
			}
			this.DismissHintFor(q);
			if (q == this.ButtonSettings)
			{
				this.ReplaceState(Startup.SceneState.TickGuarded<App.OptionsMenu>());
			}
			else if (q == this.ButtonAvatar)
			{
				this.ReplaceState(Startup.SceneState.TickGuarded<App.AvatarOptionsMenu>());
			}
		}
		
		protected void NavigateBackIfNeeded()
		{
			if (!((Core.ControlNode)Startup.SceneState.TickGuarded<App.States.LoadingScreen>()).IsActive())
			{
				Startup.SceneState.TickGuarded<App.Gameplay.CleanupScreen>().ReleaseResources();
			}
		}
		
		protected virtual bool InitializeScreen()
		{
			App.Hud.RaceManager q = Startup.SceneState.TickGuarded<App.Hud.RaceManager>();
			// Returns false without touching the UI while the world is missing or not ready.
			if (q.GetWorld() == null || !q.GetWorld().IsReady)
			{
				return false;
			}
			q.Begin();
			q.OnLoadedChanged(false);
			q.ghostManager.Commit();
			Startup.SceneState.TickGuarded<App.Hud.RaceHud>().Reset();
			XmlGameEdition r = Startup.SceneState.TickGuarded<Ads.AppSettings>().edition as XmlGameEdition;
			// The edition's DressCustomization flag picks the "avatar" or "non-avatar" variant of
			// the "StateGameRaceStartDuel" layout.
			string s = r.DressCustomization ? "avatar" : "non-avatar";
			this.ChangeActiveSubstate((Core.GuiLayout)Magic.Gui.Unity.Reader.GuiReader.A(this, "StateGameRaceStartDuel", new List<string>(new string[]
			{
				s
			})));
			this.SetupMenu();
			this.ButtonBack.IsVisible = false;
			this.ButtonStartDuel.aQm = new Action<Magic.Gui.Unity.Controls.Button>(this.OnStartDuelClicked);
			this.ButtonSurrender.aQm = new Action<Magic.Gui.Unity.Controls.Button>(this.OnSurrenderClicked);
			this.ButtonBack.aQm = new Action<Magic.Gui.Unity.Controls.Button>(this.OnBackClicked);
			this.ButtonSettings.aQm = new Action<Magic.Gui.Unity.Controls.Button>(this.OnSettingsClicked);
			// ButtonAvatar is the only button checked for null before wiring.
			if (this.ButtonAvatar != null)
			{
				this.ButtonAvatar.aQm = new Action<Magic.Gui.Unity.Controls.Button>(this.OnAvatarClicked);
			}
			this.ButtonSki.aQm = new Action<Magic.Gui.Unity.Controls.Button>(this.OnButtonClicked);
			this.LabelP1.A(q.raceSession.alR.ajP);
			this.LabelP2.A(q.raceSession.alq.ajP);
			// Friend duels show the session's duel win counts. Other race types show each player
			// entry's own count.
			if (q.GetNextSibling() == Magic.Game.Common.User.RaceType.DUEL_FRIEND)
			{
				this.LabelWinsP1.A(q.raceSession.alQ.ToString());
				this.LabelWinsP2.A(q.raceSession.alp.ToString());
			}
			else
			{
				this.LabelWinsP1.A(q.raceSession.alR.ajS.ToString());
				this.LabelWinsP2.A(q.raceSession.alq.ajS.ToString());
			}
			((Startup.SceneState)this).GetNextSibling().a();
			this.startMenuCamera = GameObject.Find("StartMenuCam");
			// With no StartMenuCam object the race camera stays where it is and OnDeactivate skips
			// the restore.
			if (this.startMenuCamera != null)
			{
				this.raceCamera = q.GetWorld().nh;
				this.cameraParent = this.raceCamera.transform.parent;
				this.raceCamera.transform.parent = this.startMenuCamera.transform;
				this.raceCamera.transform.localPosition = Vector3.zero;
				this.raceCamera.transform.localRotation = Quaternion.identity;
				this.raceCamera.transform.localScale = Vector3.one;
				TargetCameraBase t = this.raceCamera.GetComponent<TargetCameraBase>();
				// The race camera's TargetCameraBase is paused while it rides the StartMenuCam
				// animation. OnDeactivate unpauses it.
				t.Pause = true;
				this.startMenuCamera.animation.Play();
			}
			Startup.SceneState.TickGuarded<AdMobPluginManager>().A(AdMobPluginManager.AdPlacement.DuelStart, AdMobPluginManager.AdFormat.Standard);
			return true;
		}
		
		private void AskSurrender()
		{
			this.PreUpdate<App.States.ConfirmScreen>().Text.A(App2.StringTable.Translate("Duel.AskSurrender"));
		}
		
		private void StartRace()
		{
			this.EnsureRoot<App.RaceResults.RaceRacingState>();
			Startup.SceneState.TickGuarded<App.RaceResults.RaceRacingState>().SetRaceClock(this.countdownEndTime);
			App.Configuration.ResourceLoader.Z();
		}
		
		private void UpdateCountdown()
		{
			// The end time is captured once and capped at now plus raceManager.PreUpdate(). With
			// now at 100 and PreUpdate() at 30, a reported 150 becomes 130.
			if (this.countdownInitialized == false && this.raceManager.GetCountdownEndTime() > 0F)
			{
				this.countdownInitialized = true;
				this.countdownEndTime = this.raceManager.GetCountdownEndTime();
				float q = Core.Logger.i();
				if (this.countdownEndTime > q + this.raceManager.PreUpdate())
				{
					this.countdownEndTime = q + this.raceManager.PreUpdate();
				}
			}
			float r = this.countdownEndTime - Core.Logger.i();
			// Once the time has passed, DuelSetupScreen replaces this screen before a negative
			// value is drawn.
			if (r < 0F)
			{
				this.EnsureRoot<DuelSetupScreen>();
				return;
			}
			// Remaining seconds become m:ss. For example, 75.8 gives s = 1 and t = 15, shown as
			// "1:15".
			int s = (int)r / 60;
			int t = (int)(r - (float)(s * 60));
			string u = s + ":" + t.ToString("00");
			if (this.LabelCountdown != null)
			{
				this.LabelCountdown.A(u);
			}
		}
		
		private void OnStartDuelDeferred()
		{
			this.StartRace();
		}
		
		private void OnStartDuelClicked(Magic.Gui.Unity.Controls.Button q)
		{
			this.StartDuelRequest();
		}
		
		private void OnSurrenderClicked(Magic.Gui.Unity.Controls.Button q)
		{
			this.AskSurrender();
		}
		
		private void OnBackClicked(Magic.Gui.Unity.Controls.Button q)
		{
			this.OnOpened();
		}
		
		private void OnSettingsClicked(Magic.Gui.Unity.Controls.Button q)
		{
			// Settings and Avatar clicks are not handled at once. The button and screen are
			// captured, and OnButtonClicked runs later through DeferredInvoker.A.
			DuelStartScreen.PendingSettingsClick r = new DuelStartScreen.PendingSettingsClick();
			r.button = q;
			r.screen = this;
			DeferredInvoker.A(this, new Action(r.Run));
		}
		
		private void OnAvatarClicked(Magic.Gui.Unity.Controls.Button q)
		{
			DuelStartScreen.PendingAvatarClick r = new DuelStartScreen.PendingAvatarClick();
			r.button = q;
			r.screen = this;
			DeferredInvoker.A(this, new Action(r.Run));
		}
		
		/// <summary>
		/// Carries the clicked button and its screen so the deferred action can call
		/// OnButtonClicked.
		/// </summary>
		private sealed class PendingSettingsClick
		{
			public Magic.Gui.Unity.Controls.Button button;
			
			public DuelStartScreen screen;
			
			public PendingSettingsClick()
			{
			}
			
			public void Run()
			{
				this.screen.OnButtonClicked(this.button);
			}
		}
		
		private sealed class PendingAvatarClick
		{
			public Magic.Gui.Unity.Controls.Button button;
			
			public DuelStartScreen screen;
			
			public PendingAvatarClick()
			{
			}
			
			public void Run()
			{
				this.screen.OnButtonClicked(this.button);
			}
		}
	}
}
