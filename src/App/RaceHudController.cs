/*
 * Builds and lays out the race HUD panels and the active on-screen control. ConfigureHud creates
 * the named panels, and Initialize maps them onto the base class's panel slots, so the slots are
 * set only if ConfigureHud ran first. OnFinish scales everything from the reference size to the
 * screen, and runs again whenever UpdateFrame sees the screen size change. HandleRivalEvent swaps
 * activeControl between a replay speed panel and a ControlSchemeInput, and GetInputAction turns
 * taps and replay speed requests into a HudInputAction. The text overrides route the base class's
 * strings to particular panels.
 */
using App.Hud;
using Startup;

using UnityEngine;
using App.Achievements;

namespace App
{	
	public class RaceHudController : RaceHud
	{		
		/// <summary>
		/// Looked up by name in ConfigureHud. OnFinish sets its orthographic size to half the
		/// screen height, which gives one world unit per pixel.
		/// </summary>
		private Camera hudCamera;
		protected HudLayer activeControl;
		private GhostHudElement hudGhost;
		private HudPanel hudGhostTime;
		private HudPanel hudTimeAttack;
		private HudPanel hudFps;
		private HudPanel hudHealth;
		private HudPanel hudLaps;
		private HudPanel hudOnlineTime;
		private HudPanel hudPlayer;
		private HudPanel hudPlayerTime;
		private HudPanel hudReplay;
		
		private HudPanel hudSpeed;
		private HudPanel hudReplaySpeed;
		private HudPanel hudStarSplinter;
		/// <summary>
		/// Covers the right half of the screen and the band from 80% to 100% of its height. On
		/// 1280x720 that is a rect at (640, 576) sized 640x144.
		/// </summary>
		private Rect replayTapArea;
		/// <summary>
		/// Size last seen by ScreenSizeChanged. It starts at zero, so the first check against a
		/// non-zero screen reports a change.
		/// </summary>
		private Vector2 lastScreenSize;
		/// <summary>
		/// Created together with each ReplayControlPanel in HandleRivalEvent, and polled by
		/// GetInputAction.
		/// </summary>
		private ReplaySpeedControl replaySpeedControl;
		/// <summary>
		/// Screen size divided by the reference size, set in OnFinish. Every panel's Layout and
		/// activeControl.OnTick receive these factors.
		/// </summary>
		private float scaleX;
		private float scaleY;
		
		public RaceHudController () : 
			base()
		{
		}
		

		public HudLayer ActiveControl()
		{
			return activeControl;
		}

		public ReplayControlPanel ActiveReplayControl()
		{
			return (activeControl) as ReplayControlPanel;
		}
		
		/// <summary>
		/// The old control is reset before being replaced. A replay (RaceManager.aK() true) or a
		/// null scheme gets a ReplayControlPanel. Otherwise the scheme's Label selects a
		/// ControlSchemeInput, and a label outside the four names leaves the old, reset control in
		/// place. The chosen control is laid out at the current scale and hidden unless aK() is
		/// true.
		/// </summary>
		public override void HandleRivalEvent(TouchDriveInput q)
		{			
			base.HandleRivalEvent(q);
			RaceManager raceManager = SceneState.aM<RaceManager>();
			if (activeControl!=null) {
				activeControl.Reset();
			}
			if (raceManager.aK() || q==null) {				
				Core.Logger.A(LogCat.HUD, "creating replay control");
				replaySpeedControl = new ReplaySpeedControl("Replay");
				activeControl = new ReplayControlPanel(replaySpeedControl);
			} else {
				Core.Logger.A(LogCat.HUD, "creating live control");
				switch (q.Label) {
				case "ControlsA":
					activeControl = new ControlSchemeInput(q);
					break;
				case "ControlsAM":
					activeControl = new ControlSchemeInput(q);
					break;
				case "ControlsB":
					activeControl = new ControlSchemeInput(q);
					break;
				case "ControlsBM":
					activeControl = new ControlSchemeInput(q);
					break;
				}
			}
			if (activeControl!=null) {
				activeControl.OnTick(scaleX, scaleY);
				if (!raceManager.aK()) {
					activeControl.SetVisible(false);
				}
			}
		}
		
