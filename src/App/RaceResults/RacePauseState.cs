/*
 * Runs the pause menu shown over a race. On activation it loads the StateGameRacePaused layout
 * with a duel or default parameter, marks the race manager as paused, wires the buttons and places
 * RaceOverlayState just before itself in its parent. Substates such as the options menu open
 * through ReplaceState and close through GoBack; both swap the surrender and back buttons and
 * toggle showAds, which Tick hands to the ad manager. Most button actions are deferred through
 * InvokeAfterPop. The answer to a surrender or replay question arrives in OnChildRemoved when the
 * ConfirmScreen is removed.
 */
using System.Collections.Generic;
using Magic.Game.Common.User;
using Magic.Gui.Unity.Controls;

namespace App.RaceResults
{
    public class RacePauseState : global::App.OnlineProfileSyncer
    {
        public Magic.Gui.Unity.Controls.Button ButtonBack;
        public Magic.Gui.Unity.Controls.Button ButtonReplay;
        [global::Core.Platform(new MagicPlatform[] { })]
        public Magic.Gui.Unity.Controls.Button ButtonRestart;
        public Magic.Gui.Unity.Controls.Button ButtonSettings;
        [global::Core.Platform(new MagicPlatform[] { })]
        public Magic.Gui.Unity.Controls.Button ButtonSurrender;
        public Magic.Gui.Unity.Controls.Button ButtonHome;

        private AdMobPluginManager AdmobPluginManager;

        /// <summary>
        /// True when the pending ConfirmScreen asked about a replay, false when it asked about
        /// surrender; it is read when the answer arrives.
        /// </summary>
        private bool askReplay;
        /// <summary>
        /// Reset on activation and set by ResumeRace; OnDeactivate passes it to
        /// RaceManager.OnPauseChanged.
        /// </summary>
        private bool resumeRequested;

        private global::App.Hud.RaceManager raceManager;
        
        /// <summary>
        /// Set on activation and after a successful GoBack, and cleared when a substate replaces
        /// the menu and on deactivation. Tick applies it to the ad manager.
        /// </summary>
        private bool showAds;

        /// <summary>
        /// While a substate is current, the surrender button is hidden and the back button shown,
        /// so Back can close the substate.
        /// </summary>
        protected override void ReplaceState(global::Startup.SceneState q)
        {
            base.ReplaceState(q);
            showAds = false;
            if (!(CurrentState() == null))
            {
                if (ButtonSurrender != null)
                {
                    ButtonSurrender.IsVisible = false;
                    ButtonBack.IsVisible = true;
                }
            }
        }
        
        /// <summary>
        /// Back button handler. If GoBack closes a substate, the overlay canvas and the surrender
        /// button come back. Otherwise the restart hint for ButtonBack is dismissed, and sending
        /// the parent to RaceStartMenu is deferred through InvokeAfterPop.
        /// </summary>
        protected override void OnOpened()
        {
            if (GoBack())
            {
                TickGuarded<RaceOverlayState>().SetCanvasVisible();
                if (ButtonSurrender != null)
                {
                    ButtonSurrender.IsVisible = true;
                    ButtonBack.IsVisible = false;
                }
            }
            else
            {
                DismissHintFor(ButtonBack);
                InvokeAfterPop(HandleOperationSucceeded, true);
            }
        }

        public override void OnChildRemoved(global::Core.ControlNode q)
        {
            base.OnChildRemoved(q);

            // A cancelled ConfirmScreen does nothing. A confirmed one sends the parent to
            // DuelSetupScreen for either question; only the replay question also flags
            // DuelResultScreen for refresh.
            if (q is global::App.States.ConfirmScreen)
            {
                var alertBox = q as global::App.States.ConfirmScreen;
                if (alertBox.IsConfirmed())
                {
                    // Answer positive.
                    if (askReplay)
                    {
                        TickGuarded<global::App.Achievements.DuelResultScreen>().needsRefresh = true;
                        var fN = ((Core.ControlNode)this).GetParent() as global::Startup.SceneState;
                        fN.EnsureRoot<global::App.Achievements.DuelSetupScreen>();
                    }
                    else
                    {
                        var fN = ((Core.ControlNode)this).GetParent() as global::Startup.SceneState;
                        fN.EnsureRoot<global::App.Achievements.DuelSetupScreen>();
                    }
                }
            }
        }

