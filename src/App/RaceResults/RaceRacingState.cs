/*
 * Runs a live race or a replay from activation to deactivation. OnActivate logs start analytics,
 * configures the race through OnConfigure, caps the starting time limit, may load a training
 * ghost, sets ghost visibility, rebuilds the world and attaches the car camera to an animated
 * StartCam. Each Tick waits for start input, which replays skip. It then drains race events,
 * enforces the starting time limit, counts down to a finish once the event source stops, and
 * switches between track music and ambient sound. OnDeactivate submits the result, logs the finish
 * with its reason and clears the per-race fields.
 */
using System;
using System.Collections.Generic;
using Magic.Game.Common.User;
using UnityEngine;

namespace App.RaceResults
{
    public class RaceRacingState : global::Startup.SceneState
    {
        /// <summary>
        /// Cleared on deactivation. While it is true during a replay, the replay ghost is not
        /// shown.
        /// </summary>
        public bool ReplayPlaying;
        protected XmlGameUserConfig UserConfig;
        private GameObject CarStartCam;
        protected GameObject SceneRootObject;
        /// <summary>
        /// Set once the start input reads as not pressed after activation, so input already held
        /// when the state opens cannot start the race.
        /// </summary>
        private bool startInputReleased;
        protected bool IsPaused;
        /// <summary>
        /// Starts at 0 and is decremented only after EventQueue reports IsStopped; at 0 or below
        /// the race finishes. Unless something raises it first, the finish comes on the first tick
        /// after the stop.
        /// </summary>
        protected float countdownTimer;
        private HUDFPSTextMesh fpsText;
        protected global::App.Hud.RaceHud Hud;
        protected global::App.Achievements.BikerController EventQueue;
        /// <summary>
        /// The level Order and the 1-based track index joined by a dash, shown in the debug text.
        /// For example, Order 3 with the track at index 1 gives 3-2, and a missing track gives 3-0
        /// because FindIndex returns -1.
        /// </summary>
        private string trackOrder;
        protected global::App.Hud.RaceManager Session;
        
        private Transform startCamParent;
        protected int SpeedIndex;
        protected List<float> SpeedMultipliers;
        private GameObject startCam;

        /// <summary>
        /// Upper bound for the starting time checked in HandleStartingTimeLimit; set in OnActivate
        /// and exposed through GetRaceClock and SetRaceClock.
        /// </summary>
        private float StartingTimeLimit;

        private const string RacingEventStartName = "race";
        private const string RacingEventFinishName = "race_finished";
        private const string ReplayRacingEventStartName = "replay";

        private const string EconomyRacingEventStartName = "race_eco";
        /// <summary>
        /// Null while racing, then set to finished, crashed, timeout or flagmissed. The finish log
        /// reports cancelled when it is null or empty, and SubmitRaceResult counts the race as
        /// finished only for finished.
        /// </summary>
        private string TimeoutReason;

        public float GetRaceClock()
        {
            return StartingTimeLimit;
        }

        public void SetRaceClock(float value)
        {
            StartingTimeLimit = value;
        }

        /// <summary>
        /// Returns the current playback multiplier, for example 1 right after InitSpeeds.
        /// </summary>
        protected float GetLoadingPhase()
        {
            return SpeedMultipliers[SpeedIndex];
        }

        public override void OnChildRemoved(global::Core.ControlNode TraversalWaypoint)
        {
            base.OnChildRemoved(TraversalWaypoint);

            // Counterpart of ReturnToPause: when the resume screen closes on a non-mobile
            // platform, the cursor is hidden again.
            if (TraversalWaypoint is RaceResumeScreen && global::Core.Logger.I() != MagicPlatform.MOBILE)
            {
                Screen.showCursor = false;
            }
        }

