/*
 * Drives the rider's Animation clips and wheel transforms from the bike simulation. Update runs
 * once per physics step: it moves each current speed, lean and front/back load into its previous
 * slot, then reads fresh values. UpdateAnimation runs per rendered frame and blends each pair,
 * using time as the factor. The start clip holds the pose until the race is active and 1.3 seconds
 * have passed, or until a crash recovery skips it. After that, cycling, the two lean clips and the
 * two suspension clips take the weights. Reset must run before clip weights are driven, and
 * UpdateAnimation ensures this on its first call.
 */
using App.Hud;
using UnityEngine;
using Logger = Core.Logger;

namespace App.Achievements
{
	public class BikerAnimator
	{
		/// <summary>
		/// State seen on the last UpdateAnimation call, used only to detect the call on which the
		/// bike switches into Running.
		/// </summary>
		private BikerController biker;
		private RunnerBase.RunnerState previousState;
	
		private float previousSpeed, previousLean;
		private float currentSpeed, currentLean;
		private float previousFrontLoad, previousBackLoad;
		private float currentFrontLoad, currentBackLoad;
		private Animation animation;
		private Transform frontWheelAxis;
		private Transform backWheelAxis;
		private float frontWheelAngle;
		private float backWheelAngle;
		private bool isInitialized;
		/// <summary>
		/// Set by Update when the bike has just left a crash; makes UpdateAnimation retire the
		/// start clip at once.
		/// </summary>
		private bool justRecovered;
		/// <summary>
		/// Seconds of start clip counted while the race is active; clamped to StartDuration once
		/// the clip is retired.
		/// </summary>
		private float startTime;

		private const string LeanLeftClip = "leanLeft";
		private const string LeanRightClip = "leanRight";
		private const string CyclingClip = "cycling";
		private const string StartClip = "start";
		private const string SuspensionFrontClip = "suspensionFront";
		private const string SuspensionBackClip = "suspensionBack";
		private const float StartDuration = 1.3f;
		
		/// <summary>
		/// Takes the first Animation component under the model. When there is none, UpdateAnimation
		/// returns at once, but the wheel axes are still read from BaseSetup.
		/// </summary>
		public BikerAnimator( BikerController biker )
		{
			this.biker = biker;
			previousState = RunnerBase.RunnerState.Idle;
			animation = this.biker.ModelObject.GetComponentInChildren<Animation>();
		
			if( animation != null )
			{
				
			}
			else
			{
				Logger.a( "biker animations could not be found!" );
			}
			
			frontWheelAxis = this.biker.BaseSetup.FrontWheelAxis;
			backWheelAxis = this.biker.BaseSetup.BackWheelAxis;
		}
		
		/// <summary>
		/// Halts the four body clips and zeroes the weights of all six clips, so none of them
		/// affects the pose. BikerController calls this when a crash starts. The suspension clips
		/// are not stopped, only weighted out.
		/// </summary>
		public void StopAllClips()
		{
			animation.Stop(StartClip);
			animation.Stop(CyclingClip);
			animation.Stop(LeanLeftClip);
			animation.Stop(LeanRightClip);

			animation[ StartClip ].weight = 0f;
			animation[ CyclingClip ].weight = 0f;
			animation[ LeanRightClip ].weight = 0f;
			animation[ LeanLeftClip ].weight = 0f;
			animation[ SuspensionFrontClip ].weight = 0f;
			animation[ SuspensionBackClip ].weight = 0f;

		}
		