		/// <summary>
		/// Drops panel references and zeroes the scale before the base cleanup runs.
		/// </summary>
		public override void ClearReferences()
		{
			scaleX = 0;
			scaleY = 0;
			hudSpeed = null;
			hudLaps = null;
			hudPlayer = null;
			hudGhost = null;
			hudOnlineTime = null;
			hudReplay = null;
			hudReplaySpeed = null;
			hudHealth = null;
			hudStarSplinter = null;
			hudFps = null;
			base.ClearReferences();
		}
		
		/// <summary>
		/// Clears activeControl, then points the base slots at the panels, for example lapPanel at
		/// hudLaps, progressPanel at hudHealth and positionPanel at hudStarSplinter.
		/// </summary>
		public override void Initialize()
		{
			base.Initialize();
			activeControl = null;
		  currentTimePanel = hudPlayer;
		  ghostTimeLabel = hudGhost;
		  ghostSplitLabel = hudGhostTime;
		  distancePanel = hudTimeAttack;
		  timeHeaderPanel = hudPlayerTime;
		  speedPanel = hudSpeed;
		  timerPanel = hudOnlineTime;
		  lapPanel = hudLaps;
		  positionPanel = hudStarSplinter;
		  progressPanel = hudHealth;
		}
		
		public override void ConfigureHud()
		{
			hudSpeed = new HudPanel("HudSpeed");
			hudPlayer = new HudPanel("HudPlayer");
			hudGhost = new GhostHudElement("HudGhost");
			hudPlayerTime = new HudPanel("HudPlayerTime");
			hudGhostTime = new HudPanel("HudGhostTime");
			hudTimeAttack = new HudPanel("HudTimeAttack");
			hudOnlineTime = new HudPanel("HudOnlineTime");
			hudReplay = new HudPanel("HudReplay");
			hudReplaySpeed = new HudPanel("HudReplaySpeed");
			hudLaps = new HudPanel("HudLaps");
			// GameObject.Find returns null when no active HudCamera object exists, and the
			// GetComponent call would then throw.
			hudCamera = GameObject.Find("HudCamera").GetComponent<Camera>();
			hudStarSplinter = new HudPanel("HudStarSplinter");
			hudHealth = new HudPanel("HudHealth");
			hudFps = new HudPanel("GUIFps");
		}

		public override void OnActivate()
		{
			base.OnActivate();
			// The controls start hidden unless hudManager.aK() is true.
			if (hudManager.aK()==false) {
				this.SetControlsVisible(false);
			}
		}
		
		/// <summary>
		/// Scale is screen size over reference size, so 1920x1080 over 960x540 gives 2 and 2. The
		/// tap area, the camera size and every panel are then redone, and activeControl is laid out
		/// again.
		/// </summary>
		public override void OnFinish()
		{
			float l = (float)Screen.width / (float)ReferenceWidth;
			float m = (float)Screen.height / (float)ReferenceHeight;
			Core.Logger.A(LogCat.HUD, "Scale: " + l + " " + m);
			scaleX = l;
			scaleY = m;
			replayTapArea = new Rect((float)Screen.width*0.5f, (float)Screen.height*0.8f, (float)Screen.width*0.5f, (float)Screen.height*0.2f);
			hudCamera.orthographicSize = (float)Screen.height*0.5f;
			hudPlayer.Layout(scaleX, scaleY);
			hudGhost.Layout(scaleX, scaleY);
			hudSpeed.Layout(scaleX, scaleY);
			hudOnlineTime.Layout(scaleX, scaleY);
			hudReplay.Layout(scaleX, scaleY);
			hudLaps.Layout(scaleX, scaleY);
			hudStarSplinter.Layout(scaleX, scaleY);
			hudHealth.Layout(scaleX, scaleY);
			hudReplaySpeed.Layout(scaleX, scaleY);
			hudFps.Layout(scaleX, scaleY);
			hudPlayerTime.Layout(scaleX, scaleY);
			hudGhostTime.Layout(scaleX, scaleY);
			hudTimeAttack.Layout(scaleX, scaleY);			
			if (activeControl != null) {
				activeControl.OnTick(scaleX, scaleY);
			}
			if (Application.isEditor) {
				OnEditorUpdate();
			}
		}
		
