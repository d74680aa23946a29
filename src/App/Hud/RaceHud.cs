/*
 * Base class for a race heads-up display. It works as a state machine: SetState records a
 * HudState, re-enables updates and calls the matching Enter or Show method, which toggles HudPanel
 * objects. Tick runs UpdateFrame while the HUD is active. UpdateFrame counts down the start, focus
 * and checkpoint timers back to RACING and then refreshes time, speed, lap, position, progress and
 * countdown text. OnCheckpoint and OnMissedGate feed race events in, and a rival ghost record
 * picked by FindRival supplies comparison times. Initialize must run before OnActivate, because
 * hudManager is only assigned there; subclasses supply the text setters and ConfigureHud.
 */
using System;

using Magic.Game.Common.Profile;

using UnityEngine;

using b = App.Achievements;
using g = Client;
using a = App;

using F = Startup;
using E = Core;
using G = Ads;
using e = App2;

using h = App.States;

namespace App.Hud
{
    public abstract class RaceHud : F.SceneState
    {
        /// <summary>
        /// Durations are in seconds and are counted down by UpdateFrame using frameTime.
        /// MessageDuration drives missedGateTimer and FocusDuration drives focusTimer; the start
        /// and checkpoint timers are set with their own literals.
        /// </summary>
        protected const float MessageDuration = 3f;
        protected const float FocusDuration = 3f;
        protected const float BonusDuration = 2.5f;
        protected const float CheckpointDuration = 3f;
        protected const float FinishDuration = 3f;

        /// <summary>
        /// Written only by SetState and restart. It chooses how times are formatted in
        /// ShowRaceTime, AddChildStateAt and UpdateUITimeZero.
        /// </summary>
        public RaceHud.HudState currentState;

        /// <summary>
        /// SetActive and GetActive dereference each panel's object, so these must be assigned
        /// before any state is entered; ClearReferences sets them to null.
        /// </summary>
        public HudPanel ghostTimeLabel;
        public HudPanel ghostSplitLabel;
        public HudPanel progressPanel;
        public HudPanel lapPanel;
        public HudPanel timerPanel;
        public HudPanel currentTimePanel;
        public HudPanel timeHeaderPanel;
        public HudPanel speedPanel;
        public HudPanel positionPanel;
        public HudPanel distancePanel;

        /// <summary>
        /// Index into ghostLap.CheckpointTimes(), set by ShowCheckpoint and read by OnFixedUpdate.
        /// An index past the end of the list gives a ghost time of 0.
        /// </summary>
        private int preCheckpointIndex;
        /// <summary>
        /// Recomputed every frame by RefreshRivalFinish. When more than two ghost entries exist,
        /// FindRival only picks a rival once this is true.
        /// </summary>
        private bool rivalsStopped;

        protected float checkpointTimer;
        /// <summary>
        /// Last event passed to OnCheckpoint. Rank is used as the checkpoint index, Wins as the
        /// time shown, and Losses as a bonus that is scaled by 0.001 into seconds.
        /// </summary>
        private b.ScoreEntry checkpointEvent;
        /// <summary>
        /// Seconds to subtract from each timer this frame. It is zero while
        /// hudManager.AddSingletonChild() is true, which freezes every countdown.
        /// </summary>
        protected float frameTime;
        /// <summary>
        /// Stays null unless the edition has InAppBilling, and UpdateProgress does nothing while it
        /// is null.
        /// </summary>
        private a.HealthEconomy healthEconomy;
        protected float focusTimer;
        /// <summary>
        /// The world's ng controller, taken in OnActivate. Most methods use it without a null
        /// check, so they need OnActivate to have run.
        /// </summary>
        protected b.BikerController session;
        protected string playerName;
        protected b.GameModeBase raceClock;
        protected string ghostName;
        /// <summary>
        /// Rival record, or null when FindRival finds none. Its null check decides throughout
        /// whether the ghost labels are shown.
        /// </summary>
        protected b.RaceRecord ghostLap;
        /// <summary>
        /// Setup info paired with ghostLap. Its ajR is the ghost time in the last branch of
        /// ComputeTimes.
        /// </summary>
        protected g.QualifyingEntry.RaceSetupInfo ghostSnapshot;
        /// <summary>
        /// Set true by SetState and false by HideAllHudObjects. Tick, OnCheckpoint and OnMissedGate
        /// do nothing while it is false.
        /// </summary>
        protected bool isActive;
        protected float pendingTime;
        protected RaceManager hudManager;
        private GameObject hudObject;

        /// <summary>
        /// Set to 3 s on entering STARTING; when it reaches zero, UpdateFrame switches to RACING.
        /// </summary>
        protected float startDelay;
        /// <summary>
        /// Restarted by OnMissedGate and by checkpoint bonuses. When it runs out, distancePanel is
        /// hidden.
        /// </summary>
        protected float missedGateTimer;

        /// <summary>
        /// Called by Initialize after hudManager is set, so implementations can use it.
        /// </summary>
        public abstract void ConfigureHud();