        public override void OnDeactivate()
        {
            base.OnDeactivate();

            // Submitted first, while Session, EventQueue and TimeoutReason still hold this race's
            // values; they are cleared below.
            SubmitRaceResult();

            // Replays report the replay event name and skip the finish log.
            var racingEventName = Session.CreateScriptProxy()
                                      ? ReplayRacingEventStartName
                                      : RacingEventStartName;

            global::Startup.SceneState.ReportStateEvent(racingEventName);

            if (!Session.CreateScriptProxy())
            {

                var settings = UserConfig.GetTrackingParameters();

                var config = (XmlGameUserConfig) TickGuarded<global::App.Gameplay.UserConfigStore>().GetConfig();

                string country = TickGuarded<global::App.States.CountryCheckState>().CountryCode;
                settings.Add("country", country);
                settings.Add("racetimetotal", "" + config.TotalRaceTime);
                settings.Add("racetimesession", "" + TickGuarded<Game>().SessionRaceTime);
                // A race left without Disqualify or FinishRace has no reason and is logged as
                // cancelled.
                settings.Add("reason", string.IsNullOrEmpty(TimeoutReason) ? "cancelled" : TimeoutReason);
                if (TickGuarded<global::App.HealthEconomy>().IsActive())
                {
                    settings.Add("armorlevel", "" + TickGuarded<global::App.HealthEconomy>().ArmorLevel());
                }
                global::Startup.SceneState.LogStateMessage(RacingEventFinishName, settings);
            }

            ReplayPlaying = false;
            countdownTimer = 0;
            TimeoutReason = null;
            EventQueue = null;
            // Returns the car camera to its original parent if the start animation was still
            // running.
            GetDepth();
            Session = null;
        }

