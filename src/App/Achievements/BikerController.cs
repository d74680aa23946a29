/*
 * Owns one rider: a physics runner built over a PhysicsWorld, a game mode chosen from the
 * configured GameMode, a RaceRecord whose telemetry supplies the inputs, and a spawned model with
 * animator, shadow, skidmarks and ragdoll bodies. FixedTick handles each physics step. Recorded
 * presses for the step become runner inputs and the runner advances. Positions are then logged or
 * checked against telemetry, race timing goes into the RaceRecord, and crash transitions switch
 * the model between animated and ragdoll. UpdatePose and ApplyInterpolation then move the camera
 * trackers, shadow, skidmarks, root transform and animation. SpawnModel must run before those
 * calls, because it creates the animator, skidmark list and colliders they use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Magic.Game.Common.User;
using UnityEngine;
using App.Configuration;
using ClientUpdate;
using App.Hud;
using Physics;
using App2;
using Logger = Core.Logger;

namespace App.Achievements
{
	public class BikerController
	{
		/// <summary>
		/// Skid materials split the 0..1 range into this many equal bands; material m uses m/6 to
		/// (m+1)/6.
		/// </summary>
		public const int SkidSlotCount = 6;

		public BikerBaseSetup BaseSetup;
		public Transform CamTarget;
		public CameraControl BodyTracker;
		public CameraControl RotationTracker;
		public bool IsStopped;
		public bool IsSuspended;
		public int PhysicsHistoryLength;
		public GameObject ModelObject;
		public bool IsBikeVisible;
		public bool IsRagdollActive;
		public bool EnableRagdoll;

		protected int LapCounter;
		protected GameModeBase RaceMode;
		/// <summary>
		/// Latest value for each telemetry field (see ApplyRaceEvents); FixedTick copies these onto
		/// the runner every step.
		/// </summary>
		protected float LeanInput;
		protected float FrontLiftInput;
		protected float BrakeInput;
		protected float SteerInput;
		protected float ThrottleInput;
		private string bikerName;
		protected bool IsPlayerControlled;
		private string modelResourceName;
		/// <summary>
		/// True when the RaceRecord already holds state events. FixedTick then compares positions
		/// with them instead of recording new ones.
		/// </summary>
		private bool hasRecordedPositions;
		protected Transform BikeRoot;
		protected RunnerBase.RunnerState PreviousState;    // previous physics state for resetting actions
		private bool isDualController;
		private BikerAnimator animator;
		protected ShadowBlobCaster ShadowCaster;
		private List<Skidmarks> skidmarkComponents;
		private List<Collider> colliders;
		/// <summary>
		/// Makes FreezeRigidbodies act only once per crash; SetCrashed clears it when the crash
		/// ends.
		/// </summary>
		private bool rigidbodiesFrozen;
		/// <summary>
		/// Velocity given to every rigidbody when the ragdoll starts, derived from the position
		/// delta read before the crashing step.
		/// </summary>
		private Vector3 crashVelocity;
		/// <summary>
		/// Crash flag as of the last UpdatePose; FixedTick compares it with the runner to detect a
		/// crash starting or ending.
		/// </summary>
		private bool wasCrashed;
		/// <summary>
		/// For each skidmark component, the material index drawn on the last update, or -1 for
		/// none.
		/// </summary>
		private int[] skidMaterials;
		private Vector3D cameraPosition;
		private RaceRecord raceData;
		private bool isActive;
		private RunnerBase bikeState;
		private float curveFactor;
		private PhysicsWorld bikeData;
		private RaceWorld gameConfig;
		private BikerSoundController riderCamera;
		
		#region Physics

		/// <summary>
		/// When no "World" object exists, the constructor logs and returns early, leaving the
		/// runner and RaceMode unset, and every later method that uses them depends on it having
		/// run past that point. Any GameMode not listed falls back to SprintGameMode.
		/// </summary>
		public BikerController(string resourceName, string objectName, PhysicsWorld bikeData, RaceRecord raceData, RaceWorld gameConfig, bool isDualController)
		{
			BodyTracker = new CameraControl( true );
			RotationTracker = new CameraControl( true );
			PhysicsHistoryLength = 200;

			modelResourceName = resourceName;
			bikerName = objectName;
			SetBikeData(bikeData);
			SetRaceData(raceData);
			SetGameConfig(gameConfig);

			this.isDualController = isDualController;
			
			PreviousState = RunnerBase.RunnerState.Idle;
			
			GameObject world = GameObject.Find( "World" );
			
			if( world == null )
			{
				Logger.a( "ERROR, track not found!" );
				return;
			}

			SetBikeState(new BikeController( GetBikeData(), GetGameConfig() ));

			switch (GetGameConfig().GameMode)
			{
				case GameMode.DEFAULT:
					RaceMode = new SprintGameMode();
					break;
				case GameMode.POINTRACE:
					RaceMode = new PointsGameMode();
					break;
				case GameMode.POINTLIMIT:
					RaceMode = new DistanceGameMode();
					break;
				case GameMode.TIMELIMIT:
					RaceMode = new TimedGameMode();
					break;
				case GameMode.MINIMODE_ARCADE:
					RaceMode = new ArcadeTrackMode();
					break;
				case GameMode.CIRCUITRACE:
					RaceMode = new CircuitGameMode();
					break;
                case GameMode.BEACON:
					RaceMode = new BeaconGameMode();
					break;
                case GameMode.MINIMODE_TIMEATTACK:
					RaceMode = new TimeAttackMode();
					break;
				default:
					RaceMode = new SprintGameMode();
					break;
			}
			
			RiderAppearance currentBike = (RiderAppearance) GetRaceData().Physics;

			Logger.A( LogCat.GAMEPLAY, "trying to create bike for " + objectName );

			RaceMode.Initialize(GetBikeState(), GetGameConfig().LevelSetup.GetCurrentTrack());

			float targetCurveFactor = currentBike.Bike.CurveStraightFactor;
			// bikeIndex is -1 when no economy bike has exactly this factor; it is only written to
			// the log below.
			int bikeIndex = AppConfigLoader.GetSection<XmlEconomy>().Bikes.FindIndex(
				delegate(XmlEconomyBike car) {
					return car.CurveStraightFactor == targetCurveFactor; } );
			
			((BikeController)GetBikeState()).UpdateView(targetCurveFactor);
			
			Logger.A( LogCat.GAMEPLAY, "Creating bike with curvestraightfactor of " + targetCurveFactor + "(index = " + bikeIndex + ") for " + objectName );
			LapCounter = 0;

			// Any recorded state events switch FixedTick from recording positions to comparing
			// them.
			if (GetRaceData().Telemetry.GetStateEvents().Count > 0)
				hasRecordedPositions = true;
		}

		public Vector3D GetCameraPosition()
		{ 
			return cameraPosition; 
		}

		private void SetCameraPosition( Vector3D m )
		{ 
			cameraPosition = m; 
		}

		public Vector3D GetCameraTarget()
		{
			return GetBikeState().CurrentPosition();
		}
		
		public RaceRecord GetRaceData()
		{ 
			return raceData; 
		}

		/// <summary>
		/// The race data, the name the race screens use for GetRaceData.
		/// </summary>
		public RaceRecord B()
		{
			return this.GetRaceData();
		}

		protected void SetRaceData( RaceRecord m )
		{ 
			raceData = m; 
		}
		
		public float GetSpeed()
		{
			return GetBikeState().Velocity;
		}

		public Vector3D GetBikePosition()
		{
			return GetBikeState().PositionDelta;
		}
		
		public bool IsActiveState()
		{
			return isActive; 
		}

		protected void SetActive( bool m )
		{ 
			isActive = m; 
		}

		protected int GetPhysicsStep()
		{
			return GetBikeData().aUW;
		}

		public RunnerBase GetBikeState()
		{
			return bikeState; 
		}

		protected void SetBikeState( RunnerBase m )
		{
			bikeState = m; 
		}
		
		public float GetCurveFactor()
		{ 
			return curveFactor; 
		}

		private void SetCurveFactor( float m )
		{ 
			curveFactor = m; 
		}
		
		public PhysicsWorld GetBikeData()
		{ 
			return bikeData; 
		}

		protected void SetBikeData( PhysicsWorld m )
		{ 
			bikeData = m; 
		}
		
		public RaceWorld GetGameConfig()
		{
			return gameConfig; 
		}

		protected void SetGameConfig( RaceWorld m )
		{
			gameConfig = m;
		}

		public BikerSoundController GetRiderCamera()
		{
			return riderCamera; 
		}

		protected void SetRiderCamera( BikerSoundController m )
		{
			riderCamera = m; 
		}
		
		public GameModeBase GetRaceMode()
		{
			return RaceMode;
		}

		/// <summary>
		/// The game mode, the name the race screens use for GetRaceMode.
		/// </summary>
		public GameModeBase G()
		{
			return this.GetRaceMode();
		}

		public void RefreshRaceData( RaceRecord raceData )
		{
			SetRaceData( raceData ); // updates raceData field

			RiderAppearance bike = (RiderAppearance) GetRaceData().Physics;

			Logger.A( LogCat.GAMEPLAY, "setRaceGameData curvestraight factor to " + bike.Bike.CurveStraightFactor + " for: " + bikerName );
			((BikeController)GetBikeState()).UpdateView(bike.Bike.CurveStraightFactor);
			
			ApplyAppearance();
			
			if (GetRaceData().Telemetry.GetStateEvents().Count > 0)
				hasRecordedPositions = true;
		}

		/// <summary>
		/// Resets the mode's focus to the first gate and re-samples both trackers from the runner,
		/// with the body tracker one unit higher. Places the shadow segment with SetSegment and
		/// sets PreviousState back to Idle.
		/// </summary>
		public void UpdateCamera()
		{
			RaceMode.FocusFirstGate();
			
			RotationTracker.a(GetBikeState().SamplePosition(), GetBikeState().SampleFrame());
			BodyTracker.a(GetBikeState().SamplePosition() + new Vector3D(0f, 1f, 0f), GetBikeState().SampleFrame());

			// let it overlap as we use a Raycast
			Vector3D overlap = GetBikeState().DefaultRotation();
			overlap.agM = overlap.agM + 0.15f;
			Vector3D newlc = GetBikeState().CurrentPosition() - overlap;
			
			RunnerBase.ContactData wheelLeft = GetBikeState().GetSecondaryContact();
			RunnerBase.ContactData wheelRight = GetBikeState().GetPrimaryContact();

			ShadowCaster.SetSegment(wheelLeft, wheelRight, overlap, newlc.C(), GetBikeState().CanJump());
			
			PreviousState = RunnerBase.RunnerState.Idle;
		}

		public void DestroyModel()
		{
			RaceMode.Restart();
			UnityEngine.Object.Destroy( ModelObject );
		}

		/// <summary>
		/// Per-frame follow-up to FixedTick. It calls the runner's Reset, feeds the trackers,
		/// updates the shadow and skidmarks, then stores the crash flag that FixedTick compares
		/// against on the next step.
		/// </summary>
		public void UpdatePose()
		{
			if( GetRiderCamera() != null && isDualController )
				GetRiderCamera().UpdateSurfaceSound();
			
			GetBikeState().Reset();
			
			// On the first pose after a crash ends, the trackers are fed through a instead of A.
			if( wasCrashed && !GetBikeState().IsCrashed )
			{
				RotationTracker.a( GetBikeState().SamplePosition(), GetBikeState().SampleFrame() );
				BodyTracker.a( GetBikeState().SamplePosition() + new Vector3D( 0f, 1f, 0f ), GetBikeState().SampleFrame() );
			}
			else
			{
				RotationTracker.A( GetBikeState().SamplePosition(), GetBikeState().SampleFrame() );
				BodyTracker.A( GetBikeState().SamplePosition() + new Vector3D( 0f, 1f, 0f ), GetBikeState().SampleFrame() );
			}

			SetCameraPosition( GetBikePosition() );

			if( ShadowCaster != null )
			{
				// Update the sphere while the biker is alive
				
				// let it overlap as we use a Raycast
				Vector3D overlap = GetBikeState().DefaultRotation();
				overlap.agM = overlap.agM + 0.15f;
				Vector3D newlc = GetBikeState().CurrentPosition() - overlap;
				
				RunnerBase.ContactData wheelLeft = GetBikeState().GetSecondaryContact();
				RunnerBase.ContactData wheelRight = GetBikeState().GetPrimaryContact();
				
				ShadowCaster.UpdateSegment( wheelLeft, wheelRight, overlap, newlc.C(), GetBikeState().CanJump() );
			}

            const float skidThreshold = 0.7f;
            for( int i = 0; i < skidmarkComponents.Count; i++ )
            {
                Skidmarks skidmarks = skidmarkComponents[ i ];

                // Component 0 follows the secondary contact; every other component follows the
                // primary contact.
                RunnerBase.ContactData wheel = i == 0
                    ? GetBikeState().GetSecondaryContact()
                    : GetBikeState().GetPrimaryContact();

                bool isDirtRiding = (GetBikeState().GetState() == RunnerBase.RunnerState.Sliding) || (GetBikeState().GetState() == RunnerBase.RunnerState.Running);
                // Jumping always counts as braking. Otherwise braking needs Sliding or Running
                // together with a spin angle above 0.7.
                bool isBraking = ((GetBikeState().GetState() == RunnerBase.RunnerState.Jumping) ||
                                  (isDirtRiding && GetBikeState().GetSpinAngle() > skidThreshold));
                float intensity = 1f;
                int material = -1;

                if( isDirtRiding && wheel.Surface != null && wheel.Surface.SkidmarkRunning )
                    material = wheel.Surface.SkidMarkDriveIndex;

                // The brake material is assigned after the drive material, so it wins when both
                // surface flags apply.
                if( isBraking && wheel.Surface != null && wheel.Surface.SkidmarkBreaking )
                {
                    if( GetBikeState().GetSpinAngle() > skidThreshold && !isBraking )
                        intensity = ((GetBikeState().GetSpinAngle() - skidThreshold) / (1f - skidThreshold))
                                * 0.5f;
                    material = wheel.Surface.SkidMarkBrakeIndex;
                }

                Vector3D skidPosition = wheel.ContactPoint + new Vector3D( 0f, 0.05f, 0f );

                // On a material change, the old band gets one last contact: at alpha 0 when the
                // wheel leaves all materials, otherwise at the current intensity. A new mark then
                // starts, and a material that follows -1 starts at intensity 0.
                if( skidMaterials[ i ] != material )
                {
                    // Fade out last material

                    if( skidMaterials[ i ] > -1 )
                    {
                        float alpha = ( material == -1 ? 0f : intensity );
                        float oldSlideMinRad = skidMaterials[ i ] / (float) SkidSlotCount;
                        float oldSlideMaxRad = ( skidMaterials[ i ] + 1f ) / (float) SkidSlotCount;
                        skidmarks.RecordWheelContact( skidPosition, wheel,
                                            oldSlideMinRad, oldSlideMaxRad,
                                            alpha );
                        intensity = 1f;
                    }

                    // Fade in Skidmarks
                    if( material > -1 )
                    {
                        intensity = ( skidMaterials[ i ] == -1 ? 0f : intensity );
                        skidmarks.AddMark( false, false );
                    }
                }

                // Update current material
                if( material > -1 )
                {
                    // Material 2, for example, maps to the band 2/6 to 3/6, about 0.33 to 0.5.
                    float slideMinRad = material / (float) SkidSlotCount;
                    float slideMaxRad = ( material + 1f ) / (float) SkidSlotCount;
                    skidmarks.RecordWheelContact( skidPosition, wheel,
                                        slideMinRad, slideMaxRad,
                                        intensity );
                }

                skidMaterials[ i ] = material;
            }
			
			wasCrashed = GetBikeState().IsCrashed;

		}

		/// <summary>
		/// Order matters here. Presses for this step are applied before the inputs are copied to
		/// the runner. lastposition is read before Advance, so the crash velocity reflects the step
		/// that caused the crash.
		/// </summary>
		public void FixedTick()
		{
			ApplyRaceEvents();
			
			GetBikeState().PendingJumpBoost = BrakeInput;
			GetBikeState().PendingSlideBoost = SteerInput;
			GetBikeState().PendingBonus = FrontLiftInput;
			GetBikeState().PendingDrop = ThrottleInput;
			GetBikeState().SpeedMultiplier = LeanInput;
			GetBikeState().IsFinished = RaceMode.IsCompleted();
			
			Vector3D lastposition = GetBikePosition();
			GetBikeState().Advance( GetBikeData().c() );
			
			if( !hasRecordedPositions )
			{
				// Without a record, the runner position is saved whenever aUW is a multiple of
				// 300, e.g. 0, 300, 600.
				if(GetBikeData().aUW % 300 == 0)
				{
					GetRaceData().Telemetry.AddState( GetBikeData().aUW, GetBikeState().CurrentPosition() );
				}
			}
			else
			{
				Vector3D trackposition;
				// if an entry was found
				if(GetRaceData().Telemetry.ReadState( GetBikeData().aUW, out trackposition ))
				{
					// compare it with the new one
					if(trackposition != GetBikeState().CurrentPosition())
					{
						Logger.a( "physics is asynchronous, step = " + GetBikeData().aUW );
					}
				}
			}
			
			UpdateRaceTimer();
			
			if( EnableRagdoll )
			{
				// Crash start and end are measured against wasCrashed, which UpdatePose refreshes.
				// SetCrashed sets crashVelocity, which EnableRigidbodies then applies, so these
				// two calls must stay in this order.
				if( !wasCrashed && GetBikeState().IsCrashed )
				{
					SetCrashed( true, lastposition );
					EnableRigidbodies();
				}
				else if( wasCrashed && !GetBikeState().IsCrashed )
					SetCrashed( false, Vector3D.agr );
			}
			
			// The animator receives true exactly when the runner has left a crash since the last
			// UpdatePose.
			animator.Update( GetBikeData().c(), wasCrashed && !GetBikeState().IsCrashed );
		}
		
		/// <summary>
		/// Does nothing once IsStopped is set, which happens when the mode reports completion, so
		/// the final values stay fixed. Times are stored as whole milliseconds: 12.3456 s becomes
		/// 12345.
		/// </summary>
		public void UpdateRaceTimer()
		{
			if( IsStopped )
				return;
			
			RaceMode.Update();

			if(RaceMode.IsEventPending())
			{
				int time;

				// A pending event stores the final display value if the race is complete,
				// otherwise the current track value.
				if(RaceMode.IsCompleted())
					time = (int)(RaceMode.GetDisplayValue() * 1000);
				else
					time = (int)(RaceMode.GetTrackValue() * 1000);

				Logger.A( LogCat.GAMEPLAY, "adding time to racedata: " + time );
				GetRaceData().AddCheckpointTime( time );
			}
			
			// The mode's total distance is kept as curveFactor, and its integer part is written as
			// Laps.
			SetCurveFactor( RaceMode.GetTotalDistance() );

			GetRaceData().Laps = (int)GetCurveFactor();
			GetRaceData().SetBestDistance((int)(GetBikeState().GetTiltAngle() * 1000));
			GetRaceData().SetBestSpeed( 0 );		// speed not implemented.
			GetRaceData().PlayerIndex = RaceMode.GetLapCount();

			if(RaceMode.IsCompleted())
			{
				float gameTime = RaceMode.GetDisplayValue();
                int raceTime = (int)(gameTime * 1000);
				GetRaceData().CheckpointTotal = raceTime;
				IsStopped = true;
			}
		}
		
		public void Pause()
		{
			IsSuspended = true;
		}

		/// <summary>
		/// Drains every press recorded for the current physics step, so several changes on one step
		/// end with the last value for each field. Field 5 advances a gate only when
		/// Logger.A(DebugFlags.aap) is true and the value is positive. Field 6 switches the
		/// curve-straight factor when positive, and other field numbers are ignored.
		/// </summary>
		protected virtual void ApplyRaceEvents()
		{
			int field;
			float value;
			
			while( GetRaceData().Telemetry.ReadPress( GetPhysicsStep(), out field, out value ) )
			{
				switch( field )
				{
				case 0:
					ThrottleInput = value;
					break;
				case 3:
					BrakeInput = value;
					break;
				case 2:
					SteerInput = value;
					break;
				case 1:
					LeanInput = value;
					break;
				case 4:
					FrontLiftInput = value;
					break;
				case 5:
					if( Logger.A( DebugFlags.aap ) && value > 0 )
					{
						Logger.A( LogCat.PHYSICS, "jump to next gate" );
						RaceMode.AdvanceGate();
					}

					break;
				case 6:
					if( value > 0 )
					{
						SetCurveStraightFactor( value );
						Logger.e( "switched CS to " + value );
					}
				
					break;
				}
			}
		}

		/// <summary>
		/// time is the blend factor between physics samples. The root transform always follows the
		/// rotation tracker, but clips are only animated while IsActiveState is false, i.e. outside
		/// a crash.
		/// </summary>
		public void ApplyInterpolation( float frame, float time )
		{
			if( ShadowCaster != null )
				ShadowCaster.ApplyManualFade( time );
			
			BikeRoot.position = RotationTracker.A( time ).A();

			BikeRoot.rotation = RotationTracker.a( time ).A();

			// Update Biker Animation
			if( !IsActiveState() )
				animator.UpdateAnimation( frame, time );
		}

		public void Reset()
		{
			Logger.e( "biker reset" );
		}

		/// <summary>
		/// The same value becomes both the record's Credit and the runner's lane index.
		/// </summary>
		public void SetCredit( int m )
		{
			Logger.A( LogCat.GAMEPLAY, "setting credit to biker " + bikerName + ": "+m );
			GetRaceData().Credit = m;
			GetBikeState().SetLaneIndex( m );
		}

		public void SetCurveStraightFactor( float m )
		{
			Logger.A( LogCat.GAMEPLAY, "SetCurveStraightFactor: " + m + " for: " + bikerName);
			((BikeController)GetBikeState()).UpdateView( m );
		}

		/// <summary>
		/// Clones the scene object named modelResourceName + "_Base", destroys any model spawned
		/// earlier and wires up the clone's components. A missing base, a failed clone or a missing
		/// BikerBaseSetup logs and returns before the animator and skidmark list are built. Each
		/// complete spawn creates a new BikerAnimator, so animation restarts from Reset.
		/// </summary>
		public virtual void SpawnModel( bool gameCamerMode )
		{
			this.IsPlayerControlled = gameCamerMode;
			
			GameObject biker = GameObject.Find( modelResourceName + "_Base" );

			if( biker == null )
			{
				Logger.a( "Could not find biker model base" );
				return;
			}
			
			if( ModelObject != null )
				UnityEngine.Object.Destroy( ModelObject );

			ModelObject = UnityEngine.Object.Instantiate( biker ) as GameObject;
			
			if( ModelObject == null )
			{
				Logger.a( "Could not instantiate biker model base" );
				return;
			}
			
			ModelObject.name = bikerName;
			
			BikeRoot = ModelObject.transform;
			BaseSetup = ModelObject.GetComponent<BikerBaseSetup>();
			
			if( BaseSetup == null )
			{
				Logger.a( "missing BikerBaseSetup." );
				return;
			}
			
			ShadowCaster = ModelObject.GetComponentInChildren<ShadowBlobCaster>();
			
			if( ShadowCaster == null )
			{
				Logger.a( "Couldn't not instantiate ShadowBlobCaster Script" );
			}
			else
			{
				ShadowCaster.ManualMode = true;
				ShadowCaster.SetTrackObjects( GetGameConfig().LevelSetup.GroundCollision );
			}

            skidmarkComponents = ModelObject.GetComponentsInChildren<Skidmarks>().ToList();
            skidMaterials = new int[skidmarkComponents.Count];
			colliders = ModelObject.GetComponentsInChildren<Collider>().ToList();
			
			animator = new BikerAnimator( this );

			CamTarget = BaseSetup.CamTarget;
			GetBikeState().PlayerTransform = BikeRoot;
			// Focus and pause are opposites: a player-controlled spawn pauses the runner and
			// unfocuses the mode.
			RaceMode.SetFocused( !this.IsPlayerControlled );
            GetBikeState().IsPaused = this.IsPlayerControlled;

			ApplyAppearance();

            // In player-controlled mode each BikerAppearance targets the PlayerBiker model from
            // the game config, which must already be spawned.
            if( this.IsPlayerControlled )
            {
                BikerAppearance[] bAppr = ModelObject.GetComponentsInChildren<BikerAppearance>();

                if( bAppr != null )
                {
                    foreach( BikerAppearance biAppr in bAppr )
                    {
                        biAppr.Target = GetGameConfig().PlayerBiker.ModelObject.transform;
                    }
                }
            }
			// A sound controller is created only for a dual controller that is not
			// player-controlled; UpdatePose uses it under the same dual flag.
			if( isDualController && !this.IsPlayerControlled )
				SetRiderCamera( new BikerSoundController( this ) );
		}

		/// <summary>
		/// Maps ids to material indices: b1 to b4 give 0 to 3 and bd gives 4; default, ar1 to ar3
		/// and ars give 0 to 4. An unknown id keeps 0, and nothing happens unless the model root
		/// has a BikerAppearance.
		/// </summary>
		private void ApplyAppearance()
		{
			BikerAppearance appearance = ModelObject.GetComponent<BikerAppearance>();

			if( appearance != null )
			{
				RiderAppearance bike = (RiderAppearance) GetRaceData().Physics;

				int body = 0;
				switch( bike.Bike.Id )
				{
					case "bd":
						body = 4;
						break;
					case "b1":
						body = 0;
						break;
					case "b2":
						body = 1;
						break;
					case "b3":
						body = 2;
						break;
					case "b4":
						body = 3;
						break;
				}

				int rider = 0;
				switch( bike.Armor.Id )
				{
					case "default":
						rider = 0;
						break;
					case "ar1":
						rider = 1;
						break;
					case "ar2":
						rider = 2;
						break;
					case "ar3":
						rider = 3;
						break;
					case "ars":
						rider = 4;
						break;
				}

				appearance.ApplyMaterials( body, rider, true );
			}
		}

		public void Resume()
		{
			IsSuspended = false;
		}
		
		/// <summary>
		/// Same shadow setup as UpdateCamera, without the tracker updates. ShadowCaster must exist
		/// here, since it is used without a null check.
		/// </summary>
		public void Start()
		{
			RaceMode.FocusFirstGate();

			PreviousState = RunnerBase.RunnerState.Idle;

			// let it overlap as we use a Raycast
			Vector3D overlap = GetBikeState().DefaultRotation();
			overlap.agM = overlap.agM + 0.15f;
			Vector3D newlc = GetBikeState().CurrentPosition() - overlap;
			
			RunnerBase.ContactData wheelLeft = GetBikeState().GetSecondaryContact();
			RunnerBase.ContactData wheelRight = GetBikeState().GetPrimaryContact();

			ShadowCaster.SetSegment( wheelLeft, wheelRight, overlap, newlc.C(), GetBikeState().CanJump() );
		}

		/// <summary>
		/// Acts only while a crash is active, and once per crash. Every rigidbody under the model
		/// is stopped, made kinematic and taken out of gravity and collisions.
		/// </summary>
		public void FreezeRigidbodies()
		{
			if (!IsActiveState() || rigidbodiesFrozen)
				return;

			rigidbodiesFrozen = true;

			Component[] RigidBodies = ModelObject.GetComponentsInChildren( typeof( Rigidbody ) );
			for( int i = 0; i < RigidBodies.Length; ++i )
			{
				Rigidbody rigidBody = ( (Rigidbody)RigidBodies[ i ] );
				rigidBody.velocity = Vector3.zero;
				rigidBody.detectCollisions = false;
				rigidBody.useGravity = false;
				rigidBody.isKinematic = true;
			}
		}

		/// <summary>
		/// Every rigidbody becomes dynamic with mass 0.5 and starts moving at crashVelocity.
		/// </summary>
		private void EnableRigidbodies()
		{
			IsRagdollActive = false;

			// enable physics
			
			Component[] RigidBodies = ModelObject.GetComponentsInChildren( typeof( Rigidbody ) );

            for (int i = 0; i < RigidBodies.Length; ++i )
			{
				Rigidbody rigidBody = ( (Rigidbody)RigidBodies[ i ] );
				rigidBody.isKinematic = false;
				rigidBody.detectCollisions = true;
				rigidBody.useGravity = true;
				rigidBody.mass = 0.5f;
				rigidBody.velocity = crashVelocity;
			}
		}

		/// <summary>
		/// Returns early when IsActiveState already matches isCrashing, and a crash is refused
		/// while IsSuspended is set. Otherwise colliders follow the crash flag. Starting a crash
		/// stops the clips and hands the shadow back to automatic mode.
		/// </summary>
		private void SetCrashed( bool isCrashing, Vector3D lastposition )
		{
			if( !isCrashing )
				rigidbodiesFrozen = false;
			
			if( this.IsActiveState() == isCrashing )
			{
				// we are rigid body and making the same condition as isCrashing is
				if( !isCrashing && !IsSuspended )
					Resume();
				return;	// if condition is the same, no need to make something additional
			}
			
			// if physics are started when GAME_CAMER is activated don't start!
			if( isCrashing && IsSuspended)
				return;

			SetActive( isCrashing );
			
			foreach( Collider collider in colliders )
			{
				// if we are crashing, activte the colliders (for rigid bodys) if not deactivate them
				collider.enabled = isCrashing;
			}

			// Ending a crash replaces the ragdoll model with a fresh clone and a new animator.
			if( !isCrashing )
			{
				SpawnModel( IsPlayerControlled );
			}
			else
			{
				// we want to crash
				crashVelocity = lastposition.A();
				IsRagdollActive = true;

				animator.StopAllClips(); // reset actions

				if( ShadowCaster != null )
					ShadowCaster.ManualMode = false;
			}
		}


		#endregion
	}
}