		protected override void SetLabel(string q, bool r)
		{
			TextMesh TextMesh = hudGhost.Text;
			if (TextMesh!=null) {
				TextMesh.text = ghostName;
			}
			TextMesh = hudGhostTime.Text;
			if (TextMesh!=null) {
				TextMesh.text = q;
			}
		}
		
		protected override void SetGhostNameText(string q)
		{
			TextMesh l = hudGhostTime.Text;
			// This check uses Unity's object truth test, which is false for null and for destroyed
			// objects.
			if (l) {
				l.text = q;
			}
		}
		
		protected override void SetProgressText(string q)
		{
			hudHealth.Text.text = q;
		}
		
		/// <summary>
		/// Skipped while speedPanel is inactive. Otherwise the time is appended after a newline to
		/// whatever hudSpeed shows, below the text set by SetSpeedText.
		/// </summary>
		protected override void SetRaceTimeText(string q)
		{
			if (speedPanel.GetActive()==false) {
				return;
			}
			TextMesh Text = hudSpeed.Text;
			Text.text = Text.text + "\n" + q;
		}
		
		protected override void SetSpeedText(string q)
		{
			hudSpeed.Text.text = q;
		}
		
		protected override void SetLapText(string q)
		{
			hudLaps.Text.text = q;
		}
		
		/// <summary>
		/// Setting a bonus text also switches the time-attack panel on.
		/// </summary>
		protected override void SetBonusText(string q)
		{
			hudTimeAttack.Text.text = q;
			hudTimeAttack.SetActive(true);
		}
		
		protected override void updateHudRaceTime(string q, bool r)
		{
			TextMesh l = hudPlayer.Text;
			if (l==null) {
				return;
			}
			// The player's name is written only when the HUD state is not RACING.
			bool f = currentState!=HudState.RACING;
			if (f) {
				l.text = playerName;
			}
			hudPlayerTime.Text.text = q;
		}
		
		public override void SetStatusText(string q)
		{
			hudReplaySpeed.SetActive(true);
			hudReplaySpeed.Text.text = q;
		}
		
		protected override void SetPositionText(string q)
		{
			hudStarSplinter.Text.text = q;
		}
		
		protected override void SetTimerText(string q)
		{
			TextMesh l = hudOnlineTime.Text;
			if (l) {
				l.text = q;
			}
		}
		
		/// <summary>
		/// The replay label is shown only when aK() is true, and the ghost indicator returns to its
		/// neutral background.
		/// </summary>
		protected override void EnterBeforeStarting()
		{
			base.EnterBeforeStarting();
			bool l = SceneState.aM<RaceManager>().aK();
			hudReplay.SetActive(l);
			hudGhost.GetActive();
		}
		
		/// <summary>
		/// The ghost indicator switches to red or green from IsAheadOf, and only when a ghost lap
		/// exists.
		/// </summary>
		protected override void ShowCheckpointDelta(int q, int r)
		{
			base.ShowCheckpointDelta(q, r);
			if (ghostLap!=null) {
				hudGhost.SetActive(this.IsAheadOf(q, r));
			}
		}
		
		protected override void EnterFinished()
		{
			base.EnterFinished();
			bool l = ghostLap!=null;
			if (l) {
				// At the finish, the player's total checkpoints are compared with the ghost lap's.
				hudGhost.SetActive(this.IsAheadOf(session.B().CheckpointTotal, ghostLap.CheckpointTotal));
			}
		}
		
		protected override void EnterFocus()
		{
			base.EnterFocus();
			hudGhost.GetActive();
		}
		