        public override void OnActivate()
        {
            base.OnActivate();

            startInputReleased = false;

            // Playback speed resets to 1x on every activation.
            InitSpeeds();

            UserConfig = (XmlGameUserConfig)TickGuarded<global::App.Gameplay.UserConfigStore>().GetConfig();
            Session = TickGuarded<global::App.Hud.RaceManager>();
            Hud = TickGuarded<global::App.Hud.RaceHud>();
            countdownTimer = 0f;

            var settings = UserConfig.GetTrackingParameters();
            var config = (XmlGameUserConfig)TickGuarded<global::App.Gameplay.UserConfigStore>().GetConfig();
            
            string country = TickGuarded<global::App.States.CountryCheckState>().CountryCode;
            settings.Add("country", country);
            settings.Add("player", TickGuarded<global::App.States.ProfileStore>().GetCurrentProfile().Player.Nickname);
            settings.Add("racetimetotal", "" + config.TotalRaceTime);
            settings.Add("racetimesession", "" + TickGuarded<Game>().SessionRaceTime);

            var racingEventName = Session.CreateScriptProxy()
                                      ? ReplayRacingEventStartName
                                      : RacingEventStartName;
            global::Startup.SceneState.LogStateWarning(racingEventName, settings);

            // The economy event is built from a fresh dictionary and is logged only for non-replay
            // races while the health economy is active.
            if (!Session.CreateScriptProxy() && TickGuarded<global::App.HealthEconomy>().IsActive())
            {

                settings = new Dictionary<string, string>();
                settings.Add("player", TickGuarded<global::App.States.ProfileStore>().GetCurrentProfile().Player.Nickname);
                settings.Add("country", country);
                settings.Add("racetimetotal", "" + config.TotalRaceTime);
                settings.Add("racetimesession", "" + TickGuarded<Game>().SessionRaceTime);
                settings.Add("armorlevel", "" + TickGuarded<global::App.HealthEconomy>().ArmorLevel());
                settings.Add("health", "" + TickGuarded<global::App.HealthEconomy>().CurrentHealth());
                settings.Add("coins", "" + TickGuarded<global::App.HealthEconomy>().GetCoins());
                global::Startup.SceneState.LogStateWarning(EconomyRacingEventStartName, settings);
            }
            OnConfigure(UserConfig.GameMode, (RaceType)UserConfig.RaceType, Session.IsReady);

            SetRegistered(true);
            ChangeActiveSubstate(Magic.Gui.Unity.Reader.GuiReader.A(this, "StateGameRaceRacing", ResetSubstate()) as global::Core.GuiLayout);

            ((global::App.Gameplay.RaceState)Session).SetTimeScale(1);

            Session.OnPauseChanged(false);

            // The limit is capped at Logger.i() plus Session.PreUpdate(). For example, an end time
            // of 100 with values 40 and 30 becomes 70, while an end time of 60 stays 60.
            StartingTimeLimit = Session.GetCountdownEndTime();
            var deltaTimeLimit = global::Core.Logger.i();
            if (StartingTimeLimit > (deltaTimeLimit + Session.PreUpdate()))
            {
                StartingTimeLimit = (deltaTimeLimit + Session.PreUpdate());
            }

            // When OnFixedUpdate is true outside replays, the ghost entries are cleared and at
            // most one training ghost is loaded. A missing pair, empty data or a record that fails
            // to parse leaves the list empty.
            if (Session.OnFixedUpdate() && !Session.CreateScriptProxy())
            {
                Session.ghostManager.ReplaceEntries(null);
                string trackName = Session.TrackId;
                Weather weather = Session.Weather;
                GameMode gameMode = Session.RaceGameMode;
                string ghostData = string.Empty;
                bool isRival;
                XmlGameOfflineProfile.GhostDataPair pair = XmlGameOfflineProfile.GetTrainingGhostForRacing(trackName, weather, gameMode, out isRival);
                if (pair != null)
                    ghostData = pair.Data;
                if (!String.IsNullOrEmpty(ghostData))
                {
                    global::App.Achievements.RaceRecord record;
                    bool _isParsed = global::App.Achievements.RaceRecord.TryLoad(ghostData, out record);
                    if (_isParsed)
                    {
                        var mGhost = new global::Client.Ghost.GhostEntryData();
                        mGhost.ajg = ghostData;
                        mGhost.ajH = new global::Client.QualifyingEntry.RaceSetupInfo();
                        mGhost.ajH.ajR = record.GetCheckpointTotal();
                        mGhost.ajH.ajP = record.Track.aob;
                        mGhost.ajH.ajo = record.Track.aoa;
                        mGhost.ajG = isRival;

						Session.ghostManager.ReplaceEntries( new List<global::Client.Ghost.GhostEntryData> { mGhost } );
                    }
                }
            }

            // When OnFixedUpdate is true only ShowGhost counts; otherwise MultiGhost also enables
            // the ghost. A live race shows it when that holds, and a replay shows it only while
            // ReplayPlaying is false.
            var showGhost = Session.OnFixedUpdate()
                                ? UserConfig.ShowGhost
                                : UserConfig.ShowGhost || UserConfig.MultiGhost;

            var showThisGhost = !Session.CreateScriptProxy() && showGhost;
            var showReplayGhost = Session.CreateScriptProxy() && !ReplayPlaying;
            var showGhostInstance = showThisGhost || showReplayGhost;
            
            Session.RefreshGhosts(showGhostInstance);

            Session.ReinitWorld();

            CarStartCam = Session.GetWorld().nh;
            // Live races only. If a StartCam object exists, the car camera's parent is saved and
            // the camera is attached to StartCam at zero local offset so it follows the animation;
            // GetDepth undoes this.
            if (!Session.CreateScriptProxy())
            {
                startCam = GameObject.Find("StartCam");
                if (startCam != null)
                {
                    startCamParent = CarStartCam.transform.parent;

                    CarStartCam.transform.parent = startCam.transform;

                    CarStartCam.transform.localPosition = Vector3.zero;
                    CarStartCam.transform.localRotation = Quaternion.identity;
                    CarStartCam.transform.localScale = Vector3.one;
                    startCam.animation.Play();
                }
            }

            EventQueue = Session.GetWorld().ng;
            PreUpdate<global::App.Hud.RaceHud>().SetState(global::App.Hud.RaceHud.HudState.BEFORE_STARTING);

            var xmlGameEdition = (XmlGameEdition)TickGuarded<global::Ads.AppSettings>().edition;
            var xmlGameLevel = xmlGameEdition.GetLevel(TickGuarded<global::App.Hud.RaceManager>().LevelName);

			trackOrder = xmlGameLevel.Order + "-" + (xmlGameLevel.Tracks.FindIndex(q => q.Name.Equals(TickGuarded<global::App.Hud.RaceManager>().TrackId)) + 1);

            var fps = GameObject.Find("GUIFps");
            if (fps != null)
            {
                fpsText = fps.GetComponent<HUDFPSTextMesh>();
            }
        }

