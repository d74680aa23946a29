/*
 * Base scene state for a race. It holds game mode, positions, track, weather, a countdown, and
 * pause and load flags, and controls Unity's Time.timeScale. StartCountdown stores a start state
 * and an absolute end time on the Logger.i() clock, and GetRemainingTime measures against it.
 * GetChildrenOfType is true while more than 660 remain, which AchievementManager.CreateScriptProxy
 * requires before sending achievements; it uses GetStartState as the credit. Static helpers map
 * RaceType to RaceData.DataType and GhostType.
 */
namespace App.Gameplay
{
    using App.Configuration;
    using Core;
    using Startup;
    using Magic.Game;
    using Magic.Game.Common.User;
    using UnityEngine;

    public abstract class RaceState : CleanupScreen
    {
        private const float RaceTimeLimit = 660f;
        public GameMode RaceGameMode;
        public int StartPosition;
        public int Position;
        public string TrackId;
        public Weather Weather;
        /// <summary>
        /// Scale chosen through SetTimeScale. OnPauseChanged restores it when unpausing.
        /// </summary>
        private float timeScale;
        private int startState;
        private float countdownEndTime;
        private RaceType raceType;
        private bool paused;
        private bool loaded;

        protected RaceState()
        {
        }

        /// <summary>
        /// r is a duration turned into an absolute end, e.g. r 30 at clock 100 gives 130.
        /// </summary>
        public virtual void StartCountdown(int q, float r)
        {
            this.SetStartState(q);
            this.SetCountdownEndTime((r + Logger.i()));
        }

        public static RaceData.DataType ToDataType(RaceType q)
        {
            switch (q)
            {
                case RaceType.TRAINING:
                    return RaceData.DataType.DATATYPE_TRAINING;

                case RaceType.QUALIFYING:
                    return RaceData.DataType.DATATYPE_QUALIFYING;

                case RaceType.TOURNAMENT:
                    return RaceData.DataType.DATATYPE_TOURNAMENT;

                // Friend matches are stored under the same data type as closed tournaments.
                case RaceType.FRIENDMATCH:
                case RaceType.TOURNAMENT_CLOSED:
                    return RaceData.DataType.DATATYPE_TOURNAMENT_CLOSED;

                case RaceType.CASH:
                    return RaceData.DataType.DATATYPE_CASH;

                // Private tournaments share the qualifying data type, but ToGhostType gives them
                // their own ghost type.
                case RaceType.PRIVATETOURNAMENT:
                    return RaceData.DataType.DATATYPE_QUALIFYING;

                case RaceType.DUEL_PUBLIC:
                case RaceType.DUEL_FRIEND:
                    return RaceData.DataType.DATATYPE_DUEL;
            }
            // Unlisted race types are logged and return DATATYPE_NONE (-1).
            Logger.a("ConvertRaceTypeToDataType(): RaceType '" + q + "' not supported", null);
            return RaceData.DataType.DATATYPE_NONE;
        }

        public static GhostType ToGhostType(RaceType q)
        {
            switch (q)
            {
                case RaceType.TRAINING:
                    return GhostType.TRAINING;

                case RaceType.QUALIFYING:
                    return GhostType.QUALIFYING;

                case RaceType.TOURNAMENT:
                case RaceType.TOURNAMENT_CLOSED:
                    return GhostType.TOURNAMENT;

                case RaceType.PRIVATETOURNAMENT:
                    return GhostType.PRIVATETOURNAMENT;
            }
            // Cash, duel and friend matches fall through to UNDEFINED without a log line.
            return GhostType.UNDEFINED;
        }

        public virtual void OnLoadedChanged(bool q)
        {
            this.SetLoaded(q);
        }

        public virtual void OnPauseChanged(bool q)
        {
            // The flag is set first because the next line reads it back through AddSingletonChild.
            this.SetPaused(q);
            // Paused sets scale 0; unpausing brings back the remembered scale, not necessarily 1.
            Time.timeScale = this.AddSingletonChild() ? 0f : this.timeScale;
        }

        public abstract void Begin();

        public void SetTimeScale(float q)
        {
            this.timeScale = q;
            Time.timeScale = q;
        }

        public override void OnActivate()
        {
            base.OnActivate();
            this.RaceGameMode = GameMode.DEFAULT;
            this.SetStartState(0);
            this.SetCountdownEndTime(0f);
            this.timeScale = 1f;
            // LOD stays disabled from activation until OnLateEnable turns it back on.
            Lod.Enabled = false;
        }

        protected override void OnLateEnable()
        {
            base.OnLateEnable();
            // The camera transform is cleared when LOD is re-enabled, before any later assignment.
            Lod.CameraTransform = null;
            Lod.Enabled = true;
        }

        protected void SetStartState(int q)
        {
            this.startState = q;
        }

        public int GetStartState()
        {
            return this.startState;
        }

        public float GetCountdownEndTime()
        {
            return this.countdownEndTime;
        }

        protected void SetCountdownEndTime(float q)
        {
            this.countdownEndTime = q;
        }

        public float GetRemainingTime()
        {
            // The result becomes negative once the countdown has passed.
            return (this.GetCountdownEndTime() - Logger.i());
        }

        public RaceType GetNextSibling()
        {
            return this.raceType;
        }

        protected void SetRaceType(RaceType q)
        {
            this.raceType = q;
        }

        public bool GetChildrenOfType()
        {
            // Example: end 800 and clock 100 leave 700, which is above 660, so this returns true.
            return (this.GetRemainingTime() > 660f);
        }

        public bool AddSingletonChild()
        {
            return this.paused;
        }

        protected void SetPaused(bool q)
        {
            this.paused = q;
        }

        public bool CreateScriptProxy()
        {
            return this.loaded;
        }

        protected void SetLoaded(bool q)
        {
            this.loaded = q;
        }

        /// <summary>
        /// True in a replay, the name the HUD and menus use for CreateScriptProxy.
        /// </summary>
        public bool aK()
        {
            return this.CreateScriptProxy();
        }

        public float PreUpdate()
        {
            // Returns the same 660 used as the threshold in GetChildrenOfType.
            return 660f;
        }

        public enum GhostType
        {
            PRIVATETOURNAMENT = 3,
            QUALIFYING = 1,
            QUANTITY = 5,
            SAVED = 4,
            TOURNAMENT = 2,
            TRAINING = 0,
            UNDEFINED = -1
        }
    }
}