        /// <summary>
        /// RequestStateChange(this) pairs with ChangeToState(this) in OnActivate, and the ad
        /// manager reference taken in OnActivate is dropped here.
        /// </summary>
        public override void OnDeactivate()
        {
            base.OnDeactivate();
            TickGuarded<global::App.Hud.RaceManager>().OnPauseChanged(resumeRequested);
			TickGuarded<global::Client.MenuBarManager> ().RequestStateChange( this );
            showAds = false;
            AdmobPluginManager.D(false);
            AdmobPluginManager = null;
        }

        protected virtual void OnSettingsPressed(Button button)
        {
            // The overlay canvas is hidden for any caller, but the options menu opens only when
            // the sender is ButtonSettings.
            TickGuarded<RaceOverlayState>().SetCanvasVisible(false);
            if ((object)button == ButtonSettings)
            {
                ReplaceState(TickGuarded<global::App.OptionsMenu>());
            }
        }

        public override void OnActivate()
        {
            // Cleared before base.OnActivate so that a resume recorded during an earlier pause
            // does not carry over.
            resumeRequested = false;
            base.OnActivate();
			TickGuarded<global::Client.MenuBarManager> ().ChangeToState( this );
            // The list passed with the layout name holds duel or default, depending on IsDuel.
            var ps = new List<string> { TickGuarded<global::App.Hud.RaceManager>().IsDuel() ? "duel" : "default" };
            ChangeActiveSubstate(Magic.Gui.Unity.Reader.GuiReader.A(this, "StateGameRacePaused", ps) as global::Core.GuiLayout);
            SetupMenu();
            raceManager = TickGuarded<global::App.Hud.RaceManager>();
            raceManager.OnPauseChanged(true);
            if (ButtonRestart != null)
            {
                ButtonRestart.aQm = HandleRestartButtonClick;
                // Restart's enabled state is set only when GetLoadingPhase is true; it is then
                // enabled while the current profile has more than zero starts left for
                // StartPosition.
                if (raceManager.GetLoadingPhase())
                {
                    ButtonRestart.SetEnabledSelf(TickGuarded<global::App.States.ProfileStore>().GetCurrentProfile().StartsLeft(raceManager.StartPosition) > 0);
                }
            }
            // When the layout has a surrender button, it takes the back button's place while no
            // substate is open.
            if (ButtonSurrender != null)
            {
                ButtonSurrender.aQm = HandleSurrenderButtonClick;
                ButtonBack.IsVisible = false;
                ButtonSurrender.IsVisible = true;
            }
            ButtonBack.aQm = HandleBackButtonClick;
            ButtonReplay.aQm = HandleReplayButtonClick;
            ButtonSettings.aQm = HandleButtonSettingsClick;

            // Counts telemetry press events with a positive Value; for example, values 0, 2 and 0
            // give a count of 1.
            var fasterGhostsCount = 0; 
            for (var i = 0; i < raceManager.GetWorld().ni.GetRaceData().Telemetry.PressEventCount(); ++i)
            {
                if (raceManager.GetWorld().ni.GetRaceData().Telemetry.GetPressEvent(i).Value > 0)
                {
                    fasterGhostsCount++;
                }
            }

            // Replay needs at least one such event, a positive curve factor and an active race.
            var ghostframesAvailable = fasterGhostsCount > 0 && raceManager.GetWorld().ni.GetCurveFactor() > 0;

            ButtonReplay.SetEnabledSelf(ghostframesAvailable && raceManager.GetWorld().IsRaceActive);

            ButtonHome.aQm = HandleHomeButtonClick;

            ((Core.ControlNode)this).GetParent().InsertChildBefore(TickGuarded<RaceOverlayState>(), this);

            AdmobPluginManager = TickGuarded<AdMobPluginManager>();
            showAds = true;
            AdmobPluginManager.D(true);
            AdmobPluginManager.aJ();
        }

        private void OpenResumeScreen()
        {
            EnsureRoot<RaceResumeScreen>();
        }

        /// <summary>
        /// Acts only while the menu bar canvas is visible. It sets back to true to mark the request
        /// handled, then closes an open substate or, when none is open, resumes the race.
        /// </summary>
        public override void OnChildRemoved(ref bool back)
        {
            if (!CanvasMenuBar.IsVisible)
            {
                return;
            }

            back = true;
            if (GoBack())
            {
                TickGuarded<RaceOverlayState>().SetCanvasVisible();
            }
            else
            {
                ResumeRace();
            }
        }

        /// <summary>
        /// Ads are turned back on whenever a substate was actually closed.
        /// </summary>
        protected override bool GoBack()
        {
            if (base.GoBack())
            {
                showAds = true;
                return true;
            }
            return false;
        }

