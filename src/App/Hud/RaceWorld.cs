/*
 * Owns one race: the bikers, the track physics, the feature map, the world state and the track
 * camera, all advanced by a fixed-step tick clock. InitWorld binds a scene root, and AddBiker
 * creates live or ghost bikers and assigns player and focus. StartRace sets the race active. From
 * then on Update turns frame time into a whole number of fixed StepSimulation ticks plus an
 * interpolation fraction, which is used for biker poses, scheduled frame work and the camera.
 * Update also pauses or resumes non-player bikers by their distance from the player or by a
 * recorded finish tick. Reset and ResetBikers clear state for another run.
 */
using App.Achievements;
using App.RaceResults;
using Physics;
using Startup;
using System.Collections.Generic;
using UnityEngine;
using Logger = Core.Logger;

namespace App.Hud
{
    public class RaceWorld
    {
        public List<BikerController> Bikers;

        /// <summary>
        /// Target simulation time in seconds, advanced by clamped frame time. Reset sets it to
        /// -1.3, so the first 1.3 s of an active race run no ticks.
        /// </summary>
        public float SimulationTime;

        public float FrameDelta;

        /// <summary>
        /// Upper bound on a frame's time, capping how many catch-up ticks a single slow frame can
        /// cause.
        /// </summary>
        public float MaxFrameDelta = 0.1f;

        public BikerController PlayerBiker;

        /// <summary>
        /// Index in Bikers of the latest non-ghost biker added.
        /// </summary>
        private int mLocalBikerId;
        
        public GameObject CameraObject;

        public List<float> Samples = new List<float>();

        public bool IsReady;

        public BikerController FocusBiker;

        public float ElapsedWeight;

        public ScriptSoundGroup AmbientSound;
        public ScriptSoundGroup TrackMusic;

        protected bool IsSpectatorOnly;
        
        private IsometricCam mCams;

        public bool IsDebugMode;

        private bool mLevelFinished;
        
        private Magic.Game.Common.User.GameMode mGameMode;

        private string mTrackName;

        private string mTrackType;

        private FeatureMap mFeatureMap;

        private InteractiveManager mWorldState;

        private int mTrack;

        private bool mHasTime;

        private CollisionShapeBuilder mPhysicTrack;

        private RigCollisionSources mTelemetry;

        private LevelSetup mTrackSetup;

        private PhysicsWorld mIphysicWorld;

        private FeatureMaterialList mMaterialList;

        private float mDeltaTimeCounter;

        protected const float BaseSpeed = 100.0f;

        protected const float UnitScale = 1.0f;

        /// <summary>
        /// Used only to report a fatal error when no track camera is found.
        /// </summary>
        private RaceManager TimerTrack = SceneState.TickGuarded<RaceManager>();

        public RaceWorld(string trackName, string trackType, Magic.Game.Common.User.GameMode mode, int trackIndex, bool spectatorOnly = false)
        {
            this.mTrackType = trackType;
            this.mTrackName = trackName;

            this.GameMode = mode;
            this.RaceIndex = trackIndex;
            this.IsSpectatorOnly = spectatorOnly;

            Bikers = new List<BikerController>();

            // The tick clock is built and initialized here, before any biker is added, since
            // bikers take it at construction.
            this.TickClock = new ConstraintHost(30.0f);
            this.TickClock.Init();

            this.WorldState = new InteractiveManager();
        }

        /// <summary>
        /// The focus biker, the name the race screens use.
        /// </summary>
        public BikerController ni
        {
            get
            {
                return this.FocusBiker;
            }
        }

        /// <summary>
        /// The player biker, the name the race screens use.
        /// </summary>
        public BikerController ng
        {
            get
            {
                return this.PlayerBiker;
            }
        }

        /// <summary>
        /// The track camera object, the name the race screens use.
        /// </summary>
        public GameObject nh
        {
            get
            {
                return this.CameraObject;
            }
        }

        public FeatureMap FeatureMap
        {
            get
            {
                return this.mFeatureMap;
            }
            protected set
            {
                this.mFeatureMap = value;
            }
        }

        public InteractiveManager WorldState
        {
            get
            {
                return this.mWorldState;
            }
            protected set
            {
                this.mWorldState = value;
            }
        }