        public override void OnEvent(object automata, ref bool q)
        {
            base.OnEvent(automata, ref q);
            // The Escape binding acts as a pause request.
            if (automata is global::App2.EscapeKeyBinding)
            {
                HandlePauseRequest();
            }
        }

        public override void Tick()
        {
            base.Tick();

            // Nothing runs until the world exists.
            if (Session.GetWorld() == null)
            {
                return;
            }

            // The first frame without the start input arms CanStartFromInput.
            if (!startInputReleased && !global::App2.KeyBindings.B())
            {
                startInputReleased = true;
            }

            // The finish countdown does not advance while AddSingletonChild is true, the same
            // condition that blocks pausing.
            var context = Session.AddSingletonChild()
                              ? 0
                              : Time.deltaTime;

            // Before the race starts, the camera is returned once the start animation ends. The
            // race begins on a fresh press in a live race and at once in a replay, unless
            // AddSingletonChild is true.
            if (!Session.GetWorld().IsRaceActive)
            {
                if (startCam != null)
                {
                    if (!startCam.animation.isPlaying)
                    {
                        GetDepth();
                    }
                }

                if (Session.AddSingletonChild() || !(CanStartFromInput() || Session.CreateScriptProxy()))
                {
                    return;
                }

                // The camera is returned before BeginRacing in case the animation is still
                // playing.
                GetDepth();
                BeginRacing();
            }

            ProcessEvents();

            // OnDeactivate sets Session to null; this check stops the rest of the tick once that
            // has happened.
            if (Session == null)
            {
                return;
            }

            HandleStartingTimeLimit();

            // Once the event source stops, countdownTimer runs down by the frame time, and then
            // FinishRaceTimeout ends the race.
            if ((EventQueue != null) && (EventQueue.IsStopped))
            {
                countdownTimer -= context;
                if (countdownTimer <= 0)
                {
                    FinishRaceTimeout();
                }
            }

            if (global::Core.Logger.A(global::App2.DebugFlags.aaT) && fpsText != null)
            {
                if (Session != null && Session.GetWorld() != null)
                {
                    float ressac = Session.GetWorld().ng.GetRaceData().Laps;
                    fpsText.A(string.Format("IntDist: {0}\nLevel {1}\n", ressac.ToString("0.00"), trackOrder));
                }
            }

            // Track music plays and ambient sound stops while the music group's volume is above
            // zero. With no track music or a muted music group, track music stops and ambient
            // sound starts unless AddSingletonChild is true.
            if (Session != null && Session.GetWorld() != null)
            {
                ScriptSoundGroup game = Session.GetWorld().TrackMusic;
                ScriptSoundGroup menu = Session.GetWorld().AmbientSound;

                bool playMenu = TickGuarded<global::Startup.SoundGroupManager>().GetVolume(global::Startup.SoundGroupManager.SoundGroup.MUSIC) > 0;
                if (game != null && playMenu)
                {
                    if (menu != null && menu.IsPlaying)
                        menu.Stop();

                    if (!game.IsPlaying)
                        game.Play();
                }
                else
                {
                    if(game != null && game.IsPlaying)
                         game.Stop();
                    if (menu != null && !menu.IsPlaying && !Session.AddSingletonChild())
                        menu.Play();
                }
            }
        }