        /// <summary>
        /// D is called only when ai() differs from showAds, so the call is not repeated every
        /// frame.
        /// </summary>
        public override void Tick()
        {
            base.Tick();

            if (AdmobPluginManager.ai() != showAds)
            {
                AdmobPluginManager.D(showAds);
            }
        }

        private void HandleSurrenderButtonClick(Button b)
        {
            HandleSurrenderButtonClick();
        }

        private void HandleRestartButtonClick(Button b)
        {
            HandleRestartClick();
        }

        private void HandleBackButtonClick(Button b)
        {
            OnOpened();
        }

        private void HandleReplayButtonClick(Button b)
        {
            HandleReplayButtonClick();
        }

        private void HandleButtonSettingsClick(Button b)
        {
            OnSettingsPressed(b);
        }

        /// <summary>
        /// Removes the overlay, closes any substate and records the resume for OnDeactivate, then
        /// defers opening RaceResumeScreen through InvokeAfterPop.
        /// </summary>
        public void ResumeRace()
        {
            ((Core.ControlNode)this).GetParent().RemoveChild(TickGuarded<RaceOverlayState>());
            GoBack();
            resumeRequested = true;
            InvokeAfterPop(OpenResumeScreen, true);
        }

        /// <summary>
        /// Opens the ConfirmScreen with the surrender question and hides its background image when
        /// there is one.
        /// </summary>
        private void HandleSurrenderButtonClick()
        {
            askReplay = false;
            PreUpdate<global::App.States.ConfirmScreen>().Text.A(global::App2.StringTable.Translate("Duel.AskSurrender"));

            if (TickGuarded<global::App.States.ConfirmScreen>().ImageBackground != null)
                TickGuarded<global::App.States.ConfirmScreen>().ImageBackground.IsVisible = false;
        }

        private void HandleReplayButtonClick()
        {
            // A duel that fails CreateScriptProxy, the check RaceRacingState uses to pick the
            // replay event name, is asked for confirmation first. Every other case opens the
            // replay directly, deferred through InvokeAfterPop.
            if (raceManager.IsDuel() && !raceManager.CreateScriptProxy())
            {
                askReplay = true;
                PreUpdate<global::App.States.ConfirmScreen>().Text.A(global::App2.StringTable.Translate("Duel.AskReplay"));
                
                if (TickGuarded<global::App.States.ConfirmScreen>().ImageBackground != null)
                    TickGuarded<global::App.States.ConfirmScreen>().ImageBackground.IsVisible = false;
            }
            else
            {
                InvokeAfterPop(OpenReplay, true);
            }
        }

        private void HandleHomeButtonClick(Button b)
        {
            InvokeAfterPop(GoHome, true);
        }
        /// <summary>
        /// Resources are released only when no LoadingScreen is active.
        /// </summary>
        private void GoHome()
        {
            if (!TickGuarded<global::App.States.LoadingScreen>().IsActive())
                TickGuarded<global::App.Gameplay.CleanupScreen>().ReleaseResources();
        }
        private void HandleRestartClick()
        {
            InvokeAfterPop(GoToRestart, true);
        }
        /// <summary>
        /// Does nothing when the parent is not a SceneState. Otherwise it dismisses the restart
        /// hint and sends the parent to RaceRouter.
        /// </summary>
        private void GoToRestart()
        {
            var s = ((Core.ControlNode)this).GetParent() as global::Startup.SceneState;
            if (s != null)
            {
                DismissHintFor(ButtonRestart);
                s.EnsureRoot<RaceRouter>();
            }
        }

        private void HandleOperationSucceeded()
        {
            var s = ((Core.ControlNode)this).GetParent() as global::Startup.SceneState;
            if (s != null)
            {
                s.EnsureRoot<RaceStartMenu>();
            }
        }

        /// <summary>
        /// Marks the finish tick before it hands the race data and the ghost manager's LeaderRank
        /// to RaceReplayStartMenu, then sends the parent there.
        /// </summary>
        private void OpenReplay()
        {
            var s = ((Core.ControlNode)this).GetParent() as global::Startup.SceneState;
            if (s != null)
            {
                var trackDirector = TickGuarded<global::App.Hud.RaceManager>();
                trackDirector.GetWorld().MarkFinishTick();
                var replayMenu = TickGuarded<RaceReplayStartMenu>();
                replayMenu.SelectedTrack = trackDirector.GetWorld().ni.GetRaceData();
                replayMenu.RaceSetup = trackDirector.ghostManager.LeaderRank;
                s.EnsureRoot<RaceReplayStartMenu>();
            }
        }
    }
}