        /// <summary>
        /// Here -1 means no ghost entry was chosen. SetupGhostBehaviours fills leaderIndex and
        /// secondRivalIndex, and FindRival reads them.
        /// </summary>
        protected int leaderIndex = -1;
        protected int lastSplitIndex = -1;
        protected int secondRivalIndex = -1;

        /// <summary>
        /// Reference resolution that HudPanel divides positions by to store them as fractions of
        /// the screen.
        /// </summary>
        public static readonly int ReferenceHeight = 640;
        public static readonly int ReferenceWidth = 960;

        /// <summary>
        /// returns ghost (replay), can be null
        /// </summary>
        public b.RaceRecord GetGhostLap()
        {
            return this.ghostLap;
        }

        /// <summary>
        /// Hides every child of the Hud object and clears isActive before the base deactivation.
        /// </summary>
        public override void OnDeactivate()
        {
            HideAllHudObjects();
            base.OnDeactivate();
        }

        /// <summary>
        /// The order matters. restart clears state and rivalsStopped, session must exist before
        /// SetupPlayerNames, and the rival must be found before the names are set. With more than
        /// two ghosts, rivalsStopped has just been cleared, so FindRival leaves ghostLap null here.
        /// </summary>
        public override void OnActivate()
        {
            base.OnActivate();
            restart();
            session = hudManager.GetWorld().ng;

            raceClock = session.GetRaceMode();

            FindRival(out ghostLap, out ghostSnapshot);

            // The edition from AppSettings is cast to XmlGameEdition; only its InAppBilling flag
            // is read.
            XmlGameEdition xmlGameEdition = (XmlGameEdition)(object)F.SceneState.TickGuarded<G.AppSettings>().edition;
            healthEconomy = xmlGameEdition.InAppBilling ? F.SceneState.TickGuarded<a.HealthEconomy>() : null;
            SetupPlayerNames();
            SetupGhostBehaviours();
        }

        /// <summary>
        /// Only F.EmptyMarker events are handled. They show or hide the whole Hud object according
        /// to the GsGuiHide flag read through E.Logger.H().
        /// </summary>
        public override void OnEvent(object evt, ref bool consumed)
        {
            base.OnEvent(evt, ref consumed);
            if (!(evt is F.EmptyMarker))
                return;

            E.Logger.B(LogCat.HUD, "received " + evt, (UnityEngine.Object)null);
            if (E.Logger.H().GsGuiHide)
            {
                HideHud();
            }
            else
            {
                ShowHud();
            }
        }

        /// <summary>
        /// Per-frame entry. It skips the update while inactive or while the manager has no world.
        /// </summary>
        public override void Tick()
        {
            base.Tick();
            if (!isActive)
                return;
            if (hudManager.GetWorld() == null)
                return;
            UpdateFrame();
        }

        /// <summary>
        /// ORs IsStopped over every biker in the world, so a single stopped biker sets the flag. An
        /// empty list leaves it false.
        /// </summary>
        protected void RefreshRivalFinish()
        {
            rivalsStopped = false;
            foreach (b.BikerController rider in hudManager.GetWorld().Bikers)
            {
                rivalsStopped |= rider.IsStopped;
            }
        }

        public virtual void HandleRivalEvent(b.TouchDriveInput input) {}

        /// <summary>
        /// Releases the session, the ghost record and all panels. ghostSnapshot, raceClock and
        /// healthEconomy keep their values.
        /// </summary>
        public virtual void ClearReferences()
        {
            session = null;
            ghostLap = null;
            E.Logger.A(LogCat.HUD, "Destroying Hud");
            speedPanel = null;
            currentTimePanel = null;
            ghostTimeLabel = null;
            ghostSplitLabel = null;
            distancePanel = null;
            timeHeaderPanel = null;
            timerPanel = null;
            lapPanel = null;
            positionPanel = null;
            progressPanel = null;
        }

        /// <summary>
        /// Shows the player's time from ComputeTimes and passes the ghost time to AddChildStateAt
        /// only when a rival exists.
        /// </summary>
        public virtual void RefreshTimes()
        {
            int currentTime, ghostTime;
            ComputeTimes(out currentTime, out ghostTime);
            ShowRaceTime(currentTime);
            if (ghostLap != null)
            {
                AddChildStateAt(ghostTime);
            }
        }

        /// <summary>
        /// Called on entering FINISHED. It shows the player's CheckpointTotal, and if there is a
        /// ghost, the difference from the ghost's total as the ghost name text.
        /// </summary>
        protected virtual void GetLoadingPhase()
        {
            ShowRaceTime(session.GetRaceData().CheckpointTotal);
            if (ghostLap != null)
            {
                int ghostTime = ghostLap.CheckpointTotal;
                SetGhostNameText(GetDeltaTimeText(session.GetRaceData().CheckpointTotal, ghostTime));
            }
        }