        public int PlayerIndex
        {
            get
            {
                return this.mLocalBikerId;
            }
        }

        public Magic.Game.Common.User.GameMode GameMode
        {
            get
            {
                return this.mGameMode;
            }
            protected set
            {
                this.mGameMode = value;
            }
        }

        public int RaceIndex
        {
            get
            {
                return this.mTrack;
            }
            protected set
            {
                this.mTrack = value;
            }
        }

        public bool IsRaceActive
        {
            get
            {
                return this.mHasTime;
            }
            protected set
            {
                this.mHasTime = value;
            }
        }

        public CollisionShapeBuilder TrackPhysics
        {
            get
            {
                return this.mPhysicTrack;
            }
            protected set
            {
                this.mPhysicTrack = value;
            }
        }

        public RigCollisionSources Telemetry
        {
            get
            {
                return this.mTelemetry;
            }
            protected set
            {
                this.mTelemetry = value;
            }
        }

        public LevelSetup LevelSetup
        {
            get
            {
                return this.mTrackSetup;
            }
            protected set
            {
                this.mTrackSetup = value;
            }
        }

        public PhysicsWorld TickClock
        {
            get
            {
                return this.mIphysicWorld;
            }
            protected set
            {
                this.mIphysicWorld = value;
            }
        }

        public FeatureMaterialList FeatureMaterials
        {
            get
            {
                return this.mMaterialList;
            }
            protected set
            {
                this.mMaterialList = value;
            }
        }

        public float Interpolation
        {
            get
            {
                return this.mDeltaTimeCounter;
            }
            protected set
            {
                this.mDeltaTimeCounter = value;
            }
        }

        /// <summary>
        /// Returns the new biker's index in Bikers. The object name is the prefix plus the current
        /// count, so the third biker added as a ghost is "BikerGhost_2".
        /// </summary>
        public int AddBiker(RaceRecord record, bool isGhost)
        {
            Logger.Log(LogCat.PHYSICS, "create biker");
            string text = (!isGhost) ? "BikerLive_" : "BikerGhost_";

            text += Bikers.Count;

            // In spectator-only mode every biker, ghosts included, counts as local; otherwise only
            // non-ghosts do.
            bool is_local = true;

            if (!this.IsSpectatorOnly)
            {
                is_local = is_local && !isGhost;
            }

            BikerController bike = new BikerController("BikerModel", text, this.TickClock, record, this, is_local);
            bike.SpawnModel(isGhost);
            bike.UpdateCamera();
            // Places the model at the full current pose before any tick runs.
            bike.ApplyInterpolation(0f, 1f);
            bike.EnableRagdoll = IsDebugMode;

            int num = Bikers.Count;

            Bikers.Add(bike);

            // Each non-ghost biker replaces the previous player and focus biker and takes the
            // camera.
            if (!isGhost)
            {
                PlayerBiker = bike;
                FocusBiker = bike;
                mLocalBikerId = num;

                this.SetFirstPersonCameraFocus(PlayerBiker);
            }

            return num;
        }

        /// <summary>
        /// Reset runs before the tick clock restart, because Reset itself resets the clock and
        /// re-adds the track shapes.
        /// </summary>
        public void RestartWorld()
        {
            Reset();
            this.TickClock.Restart();
        }

        /// <summary>
        /// Index 0 tries the plain name and then its lower-case form. Otherwise, or if neither is
        /// found, the index is appended: ("Track", 2) tries "Track2" and then "track2".
        /// </summary>
        public static GameObject FindRootObject(string name, int index)
        {
            GameObject found;

            if (index == 0)
            {
                found = GameObject.Find(name);

                if (found == null)
                {
                    found = GameObject.Find(name.ToLower());
                }

                if (found != null)
                {
                    return found;
                }
            }

            name += index;

            found = GameObject.Find(name);

            if (found != null)
            {
                return found;
            }

            return GameObject.Find(name.ToLower());
        }