        /// <summary>
        /// Skipped for replays and when the session, world or event source is gone.
        /// </summary>
        protected virtual void SubmitRaceResult()
        {
            if (EventQueue == null || Session == null || Session.GetWorld() == null || Session.CreateScriptProxy())
                return;

            var raceStatus = Session.GetWorld().ni.GetRaceData();

            var trackId = Session.Position;
            var contextId = Session.StartPosition;

            // The context id defaults to StartPosition and becomes UserConfig.TournamentId when
            // OnFixedUpdate is true. It becomes -1 when GetLoadingPhase is true, and this later
            // check wins if both hold.
            if (Session.OnFixedUpdate())
            {
                contextId = UserConfig.TournamentId;
            }

            if (Session.GetLoadingPhase())
            {
                contextId = -1;
            }

            var weather = (int)Session.Weather;
            var gameMode = Session.RaceGameMode;
            var raceType = Session.GetNextSibling();
            var rankPosition = Session.GetWorld().TickClock.C();
            // OverallTime is used when positive. Otherwise the TickClock value times 1000 is
            // truncated, so 12.345 gives 12345.
            var raceTime = raceStatus.OverallTime > 0 ? raceStatus.OverallTime : (int)(rankPosition * 1000); //in milliseconds
            var switches = raceStatus.GetLaps();
            var finished = TimeoutReason == "finished" ? 1 : 0;
            var hasGolden = raceStatus.HasCheckpoints() ? 1 : 0;
            var isMulti = 0;
            var eventCoins = raceStatus.PlayerIndex;
            var bestDistance = raceStatus.GetBestDistance();
            var ghostsOvertakenCount = raceStatus.GetBestSpeed();

            global::Startup.SceneState.TickGuarded<global::Ads.AdManager>().GetDataStore().a().A(trackId,
                                                       contextId,
                                                       weather,
                                                       gameMode,
                                                       raceType,
                                                       raceTime,
                                                       switches,
                                                       finished,
                                                       hasGolden,
                                                       isMulti,
                                                       bestDistance,
                                                       ghostsOvertakenCount,
                                                       eventCoins
                                                       );

            // The same raceTime is added to the saved total and to the session total, and the
            // config is saved at once.
            var settings = (XmlGameUserConfig)TickGuarded<global::App.Gameplay.UserConfigStore>().GetConfig();
            settings.TotalRaceTime += raceTime;
            TickGuarded<Game>().SessionRaceTime += raceTime;
            TickGuarded<global::App.Gameplay.UserConfigStore>().SaveConfig();
        }

        /// <summary>
        /// Steps one place and clamps to the list bounds. With the default four speeds, decreasing
        /// from 0 stays at 0 and increasing from 3 stays at 3.
        /// </summary>
        protected virtual void ChangeSpeedIndex(bool increase)
        {
            SpeedIndex += (increase ? 1 : -1);
            if (SpeedIndex < 0)
            {
                SpeedIndex = 0;
            }
            if (SpeedIndex >= SpeedMultipliers.Count)
            {
                SpeedIndex = (SpeedMultipliers.Count - 1);
            }

            AddChildStateAt(SpeedIndex);
        }

        public virtual void OnConfigure(global::Magic.Game.Common.User.GameMode gameMode, RaceType raceType, bool isLevel)
        {
        }

        protected virtual float OnFixedUpdate()
        {
            return 1f;
        }

        protected virtual List<string> ResetSubstate()
        {
            return new List<string>();
        }

        /// <summary>
        /// Records the reason string for the finish log, then opens DisqualifiedScreen with the
        /// reason if the parent is a SceneState. An unlisted reason leaves TimeoutReason unchanged.
        /// </summary>
        public void Disqualify(global::App.Hud.DisqualifiedScreen.DisqualifiedReason q)
        {
            switch (q)
            {
                case global::App.Hud.DisqualifiedScreen.DisqualifiedReason.REASON_CRASH:
                    TimeoutReason = "crashed";
                    break;
                case global::App.Hud.DisqualifiedScreen.DisqualifiedReason.REASON_TIMEOUT:
                    TimeoutReason = "timeout";
                    break;
                case global::App.Hud.DisqualifiedScreen.DisqualifiedReason.REASON_FLAGMISSED:
                    TimeoutReason = "flagmissed";
                    break;
                default:
                    global::Core.Logger.j();
                    break;
            }

            var fN = ((Core.ControlNode)this).GetParent() as global::Startup.SceneState;
            if (fN != null)
            {
                TickGuarded<global::App.Hud.DisqualifiedScreen>().reason = q;
                EnsureRoot<global::App.Hud.DisqualifiedScreen>();
            }
        }