        /// <summary>
        /// In time-attack mode the difference is divided by 1000 and shown with two decimals and "
        /// m". For example, 12500 vs 10000 gives "+2.50 m", and 9000 vs 10000 gives "-1.00 m".
        /// Other modes format the difference through RaceManager.AddChildStateAt. A ghost time of 0
        /// makes the difference 0 in both cases.
        /// </summary>
        private string GetDeltaTimeText(int time, int ghostTime)
        {
            if (hudManager.RaceGameMode == Magic.Game.Common.User.GameMode.MINIMODE_TIMEATTACK)
            {
                int delta = ghostTime == 0 ? 0 : time - ghostTime;
                string sign = delta > 0 ? "+" : string.Empty;
                return sign + (delta / 1000f).ToString("0.00") + " m";
            }
            int diff = ghostTime == 0 ? 0 : time - ghostTime;
            return RaceManager.AddChildStateAt(diff);
        }

        /// <summary>
        /// Shows the ghost's time at preCheckpointIndex. A missing entry gives 0, which
        /// UpdateUITimeZero turns into dashes in the checkpoint states.
        /// </summary>
        protected virtual void OnFixedUpdate()
        {
            if (ghostLap != null)
            {
                int ghostTime = 0;
                if (preCheckpointIndex < ghostLap.CheckpointTimes().Count)
                {
                    ghostTime = ghostLap.CheckpointTimes()[preCheckpointIndex];
                }
                AddChildStateAt(ghostTime);
            }
        }

        /// <summary>
        /// Shows the ghost's total time when STARTING is entered.
        /// </summary>
        protected virtual void ResetSubstate()
        {
            if (ghostLap != null)
            {
                AddChildStateAt(ghostLap.CheckpointTotal);
            }
        }

        /// <summary>
        /// Three branches chosen by the manager. First, the player's total is used, but it is
        /// replaced by the ghost's total when that is positive and both records' Track.aob match.
        /// Second, the player's total is used and the ghost time stays 0. Third, both times come
        /// from the ajR of ranking entries.
        /// </summary>
        protected void ComputeTimes(out int currentTime, out int ghostTime)
        {
            ghostTime = 0;
            if (hudManager.OnFixedUpdate())
            {
                currentTime = session.GetRaceData().CheckpointTotal;
                if (ghostLap != null)
                {
                    ghostTime = ghostLap.CheckpointTotal;
                }
                if (ghostTime > 0 && ghostLap != null && ghostLap.Track.aob.Equals(session.GetRaceData().Track.aob))
                {
                    currentTime = ghostTime;
                }
            }
            else if (hudManager.CreateScriptProxy())
            {
                currentTime = session.GetRaceData().CheckpointTotal;
            }
            else
            {
                g.QualifyingEntry.RaceSetupInfo setup = hudManager.ghostManager.GetSkierRank(hudManager.GetWorld().PlayerIndex);
                currentTime = setup != null ? setup.ajR : 0;
                ghostTime = ghostLap != null ? ghostSnapshot.ajR : 0;
            }
        }

        /// <summary>
        /// With one entry or none there is no rival. With exactly two, the rival is whichever entry
        /// is not the local player. With more, a rival is picked only after rivalsStopped: the
        /// leader, or the second entry when the local player is the leader.
        /// </summary>
        protected void FindRival(out b.RaceRecord rival, out g.QualifyingEntry.RaceSetupInfo rivalSetup)
        {
            rival = null;
            // A fresh instance, so callers never receive null for the setup even when no rival is
            // found.
            rivalSetup = new g.QualifyingEntry.RaceSetupInfo();
            int localId = hudManager.GetWorld().PlayerIndex;
            if (hudManager.ghostManager.Count() <= 1)
            {
                return;
            }
            if (hudManager.ghostManager.Count() == 2)
            {
                b.RaceInfo.SkierEntry entry = hudManager.ghostManager.GetSkierEntry(1);
                if (entry.SkierId == localId)
                {
                    entry = hudManager.ghostManager.GetSkierEntry(0);
                }
                rival = entry.Record;
                rivalSetup = entry.Entry.ajH;
            }
            else if (rivalsStopped)
            {
                // The leader is computed lazily when no earlier scan has set it.
                if (leaderIndex == -1)
                {
                    SetupGhostBehaviours();
                }
                b.RaceInfo.SkierEntry leader = hudManager.ghostManager.GetSkierEntry(leaderIndex);
                if (leader.SkierId == localId)
                {
                    leader = hudManager.ghostManager.GetSkierEntry(secondRivalIndex);
                }
                rival = leader.Record;
                rivalSetup = leader.Entry.ajH;
            }
        }