        /// <summary>
        /// Points every other biker's DistanceFader and BikerAppearance components at the player's
        /// model transform; it does nothing without a player or with a single biker.
        /// </summary>
        public void BindGhostsToPlayer()
        {
            if (PlayerBiker != null && Bikers.Count > 1)
            {
                foreach (BikerController biker in Bikers)
                {
                    if (biker != PlayerBiker)
                    {
                        DistanceFader[] faders = biker.ModelObject.GetComponentsInChildren<DistanceFader>();

                        if (faders != null)
                        {
                            foreach (DistanceFader fader in faders)
                            {
                                fader.Target = PlayerBiker.ModelObject.transform;
                            }
                        }

                        BikerAppearance[] appearances = biker.ModelObject.GetComponentsInChildren<BikerAppearance>();

                        if (appearances != null)
                        {
                            foreach (BikerAppearance appearance in appearances)
                            {
                                appearance.Target = PlayerBiker.ModelObject.transform;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The steps run in order, and any error return leaves IsReady false. Level setup and track
        /// switch come first, then materials, collision data, camera and world state, with the
        /// feature map and sounds last. A missing feature map is logged but does not stop setup.
        /// </summary>
        public void InitWorld(GameObject root)
        {
            Logger.Log(LogCat.PHYSICS, "init world");

            if (root == null)
            {
                Logger.LogError("root is null", null);
                return;
            }

            this.LevelSetup = root.GetComponent<LevelSetup>();
            if (this.LevelSetup == null)
            {
                Logger.LogError("InitWorld, ERROR: level setup script not found on node " + root.name, null);
                return;
            }

            if (this.LevelSetup.SwitchToTrack(this.GameMode, this.RaceIndex) == false)
            {
                Logger.LogError("InitWorld, ERROR: could not find matching gamemode for " + this.GameMode + ", idx " + this.RaceIndex + " in tracksetup", null);
                return;
            }

            this.FeatureMaterials = root.GetComponentInChildren<FeatureMaterialList>();
            if (this.FeatureMaterials == null)
            {
                Logger.LogError("InitWorld, ERROR: feature materials list prefab is missing!", null);
                // A missing material list is logged and replaced by an empty component added to
                // the root, so the collision builder still gets one.
                this.FeatureMaterials = root.AddComponent<FeatureMaterialList>();
            }

            Logger.LogLine(LogCat.PHYSICS, "Initialized PhysicTrack.", null);

            // Collision data is built only once; later InitWorld calls reuse the existing
            // TrackPhysics.
            if (this.TrackPhysics == null)
            {
                this.TrackPhysics = new CollisionShapeBuilder(this.TickClock, mTrackName, mTrackType, this.LevelSetup, this.FeatureMaterials);
                this.TrackPhysics.LoadCollisionData();

                if (this.IsDebugMode)
                {
                    this.TrackPhysics.SetCollisionEnabled(true);
                }
            }

            // The camera node is looked up as "Camera" first, then "TrackCam"; without either the
            // race cannot run and a fatal error is raised.
            Transform trans = root.transform.Find("Camera");

            if (trans == null)
            {
                trans = root.transform.Find("TrackCam");
            }

            if (trans != null)
            {
                this.CameraObject = trans.gameObject;
                this.mCams = CameraObject.GetComponent<IsometricCam>();
                //Make sure it's enabled
                this.CameraObject.GetComponentInChildren<Camera>().enabled = true;
            }
            else
            {
                Logger.LogError("InitWorld, ERROR: could not find Camera, please make sure its named 'Camera' or 'TrackCam'", null);
                TimerTrack.HandleFatalError();
                return;
            }

            this.WorldState.Initialize(this);

            this.InitFeatureMap();

            Transform soundAmbientTransform = root.transform.FindChild("AmbientSound");

            if (soundAmbientTransform != null)
            {
                AmbientSound = soundAmbientTransform.GetComponent<ScriptSoundGroup>();
            }

            Transform soundMusicTransform = root.transform.FindChild("TrackMusic");

            if (soundMusicTransform != null)
            {
                TrackMusic = soundMusicTransform.GetComponent<ScriptSoundGroup>();
            }

            IsReady = true;
        }

        public void RebindGhosts()
        {
            this.BindGhostsToPlayer();
        }

        public void OnIdle()
        {
        }

        /// <summary>
        /// Destroys every biker model and empties the list, so AddBiker must be called again before
        /// racing. The track collision shapes are re-added after the physics reset, and the race is
        /// left inactive and unfrozen.
        /// </summary>
        public void Reset()
        {
            Logger.Log(LogCat.PHYSICS, "raceworld reset");

            foreach (BikerController current in Bikers)
            {
                current.DestroyModel();
            }
            Bikers.Clear();

            PlayerBiker = null;
            FocusBiker = null;

            this.SimulationTime = -1.3f;

            this.TickClock.WorldTimeCounter = 0;
            this.TickClock.Reset();

            FrameScheduler.Clear();

            if (this.TrackPhysics != null)
            {
                this.TrackPhysics.AddShapesToWorld();
            }

            if (mCams != null)
            {
                mCams.SetFollowTarget(null);
            }

            this.WorldState.Reset();

            this.IsRaceActive = false;
            mLevelFinished = false;
        }

        /// <summary>
        /// Unlike Reset, keeps the bikers and their models and resets each in place, along with the
        /// world state and scheduled frame work.
        /// </summary>
        public void ResetBikers()
        {
            this.WorldState.Reset();

            FrameScheduler.Clear();

            foreach (BikerController biker in Bikers)
            {
                biker.Reset();
            }
        }

        /// <summary>
        /// With timing on, the focus biker keeps its own race credit; otherwise it is given
        /// numLaps. Every other biker keeps its own credit.
        /// </summary>
        public void ApplyPlacement(int numLaps, bool timing)
        {
            if (FocusBiker != null)
            {
                FocusBiker.SetCredit(timing ? FocusBiker.GetRaceData().Credit : numLaps);
            }

            foreach (BikerController biker in Bikers)
            {
                if (biker != FocusBiker)
                {
                    biker.SetCredit(biker.GetRaceData().Credit);
                }
            }
        }

        public void StartRace()
        {
            this.IsRaceActive = true;

            foreach (BikerController current in Bikers)
            {
                current.Start();
            }
        }

        /// <summary>
        /// All bikers tick before the counter advances, so a tick's physics is numbered by the
        /// counter's value before the increment. Poses update afterwards. After Freeze the bikers
        /// keep ticking, but world state and camera stop being driven.
        /// </summary>
        protected void StepSimulation()
        {
            foreach (BikerController current in Bikers)
            {
                current.FixedTick();
            }

            this.TickClock.WorldTimeCounter++;

            foreach (BikerController current in Bikers)
            {
                current.UpdatePose();
            }

            if (mLevelFinished)
            {
                return;
            }

            this.WorldState.Update();
            // Reads PlayerBiker without a null check, so a player biker must exist once the race
            // is active and unfrozen.
            mCams.FollowTarget(TickClock.FixedDeltaTime());
            mCams.TargetDirection = PlayerBiker.GetCameraPosition().ToVector3();
            mCams.TargetVelocity = PlayerBiker.GetBikePosition().ToVector3();
        }

        /// <summary>
        /// Stores the current tick in the focus biker's Penalties only when it is not already
        /// positive, so the first call's tick is kept.
        /// </summary>
        public void MarkFinishTick()
        {
            if (FocusBiker.GetRaceData().Penalties <= 0)
            {
                FocusBiker.GetRaceData().Penalties = this.TickClock.WorldTimeCounter;
            }
        }

        public void Freeze()
        {
            mLevelFinished = true;
        }

        /// <summary>
        /// While inactive, only redraws the bikers with the last frame time and a full pose.
        /// </summary>
        public void Update()
        {
            if (!this.IsRaceActive)
            {
                foreach (BikerController currentBiker in Bikers)
                {
                    currentBiker.ApplyInterpolation(FrameDelta, 1.0f);
                }

                return;
            }

            this.FrameDelta = Time.deltaTime;

            if (this.FrameDelta > MaxFrameDelta)
            {
                this.FrameDelta = MaxFrameDelta;
            }

            this.SimulationTime += this.FrameDelta;

            // Steps run for the whole fixed intervals between target and simulated time. With a
            // fixed step of 0.02 and a gap of 0.05, j is 2 and Interpolation is 0.5. A negative
            // gap truncates to zero steps.
            float num = this.SimulationTime - this.TickClock.SimulatedTime();
            int j = (int)(num / this.TickClock.FixedDeltaTime());

            // QA mode forces 50 ticks per frame and debug mode 10, whatever the real time gap.
            if (Logger.IsQAMode())
            {
                j = 50;
            } else
                if (Logger.IsDebug)
                {
                    j = 10;
                }

            this.Interpolation = (num - (float)j * this.TickClock.FixedDeltaTime()) / this.TickClock.FixedDeltaTime();

            for (int i = 0; i < j; i++)
            {
                this.StepSimulation();
            }

            // After stepping, the leftover gap as a fraction of one step, clamped to 0..1, blends
            // each biker between its last two poses.
            float lerp = (this.SimulationTime - this.TickClock.SimulatedTime()) / this.TickClock.FixedDeltaTime();

            lerp = Mathf.Max(0f, lerp);
            lerp = Mathf.Min(1f, lerp);

            foreach (BikerController current in Bikers)
            {
                if (current != PlayerBiker && PlayerBiker != null)
                {
                    int gc = current.GetRaceData().Penalties;

                    // A positive finish tick earlier than the current tick pauses a non-player
                    // biker for good, whatever its distance.
                    if (gc > 0 && gc < this.TickClock.WorldTimeCounter)
                    {
                        if (!current.IsSuspended)
                        {
                            current.Pause();
                        }
                    }
                    else
                    {
                        Vector3 vector = current.RotationTracker.GetPosition().ToVector3() - PlayerBiker.RotationTracker.GetPosition().ToVector3();
                        // Distances are compared squared. With a PhysicsHistoryLength of 50, a
                        // biker pauses beyond 2500 squared units from the player and resumes once
                        // back inside.
                        if (!current.IsSuspended && vector.sqrMagnitude > current.PhysicsHistoryLength * current.PhysicsHistoryLength)
                        {
                            current.Pause();
                        }
                        else if (current.IsSuspended && vector.sqrMagnitude < current.PhysicsHistoryLength * current.PhysicsHistoryLength)
                        {
                            current.Resume();
                        }
                    }
                }
                else
                {
                    if (current == PlayerBiker)
                    {
                        int gc = current.GetRaceData().Penalties;
                        // Once the player's recorded finish tick is behind the current tick,
                        // Unity's time scale is set to zero, which stops Time.deltaTime from
                        // advancing.
                        if (gc > 0 && gc < this.TickClock.WorldTimeCounter)
                        {
                            Time.timeScale = 0.0f;
                        }
                    }
                }

                current.ApplyInterpolation(this.FrameDelta, lerp);
            }

            FrameScheduler.Interpolate(lerp);

            this.SetCameraValues(lerp);
        }

        /// <summary>
        /// Returns false, after logging, when the level setup names no feature map object or that
        /// object lacks the component.
        /// </summary>
        private bool InitFeatureMap()
        {
            if (this.LevelSetup.FeatureMap == null)
            {
                Logger.LogErrorLine("InitFeatureMap: no featuremap object assigned in TrackSetup", null);
                return false;
            }

            this.FeatureMap = this.LevelSetup.FeatureMap.GetComponent<FeatureMap>();
            if (this.FeatureMap == null)
            {
                Logger.LogError("InitFeatureMap: no featuremap component found on featuremap object", null);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads PlayerBiker for the direction, so it relies on AddBiker having set the player
        /// before the call.
        /// </summary>
        void SetFirstPersonCameraFocus(BikerController biker)
        {
            if (mCams != null)
            {
                mCams.Target = biker.CamTarget;
                mCams.SetFollowTarget(biker.BodyTracker);

                mCams.TargetDirection = PlayerBiker.GetCameraPosition().ToVector3();

                mCams.Reset();
                mCams.FollowTarget(0.0f);
                mCams.FollowTarget(0.0f);
                mCams.Pause = false;
                mCams.ApplyInterpolatedPose(1.0f);
            }
        }

        /// <summary>
        /// After Freeze the camera is left as it is. Without a player, the angle and first-person
        /// settings are still updated but the interpolated pose is not applied.
        /// </summary>
        private void SetCameraValues(float lerp)
        {
            if (mLevelFinished == true)
            {
                return;
            }

            mCams.SetTargetAngle(FrameDelta);
            mCams.IsFirstPersonFlying = false;
            mCams.FirstPersonSpeed = 0f;

            if (this.PlayerBiker == null)
            {
                return;
            }

            mCams.ApplyInterpolatedPose(lerp);
        }
    }
}