        protected virtual void FinishRace()
        {
            bool _autoFinish = true;
            if (global::Core.Logger.A(global::App2.DebugFlags.aaq))
                _autoFinish = true;

            TimeoutReason = "finished";

            global::App.Achievements.RaceRecord gOwn = null;
            // The record of the first ghost entry that is not the leader becomes previousRun for
            // the result screen; it stays null when there is no such entry.
            for (var i = 0; i < Session.ghostManager.Count(); i++)
            {
                global::App.Achievements.RaceInfo.SkierEntry gDataq = Session.ghostManager.GetSkierEntry(i);
                if (!gDataq.IsLeader)
                {
                    gOwn = gDataq.Record;
                    break;
                }
            }

            TickGuarded<RaceResultScreen>().previousRun = gOwn;
            var iCrash = !Session.OnFixedUpdate() && !Session.CreateScriptProxy();
            if (iCrash && !_autoFinish)
            {
                Disqualify(global::App.Hud.DisqualifiedScreen.DisqualifiedReason.REASON_FLAGMISSED);
            }
            else
            {
                EnsureRoot<RaceFlowScreen>();
            }
        }

        /// <summary>
        /// SetRegistered(false) pairs with SetRegistered(true) in OnActivate. A duel replay goes to
        /// DuelResultScreen; otherwise the pause menu opens and, off mobile, the cursor is shown.
        /// </summary>
        protected virtual void ReturnToPause()
        {
            SetRegistered(false);

            if (Session.IsDuel() && Session.CreateScriptProxy())
            {
                EnsureRoot<global::App.Achievements.DuelResultScreen>();
            }
            else
            {
                PreUpdate<RacePauseState>();
                if (global::Core.Logger.I() != MagicPlatform.MOBILE)
                {
                    Screen.showCursor = true;
                }
            }
        }

        protected void OpenRestart()
        {
            EnsureRoot<RaceRouter>();
        }

        /// <summary>
        /// Playback speeds are 0.5x, 1x, 2x and 4x, starting at index 1 (1x).
        /// </summary>
        protected virtual void InitSpeeds()
        {
            SpeedMultipliers = new List<float>();

            SpeedMultipliers.Add(0.5f);
            SpeedMultipliers.Add(1f);
            SpeedMultipliers.Add(2f);
            SpeedMultipliers.Add(4f);
            SpeedIndex = 1;
        }
        
        /// <summary>
        /// Pause requests are ignored while AddSingletonChild is true.
        /// </summary>
        protected virtual void HandlePauseRequest()
        {
            if (!Session.AddSingletonChild())
            {
                ReturnToPause();
            }
        }
        
        public void OnApplicationPause()
        {
            // Ignored when this state is not active or has no session.
            if(!IsActive())
            {
                return;
            }
            if (Session != null && !Session.AddSingletonChild())
            {
                ReturnToPause();
            }
        }

        protected void ApplyVibration()
        {
            if (UserConfig.Vibration)
                global::App2.AssetLoader.c();


            // Damage applies only in live races, while DisqualifiedScreen is not active and ni is
            // not null.
            var raceStatus = Session.GetWorld().ni;
            if (raceStatus != null && !Session.CreateScriptProxy() && !TickGuarded<global::App.Hud.DisqualifiedScreen>().IsActive())
            {
                TickGuarded<global::App.HealthEconomy>().ApplyDamage();
            }
        }

        protected void FinishRaceTimeout()
        {
            FinishRace();
        }