        /// <summary>
        /// Once the session is stopped, every request other than FINISHED becomes FINISHED, and the
        /// recursion ends because FINISHED passes the guard. The ghost labels are hidden first, and
        /// each Enter method turns on what it needs.
        /// </summary>
        public virtual void SetState(HudState state)
        {
            if (session.IsStopped && state != HudState.FINISHED)
            {
                SetState(HudState.FINISHED);
                return;
            }
            E.Logger.A(LogCat.HUD, "Changing to state: " + state);
            this.currentState = state;
            this.isActive = true;
            if (ghostLap != null)
            {
                ghostSplitLabel.SetActive(false);
                ghostTimeLabel.SetActive(false);
            }
            // Leaving FOCUS cancels any focus countdown, so it cannot later force RACING.
            if (this.currentState != HudState.FOCUS)
            {
                this.focusTimer = 0f;
            }
            switch (this.currentState)
            {
                case HudState.BEFORE_STARTING:
                    this.EnterBeforeStarting();
                    break;
                case HudState.STARTING:
                    this.EnterStarting();
                    break;
                case HudState.RACING:
                {
                    this.EnterRacing();
                    break;
                }
                // Compares the checkpoint time with the ghost's time at the same rank. For
                // example, rank 2 with only two ghost times leaves the ghost time at 0.
                case HudState.CHECKPOINT:
                    int currentCheckpoint = 0;
                    int currentCheckpointIntTime = this.checkpointEvent.Wins;
                    E.Logger.A(LogCat.HUD, "checkpoint! cp = " + this.checkpointEvent.Rank + " time = " + this.checkpointEvent.Wins);
                    if (ghostLap != null)
                    {
                        E.Logger.A(LogCat.HUD, "ghost data cp count: " + ghostLap.CheckpointTimes().Count);
                        if (this.checkpointEvent.Rank < ghostLap.CheckpointTimes().Count)
                        {
                            currentCheckpoint = ghostLap.CheckpointTimes()[this.checkpointEvent.Rank];
                            E.Logger.A(LogCat.HUD, "ghostTime: " + currentCheckpoint);
                        }
                    }
                    this.ShowCheckpointDelta(currentCheckpointIntTime, currentCheckpoint);
                    break;
                case HudState.PRE_CHECKPOINT:
                this.ShowCheckpoint(this.checkpointEvent.Rank);
                break;
                case HudState.FOCUS:
                    this.EnterFocus();
                    break;
                case HudState.FINISHED:
                    this.EnterFinished();
                    break;
            }
        }

