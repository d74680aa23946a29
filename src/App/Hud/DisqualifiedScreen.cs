/*
 * Runs the screen shown when a race ends in disqualification, with a translated reason and
 * restart, replay, back and settings buttons. OnActivate loads the screen's layout, wires the
 * buttons and sets the deadline that Tick later checks. Tick keeps the ad manager in step with
 * adActive, which the activation, navigation and deactivation paths set or clear. After
 * autoCloseDelay, Tick marks the world's finish tick and pauses the race. Restart and replay are
 * deferred with InvokeAfterPop, and replay hands the focused biker's race data to the replay menu.
 */
using UnityEngine;
using App;
using App.RaceResults;
using App.States;
using App2;
using Client;
using Core;
using Startup;
using Magic.Game;
using Magic.Game.Common;
using Magic.Gui.Unity;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using Logger = Core.Logger;

namespace App.Hud
{
	public class DisqualifiedScreen : OnlineProfileSyncer
	{
		/// <summary>
		/// The value picks the suffix OnActivate appends to TextReason's full id; any value outside
		/// these three leaves the text as it was.
		/// </summary>
		public enum DisqualifiedReason
		{
			REASON_CRASH,
			REASON_TIMEOUT,
			REASON_FLAGMISSED
		}

		public Button ButtonBack;

		public Button ButtonReplay;

		public Button ButtonRestart;

		public Button ButtonSettings;

		public Text TextReason;

		private AdMobPluginManager adManager;

		/// <summary>
		/// Set by RefreshHints and cleared by Tick once the canvas has been moved down by
		/// adManager.aXc, so each refresh shifts the content at most once.
		/// </summary>
		private bool bannerOffsetPending;

		private float closeTime;

		/// <summary>
		/// Wanted state that Tick pushes to adManager through D whenever adManager.ai() differs
		/// from it; GoBack and OnActivate set it, while ReplaceState and OnDeactivate clear it.
		/// </summary>
		protected bool adActive;

		/// <summary>
		/// Added to Logger.i() in OnActivate to give closeTime, and Tick compares Logger.i()
		/// against that sum.
		/// </summary>
		protected float autoCloseDelay = 4.5f;

		protected override void ReplaceState(SceneState q)
		{
			base.ReplaceState(q);
			adActive = false;
		}

		public DisqualifiedReason reason;

		protected override void OnOpened()
		{
			// If GoBack fails, the content stays hidden and the start menu opens once the pop has
			// finished.
			if (GoBack())
			{
				CanvasContent.IsVisible = true;
			}
			else
			{
				InvokeAfterPop(ReturnToStartMenu, true);
			}
		}

		protected override void RefreshHints()
		{
			base.RefreshHints();
			bannerOffsetPending = true;
		}

		public override void OnDeactivate()
		{
			base.OnDeactivate();
			closeTime = 0f;
			adActive = false;
			SceneState.aM<RaceManager>().OnPauseChanged(false);
			SceneState.aM<AdMobPluginManager>().D(false);
			SceneState.aM<MenuBarManager>().RequestStateChange(this);
			bannerOffsetPending = false;
		}