        /// <summary>
        /// Drains the event list in order, removing each entry before dispatching it. A ScoreEntry
        /// goes to the HUD as a checkpoint, a FlagHolder triggers vibration and damage, a
        /// Placeholder is reported as a missed gate, and any other type is dropped.
        /// </summary>
        protected void ProcessEvents()
        {
            var raceDirector = Session.GetWorld().ng;
            while (raceDirector.GetRaceMode().Events.Count > 0)
            {
                var param = raceDirector.GetRaceMode().Events[0];
                raceDirector.GetRaceMode().Events.RemoveAt(0);
                if (param is global::App.Achievements.ScoreEntry)
                {
                    TickGuarded<global::App.Hud.RaceHud>().OnCheckpoint(param as global::App.Achievements.ScoreEntry);
                }
                else if (param is global::App.Achievements.FlagHolder)
                {
                    ApplyVibration();
                }
                else if (param is global::App.Achievements.Placeholder)
                {
                    TickGuarded<global::App.Hud.RaceHud>().OnMissedGate(param as global::App.Achievements.Placeholder);
                }
            }
        }

        /// <summary>
        /// Shows the multiplier as text, for example 2x, and sets the same value as the race time
        /// scale.
        /// </summary>
        protected virtual void AddChildStateAt(int valueIndex)
        {
            TickGuarded<global::App.Hud.RaceHud>().SetStatusText(SpeedMultipliers[valueIndex] + "x");
            ((global::App.Gameplay.RaceState)Session).SetTimeScale(SpeedMultipliers[valueIndex]);
        }

        public virtual void BeginRacing()
        {
            // Live races only: the control hint is turned off in the config, and when
            // GetLoadingPhase is true the profile's restrictions are updated for StartPosition.
            if (!Session.CreateScriptProxy())
            {
                UserConfig.ShowControlHint = false;

                var cY = TickGuarded<global::App.Hud.RaceManager>();
                if (cY.GetLoadingPhase())
                {
                    TickGuarded<global::App.States.ProfileStore>().GetCurrentProfile().UpdatePtRestrictions(cY.StartPosition);
                }
            }
            TickGuarded<global::App.Hud.RaceHud>().SetState(global::App.Hud.RaceHud.HudState.STARTING);
            Session.GetWorld().StartRace();
        }

        /// <summary>
        /// Does nothing once startCam is null. Otherwise it stops the animation, restores the saved
        /// parent with a zeroed local transform and clears startCam so that Tick stops checking it.
        /// </summary>
        protected void GetDepth()
        {
            if (startCam != null)
            {
                startCam.animation.Stop();
                if (CarStartCam.transform.parent != startCamParent)
                {
                    CarStartCam.transform.parent = startCamParent;

                    CarStartCam.transform.localPosition = Vector3.zero;
                    CarStartCam.transform.localRotation = Quaternion.identity;
                    CarStartCam.transform.localScale = Vector3.one;
                }
                startCam = null;
            }
        }

        private bool CanStartFromInput()
        {
            // A start needs the input released at least once since activation, pressed now, and
            // Escape not held.
            return startInputReleased && global::App2.KeyBindings.B() && !Input.GetKey(KeyCode.Escape);
        }

        /// <summary>
        /// Skipped when OnFixedUpdate is true and in replays. With a limit of 30 and Logger.i() at
        /// 25, the HUD shows 5. Once Logger.i() passes 30 and the parent is a SceneState, a duel
        /// returns to DuelSetupScreen and any other race is disqualified for timeout.
        /// </summary>
        private void HandleStartingTimeLimit()
        {
            if (Session.OnFixedUpdate() || Session.CreateScriptProxy())
            {
                return;
            }

            var remainingTime = StartingTimeLimit - global::Core.Logger.i();
            if (remainingTime < 0)
            {
                var fN = ((Core.ControlNode)this).GetParent() as global::Startup.SceneState;
                if (fN != null)
                {
                    if (Session.IsDuel())
                    {
                        EnsureRoot<global::App.Achievements.DuelSetupScreen>();
                    }
                    else
                    {
                        Disqualify(global::App.Hud.DisqualifiedScreen.DisqualifiedReason.REASON_TIMEOUT);
                    }
                }
            }
            else
            {
                TickGuarded<global::App.Hud.RaceHud>().ShowCountdown(remainingTime);
            }
        }
    }

}