        /// <summary>
        /// Only hide the gameobject.
        /// </summary>
        public void HideHud()
        {
            E.Logger.B(LogCat.HUD, "Hiding Hud", (UnityEngine.Object)null);
            GameObject gameObject = findHudGameObject();
            if (gameObject != null)
            {
                gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Deactivates each direct child but keeps the root active, and stops Tick updates by
        /// clearing isActive.
        /// </summary>
        public virtual void HideAllHudObjects()
        {
            E.Logger.B(LogCat.HUD, "Hiding All Hud Objects", (UnityEngine.Object)null);
            GameObject gameObject = findHudGameObject();
            if (gameObject != null)
            {
                for (int i = 0; i < gameObject.transform.childCount; i++)
                {
                    gameObject.transform.GetChild(i).gameObject.SetActive(false);
                }
            }
            this.isActive = false;
        }

        /// <summary>
        /// Must precede OnActivate, which reads hudManager.
        /// </summary>
        public virtual void Initialize()
        {
            E.Logger.A(LogCat.HUD, "Init Hud");
            hudManager = F.SceneState.TickGuarded<RaceManager>();
            ConfigureHud();
        }

        /// <summary>
        /// A negative argument means the value is read from the session or ghost, and a missing
        /// ghost counts as 0. In time-attack mode the comparison is reversed. For example, 5000 vs
        /// 4000 returns true normally and false in time-attack mode.
        /// </summary>
        protected bool IsAheadOf(int modelTime = -1, int memoryTime = -1)
        {
            if (modelTime < 0)
            {
                modelTime = session.GetRaceData().GetCheckpointTotal();
            }
            if (memoryTime < 0)
            {
                memoryTime = 0;
                if (ghostLap != null)
                {
                    memoryTime = ghostLap.GetCheckpointTotal();
                }
            }
            if (hudManager.RaceGameMode == Magic.Game.Common.User.GameMode.MINIMODE_TIMEATTACK)
            {
                return memoryTime >= modelTime;
            }
            else
            {
                return modelTime >= memoryTime;
            }
        }

        /// <summary>
        /// A locked checkpoint enters PRE_CHECKPOINT with no timer. Otherwise CHECKPOINT runs for 3
        /// s before UpdateFrame returns to RACING. The timer is set after SetState because SetState
        /// does not touch it.
        /// </summary>
        public void OnCheckpoint(b.ScoreEntry checkpoint)
        {
            if (!this.isActive)
            {
                return;
            }
            E.Logger.A(LogCat.HUD, "checkpoint event: " + checkpoint.Rank + " time: " + checkpoint.Wins + " bonustime: " + checkpoint.Losses);
            this.checkpointEvent = checkpoint;
            if (this.checkpointEvent.IsLocked)
            {
                this.SetState(HudState.PRE_CHECKPOINT);
            }
            else
            {
                this.SetState(HudState.CHECKPOINT);
                this.checkpointTimer = 3f;
            }
        }

        /// <summary>
        /// Shows the translated message and restarts missedGateTimer. On expiry, UpdateFrame hides
        /// distancePanel rather than clearing the text.
        /// </summary>
        public void OnMissedGate(b.Placeholder resetEvent)
        {
            if (!this.isActive)
            {
                return;
            }
            E.Logger.A(LogCat.HUD, "missed a gate");
            SetBonusText(e.StringTable.Translate("MissedGate"));

            missedGateTimer = MessageDuration;
        }

        public void Cleanup()
        {
        }

        /// <summary>
        /// Clears state and timers and hides the children. The session, ghost and panels are kept.
        /// </summary>
        public void Reset()
        {
            restart();
            E.Logger.A(LogCat.HUD, "Resetting Hud");
            HideAllHudObjects();
        }

        public virtual void OnFinish() {}

        public void SetPanelsActive(bool visible)
        {
            timeHeaderPanel.SetActive(visible);
            currentTimePanel.SetActive(visible);
            ghostSplitLabel.SetActive(visible);
            ghostTimeLabel.SetActive(visible);
        }

        protected virtual void SetLabel(string text, bool isNewHighscore) {}

        /// <summary>
        /// In a duel without a script proxy, the label is blanked before the race starts. Otherwise
        /// the time is formatted by hudManager.SetStartState, a zero becomes dashes in the
        /// checkpoint states, and the second SetLabel flag is false only in STARTING and
        /// PRE_CHECKPOINT.
        /// </summary>
        public virtual void AddChildStateAt(int time)
        {
            if (hudManager.IsDuel() && (!hudManager.CreateScriptProxy()))
            {
                if (currentState == RaceHud.HudState.BEFORE_STARTING || currentState == RaceHud.HudState.STARTING)
                {
                    SetLabel(string.Empty, true);
                    return;
                }
            }
            if (currentState == HudState.STARTING || currentState == HudState.PRE_CHECKPOINT)
            {
                string currentTime = hudManager.SetStartState(time);
                currentTime = UpdateUITimeZero(time, currentTime);
                SetLabel(currentTime, false);
            }
            else
            {
                string currentTime = hudManager.SetStartState(time);
                currentTime = this.UpdateUITimeZero(time, currentTime);
                SetLabel(currentTime, true);
            }
        }

        protected virtual void SetGhostNameText(string text) {}

        protected virtual void SetProgressText(string text) {}

        protected virtual void SetRaceTimeText(string text) {}

        protected virtual void SetSpeedText(string text) {}

        protected virtual void SetLapText(string text) {}

        /// <summary>
        /// CHECKPOINT, FINISHED and BEFORE_STARTING show a fixed, formatted time with the flag
        /// true; time-attack mode before the start uses RaceManager.FormatTime. The running states
        /// use RaceManager.GetChildAt with the flag false.
        /// </summary>
        protected virtual void ShowRaceTime(int currentTime)
        {
            if (currentState == HudState.CHECKPOINT || currentState == HudState.FINISHED || currentState == HudState.BEFORE_STARTING)
            {
                if (hudManager.RaceGameMode == Magic.Game.Common.User.GameMode.MINIMODE_TIMEATTACK && currentState == HudState.BEFORE_STARTING)
                {
                    updateHudRaceTime(RaceManager.FormatTime(currentTime), true);
                }
                else
                {
                    updateHudRaceTime(hudManager.SetStartState(currentTime), true);
                }
            }
            else
            {
                updateHudRaceTime(RaceManager.GetChildAt(currentTime), false);
            }
        }

        protected virtual void updateHudRaceTime(string text, bool forward) {}

        public virtual void SetStatusText(string text) {}

        protected virtual void SetPositionText(string text) {}

        protected virtual void SetBonusText(string text) {}

        protected virtual void SetTimerText(string text) {}

        public virtual void ShowHud()
        {
            E.Logger.A(LogCat.HUD, "Show Hud");
            GameObject gameObject = findHudGameObject();
            if (gameObject != null)
            {
                gameObject.SetActive(true);
            }
        }

        protected virtual void EnterBeforeStarting()
        {
            // HideAllHudObjects also clears isActive. After this state, Tick skips UpdateFrame
            // until a later SetState, so the direct UpdateFrame call below fills the panels once.
            HideAllHudObjects();
            speedPanel.SetActive(true);
            bool flag;
            flag = true;
            timeHeaderPanel.SetActive(flag);
            currentTimePanel.SetActive(flag);
            flag = !(ghostLap == null);
            ghostSplitLabel.SetActive(flag);
            ghostTimeLabel.SetActive(flag);
            lapPanel.SetActive(true);
            // The position panel appears only when the mode reports a star part count above zero.
            positionPanel.SetActive((session.GetRaceMode().GetStarPartCount() > 0));
            progressPanel.SetActive(true);

            RefreshTimes();
            UpdateFrame();
        }

        /// <summary>
        /// Outside time-attack mode, the ghost delta is shown when a rival exists. distancePanel is
        /// visible only in time-attack mode. A bonus Losses of 1500 shows "+1.5s" and restarts
        /// missedGateTimer, so distancePanel hides after 3 s.
        /// </summary>
        protected virtual void ShowCheckpointDelta(int time, int ghostTime)
        {
            bool flag;
            if (!(session.GetRaceMode() is TimeAttackMode))
            {
                flag = ghostLap != null;
                ghostSplitLabel.SetActive(flag);
                ghostTimeLabel.SetActive(flag);
                if (ghostLap != null)
                {
                    string text = this.GetDeltaTimeText(time, ghostTime);
                    this.SetGhostNameText(text);
                }
            }
            flag = true;
            timeHeaderPanel.SetActive(flag);
            currentTimePanel.SetActive(flag);
            speedPanel.SetActive(true);
            distancePanel.SetActive(session.GetRaceMode() is TimeAttackMode);
            ShowRaceTime(time);
            if (this.checkpointEvent.Losses > 0)
            {
                string arg = (this.checkpointEvent.Losses * 0.001f).ToString("0.0");
                SetBonusText("+" + arg + "s");
                missedGateTimer = MessageDuration;
            }
        }

        protected virtual void EnterFinished()
        {
            bool flag;
            flag = true;
            timeHeaderPanel.SetActive(flag);
            currentTimePanel.SetActive(flag);
            flag = !(ghostLap == null);
            ghostSplitLabel.SetActive(flag);
            ghostTimeLabel.SetActive(flag);
            speedPanel.SetActive(false);
            timerPanel.SetActive(false);
            distancePanel.SetActive(false);
            this.GetLoadingPhase();
        }

        /// <summary>
        /// Starts the 3 s focus countdown that UpdateFrame ends by switching to RACING.
        /// </summary>
        protected virtual void EnterFocus()
        {
            bool flag;
            flag = true;
            timeHeaderPanel.SetActive(flag);
            currentTimePanel.SetActive(flag);
            flag = false;
            ghostSplitLabel.SetActive(flag);
            ghostTimeLabel.SetActive(flag);
            speedPanel.SetActive(true);
            focusTimer = FocusDuration;
        }

        /// <summary>
        /// Stores the checkpoint rank so that OnFixedUpdate and RefreshPreCheckpoint can look up
        /// the ghost's split.
        /// </summary>
        protected virtual void ShowCheckpoint(int currentCheckpoint)
        {
            bool flag;
            flag = true;
            timeHeaderPanel.SetActive(flag);
            currentTimePanel.SetActive(flag);
            flag = !(ghostLap == null);
            ghostSplitLabel.SetActive(flag);
            ghostTimeLabel.SetActive(flag);
            speedPanel.SetActive(true);
            preCheckpointIndex = currentCheckpoint;
            OnFixedUpdate();
        }

        /// <summary>
        /// Only the time panels and ghost labels are changed; the other panels keep their state.
        /// </summary>
        protected virtual void EnterRacing()
        {
            bool flag;
            flag = true;
            timeHeaderPanel.SetActive(flag);
            currentTimePanel.SetActive(flag);
            flag = false;
            ghostSplitLabel.SetActive(flag);
            ghostTimeLabel.SetActive(flag);
        }

        /// <summary>
        /// Shows the ghost's total and starts the 3 s delay that UpdateFrame turns into RACING.
        /// </summary>
        protected virtual void EnterStarting()
        {
            bool flag;
            flag = true;
            timeHeaderPanel.SetActive(flag);
            currentTimePanel.SetActive(flag);
            flag = !(ghostLap == null);
            ghostSplitLabel.SetActive(flag);
            ghostTimeLabel.SetActive(flag);
            speedPanel.SetActive(true);
            ResetSubstate();
            startDelay = 3f;
        }

        /// <summary>
        /// Each frame in PRE_CHECKPOINT with more than two ghosts, the rival is chosen again,
        /// because rivalsStopped may have changed. Until then FindRival sets ghostLap to null.
        /// </summary>
        protected virtual void RefreshPreCheckpoint()
        {
            if (currentState == HudState.PRE_CHECKPOINT)
            {
                if (hudManager.ghostManager.Count() > 2)
                {
                    FindRival(out ghostLap, out ghostSnapshot);
                }
                OnFixedUpdate();
            }
        }

        /// <summary>
        /// Shows health as a truncated percentage. For example, 30 of 40 gives 0.75 and "75%", and
        /// 0.999 gives "99%".
        /// </summary>
        protected virtual void UpdateProgress()
        {
            if (progressPanel.GetActive() && healthEconomy != null)
            {
                float percentage = ((float)healthEconomy.CurrentHealth()) / ((float)healthEconomy.MaxHealth());
                int whole = (int)(percentage * 100f);
                string accumText = whole + "%";
                this.SetProgressText(accumText);
            }
        }

        /// <summary>
        /// Shows speed without sign or fraction; -42.7 km/h shows "42".
        /// </summary>
        protected void UpdateSpeed()
        {
            if (speedPanel.GetActive())
            {
                int realCheckpoint = (int)Mathf.Abs(this.raceClock.GetSpeedKmh());
                string cpText = string.Empty + realCheckpoint;
                SetSpeedText(cpText);
            }
        }

        /// <summary>
        /// Shows "1/1" until the mode reports a lap above 0, then shows current/total, such as
        /// "2/3". In time-attack mode this is replaced by the race data's Laps with no decimals
        /// plus "m".
        /// </summary>
        protected virtual void GetDepth()
        {
            if (lapPanel.GetActive())
            {
                string textNum = "1/1";
                if (session.GetRaceMode().GetCurrentLap() > 0)
                {
                    int textNum1 = session.GetRaceMode().GetCurrentLap();
                    int textNum2 = session.GetRaceMode().GetTotalLaps();
                    textNum = textNum1 + "/" + textNum2;
                }
                if (session.GetRaceMode() is TimeAttackMode)
                {
                    string text = session.GetRaceData().Laps.ToString("0") + "m";
                    textNum = string.Empty + text;
                }
                this.SetLapText(textNum);
            }
        }

        /// <summary>
        /// Shows nothing above 300 s. For example, 125.7 gives 2 minutes and (int)(125.7 - 120) = 5
        /// seconds, so the text is "2:05".
        /// </summary>
        public void ShowCountdown(float unityCountdown)
        {
            if (unityCountdown <= 300f)
            {
                int minutes = (int)unityCountdown / 60;
                int seconds = (int)(unityCountdown - minutes * 60);
                string text = minutes + ":" + seconds.ToString("00");
                timerPanel.SetActive(true);
                SetTimerText(text);
            }
        }

        /// <summary>
        /// Shows live elapsed time, clamped at 0 and converted to milliseconds, so 12.3456 s
        /// becomes 12345. It is skipped in FINISHED and CHECKPOINT so that the frozen time stays on
        /// screen.
        /// </summary>
        protected void GetActivationLevel()
        {
            if ((this.currentState != HudState.FINISHED) && (this.currentState != HudState.CHECKPOINT))
            {
                float tracktimeSeconds = raceClock.GetElapsedTime();
                tracktimeSeconds = Mathf.Max(tracktimeSeconds, 0f);
                this.ShowRaceTime((int)(tracktimeSeconds * 1000f));
            }
        }

        /// <summary>
        /// Shows gates passed out of the star part count, such as "3/10".
        /// </summary>
        protected virtual void GetParent()
        {
            if (positionPanel.GetActive())
            {
                int currentCheckpointNumber = session.GetRaceMode().GetGatesPassed();

                int totalCheckpoints = session.GetRaceMode().GetStarPartCount();

                string text = currentCheckpointNumber + "/" + totalCheckpoints;

                SetPositionText(text);
            }
        }

        /// <summary>
        /// In time-attack mode, once the mode's elapsed time is below 5, it is written into the
        /// bonus text each frame until FINISHED.
        /// </summary>
        protected virtual void GetPreviousSibling()
        {
            if (session.GetRaceMode() is TimeAttackMode)
            {
                float remaining = session.GetRaceMode().GetElapsedTime();
                if (remaining < 5f && currentState != HudState.FINISHED)
                {
                    SetBonusText(remaining.ToString("0.0"));
                }
            }
        }

        /// <summary>
        /// Runs the countdowns first; any of them can call SetState(RACING), which can become
        /// FINISHED once the session stops. The text refreshes then use whatever state results.
        /// </summary>
        protected virtual void UpdateFrame()
        {
            frameTime = hudManager.AddSingletonChild() ? 0f : Time.deltaTime;
            if (startDelay > 0f)
            {
                startDelay -= frameTime;
                if (startDelay <= 0f)
                {
                    SetState(HudState.RACING);
                }
            }
            if (focusTimer > 0f)
            {
                focusTimer -= frameTime;
                if (focusTimer <= 0f)
                {
                    SetState(HudState.RACING);
                }
            }
            if (checkpointTimer > 0f)
            {
                checkpointTimer -= frameTime;
                if (checkpointTimer <= 0f)
                {
                    SetState(HudState.RACING);
                }
            }
            if (missedGateTimer > 0f)
            {
                missedGateTimer -= frameTime;
                if (missedGateTimer <= 0f)
                {
                    distancePanel.SetActive(false);
                }
            }
            RefreshRivalFinish();
            GetActivationLevel();
            RefreshPreCheckpoint();
            UpdateSpeed();
            GetDepth();
            GetParent();
            UpdateProgress();
            GetPreviousSibling();
        }

        /// <summary>
        /// Turns a zero time into dashes only in PRE_CHECKPOINT and CHECKPOINT. Other states keep
        /// the formatted text.
        /// </summary>
        private string UpdateUITimeZero(int time, string text)
        {
            if (time == 0)
            {
                if (currentState == HudState.PRE_CHECKPOINT || currentState == HudState.CHECKPOINT)
                {
                    return "--:--.---";
                }
            }
            return text;
        }

        /// <summary>
        /// Caches the object named "Hud" once found. While it is missing, each call searches again
        /// and logs.
        /// </summary>
        private GameObject findHudGameObject()
        {
            if (hudObject != null)
            {
                return this.hudObject;
            }
            hudObject = GameObject.Find("Hud");
            if (this.hudObject == null)
            {
                E.Logger.b("gameobject Hud not found", (UnityEngine.Object)null);
            }
            return this.hudObject;
        }

        /// <summary>
        /// Single pass over all ghost entries that have a record, keeping the fastest and
        /// second-fastest totals. For example, totals 5000, 4000, 6000 give leader 1 and second 0.
        /// With 4000 then 5000, the second entry is taken because previousTime is still 0.
        /// </summary>
        private void SetupGhostBehaviours()
        {
            leaderIndex = -1;
            secondRivalIndex = -1;

            int fastestTime = 0;
            int previousTime = 0;

            int fastestIndex = -1;
            int secondIndex = -1;

            for (int ghostIndex = 0; ghostIndex < hudManager.ghostManager.Count(); ghostIndex++)
            {
                b.RaceRecord ghostState = hudManager.ghostManager.GetSkierEntry(ghostIndex).Record;
                if (ghostState != null)
                {
                    int ghostTime = ghostState.GetCheckpointTotal();
                    if (fastestTime == 0 || ghostTime < fastestTime)
                    {
                        previousTime = fastestTime;
                        secondIndex = fastestIndex;

                        fastestTime = ghostTime;
                        fastestIndex = ghostIndex;
                    }
                    else if (previousTime == 0 || ghostTime > fastestTime && ghostTime < previousTime)
                    {
                        previousTime = ghostTime;
                        secondIndex = ghostIndex;
                    }
                }
            }
            if (fastestIndex > -1)
            {
                this.leaderIndex = fastestIndex;
            }

            if (secondIndex > -1)
            {
                this.secondRivalIndex = secondIndex;
            }
        }

        /// <summary>
        /// Returns to UNINITIALIZED and zeroes the countdowns. missedGateTimer, leaderIndex and
        /// secondRivalIndex keep their values.
        /// </summary>
        private void restart()
        {
            currentState = HudState.UNINITIALIZED;
            focusTimer = 0f;
            checkpointTimer = 0f;
            startDelay = 0f;
            pendingTime = 0f;
            lastSplitIndex = -1;
            rivalsStopped = false;
        }

        /// <summary>
        /// The player name is the translated nickname for the default profile, otherwise the
        /// session record's Track.aob. The ghost name comes from the ghost's Track.aob and is
        /// translated only when it equals the default offline nickname.
        /// </summary>
        private void SetupPlayerNames()
        {
            Magic.Game.Common.Profile.XmlProfile settings = F.SceneState.TickGuarded<h.ProfileStore>().GetCurrentProfile();

            playerName = settings.IsDefaultProfile ? e.StringTable.Translate(settings.Player.Nickname) : session.GetRaceData().Track.aob;

            ghostName = string.Empty;

            if (ghostLap != null)
            {
                ghostName = ghostLap.Track.aob;
                if (ghostName.Equals(F.SceneState.TickGuarded<h.OfflineProfileStore>().GetDefaultOfflineProfile().Nickname))
                {
                    ghostName = e.StringTable.Translate(ghostName);
                }
            }
        }

        #region HUD class
        /// <summary>
        /// Wraps a scene object looked up by name at construction. If no object is found,
        /// panelObject stays null, so GetActive and SetActive require it to exist.
        /// </summary>
        public class HudPanel
        {
            public string objectName;
            public GameObject panelObject;
            public Vector2 screenPosition;

            public Vector2 baseScale;
            public TextMesh Text;

            public HudPanel(string name)
            {
                objectName = name;
                panelObject = GameObject.Find(objectName);
                if (panelObject != null)
                {
                    Text = panelObject.GetComponentInChildren<TextMesh>();
                    Vector3 pos = panelObject.transform.position;
                    Vector3 scale = panelObject.transform.localScale;
                    // Stored as fractions of the reference size; x = 480 gives 0.5.
                    screenPosition = new Vector2(pos.x / ReferenceWidth, pos.y / ReferenceHeight);
                    baseScale = new Vector2(scale.x, scale.y);
                }
            }

            public bool GetActive()
            {
                return panelObject.activeSelf;
            }

            public void SetActive(bool active)
            {
                panelObject.SetActive(active);
            }

            /// <summary>
            /// Positions the panel by screen fractions; for example, 0.5 on a 1920-wide screen
            /// gives x = 960. Scales above 1 grow by half as much, so 2 becomes 1.5, while smaller
            /// scales are used as given.
            /// </summary>
            public virtual void Layout(float scale, float aspectRatio)
            {
                float x = Screen.width * screenPosition.x;
                float y = Screen.height * screenPosition.y;
                float factor = scale;
                if (scale > 1f)
                {
                    float extra = scale - 1f;
                    extra *= 0.5f;
                    factor = 1f + extra;
                }
                panelObject.transform.localScale = new Vector3(baseScale.x * factor, baseScale.y * factor, 1f);
                panelObject.transform.position = new Vector3(x, y, 1f);
            }
        }
        #endregion HUD class

        /// <summary>
        /// SetState's switch has a case for every value except UNINITIALIZED, which only restart
        /// sets.
        /// </summary>
        public enum HudState
        {
            UNINITIALIZED,
            BEFORE_STARTING,
            STARTING,
            RACING,
            PRE_CHECKPOINT,
            CHECKPOINT,
            FOCUS,
            FINISHED
        }
    }
}