		public override void OnActivate()
		{
			base.OnActivate();
			adManager = SceneState.aM<AdMobPluginManager>();
			adActive = true;
			adManager.D(true);
			adManager.aJ();
			((SceneState)this).ChangeActiveSubstate((GuiLayout)GuiReader.A((SceneState)this, "StateGameRaceDisqualified", null));
			SceneState.aM<MenuBarManager>().ChangeToState(this);
            SetupMenu();
			ButtonRestart.aQm = OnRestartClicked;
			ButtonReplay.aQm = OnReplayClicked;
			ButtonBack.aQm = OnBackClicked;
			// Restart is enabled or disabled here only for private tournaments, depending on
			// whether the profile has starts left at StartPosition; for other race types its state
			// is left untouched.
			if (SceneState.aM<RaceManager>().GetLoadingPhase())
			{
				ButtonRestart.SetEnabledSelf(SceneState.aM<ProfileStore>().GetCurrentProfile().StartsLeft(SceneState.aM<RaceManager>().StartPosition) > 0);
			}
			ButtonSettings.aQm = OnSettingsClicked;
			switch (reason)
			{
			case DisqualifiedReason.REASON_CRASH:
                // Each translation key is TextReason's full id followed by a reason suffix.
                TextReason.A(StringTable.Translate(TextReason.GetFullId() + ".Crash"));
				break;
			case DisqualifiedReason.REASON_FLAGMISSED:
                TextReason.A(StringTable.Translate(TextReason.GetFullId() + ".FlagMissed"));
				break;
			case DisqualifiedReason.REASON_TIMEOUT:
                TextReason.A(StringTable.Translate(TextReason.GetFullId() + ".Timeout"));
				break;
			}
            SceneState.aM<RaceHud>().HideAllHudObjects();
			// Any earlier deadline is replaced, so reactivating the screen restarts the full
			// delay.
			closeTime = Logger.i() + autoCloseDelay;
		}

		protected override bool GoBack()
		{
			if (base.GoBack())
			{
				adActive = true;
				return true;
			}
			return false;
		}

		public override void Tick()
		{
			base.Tick();
			RaceManager q;
			// The shift waits until the ad manager reports a positive aXc, so a refresh that
			// arrives early is applied on a later tick.
			if (bannerOffsetPending && adManager != null && adManager.aH() && ((SceneState)this).GetNextSibling() != null && adManager.aXc > 0)
			{
				Magic.Gui.Unity.Controls.Canvas content = CanvasContent;
				Rect r = CanvasContent.GetBounds();
				content.SetY(r.y + adManager.aXc);
				bannerOffsetPending = false;
			}
			if (adManager != null && adManager.ai() != adActive)
			{
				adManager.D(adActive);
			}
			q = SceneState.aM<RaceManager>();
			// Once the deadline has passed and AddSingletonChild() is false, this runs again on
			// every tick; OnDeactivate calls OnPauseChanged(false) to undo the pause.
			if (!q.AddSingletonChild() && Logger.i() > closeTime)
			{
				q.GetWorld().MarkFinishTick();
				q.OnPauseChanged(true);
			}
		}

		protected virtual void OnButtonPressed(Button q)
		{
			// The content is hidden for any button routed here, but only the settings button also
			// replaces the state, and that replacement clears adActive.
			CanvasContent.IsVisible = false;
			if (q == ButtonSettings)
			{
				ReplaceState(SceneState.aM<OptionsMenu>());
			}
		}

		private void OpenRaceMenu(bool q)
		{
			if (q)
			{
				// For a replay, the focused biker's race data and the ghost manager's leader rank
				// are copied into the replay start menu before it is opened.
				RaceManager r = SceneState.aM<RaceManager>();
				r.GetWorld().MarkFinishTick();
				RaceReplayStartMenu s = SceneState.aM<RaceReplayStartMenu>();
				s.SelectedTrack = r.GetWorld().FocusBiker.GetRaceData();
				s.RaceSetup = r.ghostManager.LeaderRank;
				al<RaceReplayStartMenu>();
			}
			else
			{
                al<RaceStartMenu>();
			}
		}

		private void RestartRace()
		{
            al<RaceRouter>();
		}

		private void ReturnToStartMenu()
		{
			OpenRaceMenu(false);
		}

		private void OnRestartClicked(Button q)
		{
			// Restart and replay run only after the pop completes, in the same way as the fallback
			// in OnOpened.
			InvokeAfterPop(ConfirmRestart, true);
		}

		private void OnReplayClicked(Button q)
		{
			InvokeAfterPop(ConfirmReplay, true);
		}

		private void OnBackClicked(Button q)
		{
			OnOpened();
		}

		private void OnSettingsClicked(Button q)
		{
			OnButtonPressed(q);
		}

		private void ConfirmRestart()
		{
			RestartRace();
		}

		private void ConfirmReplay()
		{
			OpenRaceMenu(true);
		}
	}
}