		/// <summary>
		/// frame is the step length added to the start timer and the wheel angles. time is the
		/// interpolation factor between the last two physics samples, which Mathf.Lerp clamps to
		/// 0..1.
		/// </summary>
		public void UpdateAnimation( float frame, float time )
		{
			if (animation == null)
				return;
			
			// Reset runs once per animator, on the first call made while clips are present.
			if (!isInitialized)
			{
				Reset();
				isInitialized = true;
			}
			
			RunnerBase.RunnerState type = biker.GetBikeState().GetState();
			
			if (biker.GetGameConfig().IsRaceActive)
			{
				// The timer only advances while the race is active, so before the start the clip
				// stays at full weight on its first frame, as Reset left it.
				if (startTime < StartDuration)
				{
					startTime += frame;
					animation[StartClip].speed = 1;
				}
				
				// Uses strictly greater, so once startTime is clamped to exactly StartDuration
				// this block does not run again.
				if (startTime > StartDuration)
				{
					animation[StartClip].weight = 0;
					animation.Stop(StartClip);
					animation[StartClip].enabled = false;
					animation[StartClip].speed = 0;
					animation[StartClip].time = 0;
					
					startTime = StartDuration;
					
					animation[CyclingClip].weight = 1;
				}
			}
			
			// Same retirement as above, but without waiting for the timer, so a rider recovering
			// from a crash goes straight to cycling.
			if (justRecovered)
			{
				animation[StartClip].weight = 0;
				animation.Stop(StartClip);
				animation[StartClip].enabled = false;
				animation[StartClip].speed = 0;
				animation[StartClip].time = 0;
				
				startTime = StartDuration;
				
				animation[CyclingClip].weight = 1;
			}
			
			// Body, suspension and wheel updates all wait until the start clip is no longer
			// playing.
			if (!animation.IsPlaying(StartClip))
			{
				// calculate/animate body movement
				float normMoveDir = Mathf.Lerp(previousLean, currentLean, time);
				
				// play cycling animation if in racing state
				if (type != previousState && type == RunnerBase.RunnerState.Running)
				{
					// Acts only on the transition into Running, and only if cycling isn't already
					// playing. Cycling is then blended to full weight instantly and both lean
					// clips to zero.
					if (!animation.IsPlaying(CyclingClip) && !animation.IsPlaying(StartClip))
					{
						animation[CyclingClip].weight = 1;
						animation.Blend(CyclingClip, 1f, 0f);
						animation.Blend(LeanLeftClip, 0f, 0f);
						animation.Blend(LeanRightClip, 0f, 0f);
					}
				}
				
				// calculate bike speed
				float normTilt = Mathf.Lerp(previousSpeed, currentSpeed, time);
				// modify speed and weight values
				float speedValue = 0;
				// Playback rate follows the interpolated speed: at speed 10 the rate is 0.5 + 1.0
				// = 1.5. In any state other than Running it is 0, which freezes cycling and both
				// lean clips.
				if (type == RunnerBase.RunnerState.Running)
					speedValue = 0.5f + normTilt * 0.1f;
				animation[CyclingClip].speed = speedValue;
				// The bike's lean (at most 0.5 either way) times maxLean 2 ranges from -1 to 1, so the
				// weights share one unit between cycling and one lean side. At lean 0.4, cycling gets
				// 0.6 and lean left 0.4.
				animation[CyclingClip].weight = 1 - Mathf.Abs(normMoveDir);
				animation[LeanLeftClip].speed = speedValue;
				animation[LeanLeftClip].weight = Mathf.Max(0, normMoveDir);
				animation[LeanRightClip].speed = speedValue;
				animation[LeanRightClip].weight = Mathf.Max(0, -normMoveDir);
				
				// calculate brake suspension
				float normFrontLoad = Mathf.Lerp(previousFrontLoad, currentFrontLoad, time);
				float normBackLoad = Mathf.Lerp(previousBackLoad, currentBackLoad, time);
				// Loads are used directly as weights, so a load of 0.3 gives that suspension clip
				// 0.3 influence on the nodes Reset limited it to.
				animation[SuspensionFrontClip].weight = normFrontLoad;
				animation[SuspensionBackClip].weight = normBackLoad;
				
				// calculate/animate wheel spin
				frontWheelAngle += normTilt * frame * 90f;
				backWheelAngle += normTilt * frame * 90f;
				Quaternion newRotFront = Quaternion.Euler(frontWheelAngle, 0, 0);
				Quaternion newRotBack = Quaternion.Euler(backWheelAngle, 0, 0);
				frontWheelAxis.localRotation = newRotFront;
				backWheelAxis.localRotation = newRotBack;
			}
			
			// just for comparison
			previousState = type;
		}
		
		/// <summary>
		/// Zeroes every interpolation pair, so the first frames blend from rest. The start clip is
		/// set to full weight at time 0 with speed 0, so it holds its first pose; every other clip
		/// is enabled with zero weight and speed.
		/// </summary>
		public void Reset ()
		{
			// set starting animations
			previousSpeed = 0.0f;
			previousLean = 0.0f;
			currentSpeed = 0.0f;
			currentLean = 0.0f;
			previousFrontLoad = 0.0f;
			previousBackLoad = 0.0f;
			currentFrontLoad = 0.0f;
			currentBackLoad = 0.0f;
			
			// reset start animation
			animation[StartClip].speed = 0;
			animation[StartClip].weight = 1;
			animation[StartClip].time = 0;
			animation[StartClip].enabled = true;

			animation[CyclingClip].enabled = true;
			animation[CyclingClip].speed = 0;
			animation[CyclingClip].weight = 0;
			
			animation[LeanRightClip].enabled = true;
			animation[LeanRightClip].weight = 0;
			animation[LeanRightClip].speed = 0;
			
			animation[LeanLeftClip].enabled = true;
			animation[LeanLeftClip].weight = 0;
			animation[LeanLeftClip].speed = 0;
			
			// reset suspension
			animation[SuspensionFrontClip].enabled = true;
			// Limits each suspension clip to its node and that node's children, so it bends the
			// suspension without overriding the body clips.
			animation[SuspensionFrontClip].AddMixingTransform(biker.BaseSetup.FrontSuspensionNode, true);
			animation[SuspensionFrontClip].weight = 0;
			animation[SuspensionFrontClip].speed = 0;
			animation[SuspensionFrontClip].time = 0;
			
			animation[SuspensionBackClip].enabled = true;
			animation[SuspensionBackClip].AddMixingTransform(biker.BaseSetup.BackSuspensionNode, true);
			animation[SuspensionBackClip].weight = 0;
			animation[SuspensionBackClip].speed = 0;
			animation[SuspensionBackClip].time = 0;
		}
		
		/// <summary>
		/// Runs once per physics step, before the following UpdateAnimation frames interpolate
		/// toward the new values. wasCrashing is the caller's just-recovered flag, which
		/// justRecovered keeps until the next step.
		/// </summary>
		public void Update( float deltaTime, bool wasCrashing )
		{
			// calculate animaiton values
			previousSpeed = currentSpeed;
			previousLean = currentLean;
			previousFrontLoad = currentFrontLoad;
			previousBackLoad = currentBackLoad;
			
			currentSpeed = biker.GetBikeState().Velocity;
			
			const float maxLean = 2f;
			currentLean = biker.GetBikeState().GetBlendWeight() * maxLean;

			// GetRange fills the front and back loads that become the suspension clip weights.
			biker.GetBikeState().GetRange( out currentFrontLoad, out currentBackLoad );
			
			justRecovered = wasCrashing;
		}
	}
}