		protected override void ShowCheckpoint(int q)
		{
			base.ShowCheckpoint(q);
			hudGhost.GetActive();
		}
		
		protected override void EnterRacing()
		{
			base.EnterRacing();
			hudGhost.GetActive();
		}
		
		protected override void EnterStarting()
		{
			base.EnterStarting();
			hudGhost.GetActive();
		}
		
		/// <summary>
		/// Nothing more happens while inactive. A screen size change redoes the layout before the
		/// control's Update runs.
		/// </summary>
		protected override void UpdateFrame()
		{
			base.UpdateFrame();
			if (isActive==false) {
				return;
			}
			if (ScreenSizeChanged()) {
				this.OnFinish();
			}
			if (activeControl!=null) {
				activeControl.Update();
			}
		}
		
		/// <summary>
		/// Only when hudManager.AddSingletonChild() is false: a left click inside the tap area
		/// gives Tap first. Otherwise, in a replay with a speed control, the control is polled, and
		/// Faster takes precedence over Slower. Every other case gives None.
		/// </summary>
		public HudInputAction GetInputAction()
		{
			if (hudManager.AddSingletonChild()==false) {
				if (Input.GetMouseButtonDown(0) && replayTapArea.Contains(App2.GameRoot.MousePosition())) {
					return HudInputAction.Tap;
				} else {
					if (hudManager.aK() && replaySpeedControl!=null) {
						replaySpeedControl.Update();
						if (replaySpeedControl.fasterRequested) {
							return HudInputAction.Faster;
						} else if (replaySpeedControl.slowerRequested) {
							return HudInputAction.Slower;
						}
					}
				}
			}
			return HudInputAction.None;
		}
		
		public void SetControlsVisible(bool q = true)
		{
			if (activeControl!=null) {
				activeControl.SetVisible(q);
			}
		}
		
		public void OnEditorUpdate()
		{
		}
		
		/// <summary>
		/// Returns true once per change and stores the new size, so later calls return false until
		/// the size changes again. The height is read from ScreenManager.ResetSubstate().
		/// </summary>
		private bool ScreenSizeChanged()
		{
			if (lastScreenSize.x!=ScreenManager.ScreenWidth() || lastScreenSize.y!=ScreenManager.ResetSubstate()) {
				lastScreenSize.x = ScreenManager.ScreenWidth();
				lastScreenSize.y = ScreenManager.ResetSubstate();
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Ghost indicator built from three children found by name: a neutral background, a red
		/// state and a green state. The children are looked up only when panelObject is set, and
		/// the indicator starts with just the background showing.
		/// </summary>
		public class GhostHudElement : HudPanel
		{
			
			private GameObject ghostBackground;
			private GameObject ghostRed;
			private GameObject ghostGreen;
			public GhostHudElement (string q) : 
				base(q)
			{
				if (panelObject!=null) {
					for (int r=0; r<panelObject.transform.childCount; r++) {
						GameObject s = panelObject.transform.GetChild(r).gameObject;
						if (s.name == "HudGhostBg") {
							ghostBackground = s;
							ghostBackground.SetActive(true);
						} else if (s.name == "HudGhostGreen") {
							ghostGreen = s;
							ghostGreen.SetActive(false);
						} else if (s.name == "HudGhostRed") {
							ghostRed = s;
							ghostRed.SetActive(false);
						}
					}
				}
			}
			
			/// <summary>
			/// Hides the background and shows red when q is true, green when it is false.
			/// </summary>
			public void SetActive(bool q)
			{
				ghostBackground.SetActive(false);
				ghostRed.SetActive(q);
				ghostGreen.SetActive(!q);
			}
			
			/// <summary>
			/// Returns to the neutral look, with the background on and both colours off.
			/// </summary>
			public void GetActive()
			{
				ghostBackground.SetActive(true);
				ghostRed.SetActive(false);
				ghostGreen.SetActive(false);
			}
			
		}
		
		public enum HudInputAction
		{
			None,
			Tap,
			Faster,
			Slower
		}
	}
	
}
