/*
 * Simulates a motorbike on a track, one physics tick at a time. CanAccept places the bike on a
 * start pose, snaps it to the ground and poses its box collider. Each Advance then steers,
 * resolves the collider contacts left by the previous Collide, applies ground forces, integrates
 * velocity, re-probes both wheels through UpdateGroundContact, updates pitch and suspension, and
 * re-poses and collides the box for the next tick. Crash checks end in GetSpinAngle, which sets
 * IsCrashed so Advance stops early. UpdateView maps a 0..1 difficulty onto grip, resistance and
 * throttle tuning.
 */
namespace App.Hud {
	using Core;
	using ClientUpdate;
	using Dynamics;
	using Physics;
	using UnityEngine;
	using System.Collections.Generic;
	using Logger = Core.Logger;

	/// <summary>
	/// Per-tick state lives partly here and partly in RunnerBase. Velocity holds the speed and
	/// PositionDelta the last velocity vector. TargetLane holds the horizontal distance travelled
	/// along the heading, which is the coordinate ground samples are keyed by. SecondaryContact is
	/// the front wheel and PrimaryContact the back wheel, as UpdateGroundContact assigns them.
	/// Advance uses SpeedMultiplier as the brake input, PendingDrop as throttle and
	/// PendingJumpBoost as steering.
	/// </summary>
	public class BikeController : RunnerBase {
		/// <summary>
		/// Value carried by pendingJump and handed out once by TryDequeueJump; Neutral means
		/// nothing is queued.
		/// </summary>
		public enum JumpState {
			Neutral = 0,
			Flipping = 1,
			Lean = 2,
			LeanBack = 3,
			Wheelie = 4,
			WheelieBack = 5,
			Stoppie = 6,
			StoppieBack = 7,
			Jump = 8,
			JumpBack = 9,
			Crash = 10
		}

		/// <summary>
		/// Ring of 20 ground readings keyed by Distance on the TargetLane scale. Stepping to the
		/// next index reaches older, smaller distances. FillGroundSamples writes them 0.1 apart,
		/// RecordGroundSample adds new ones and GetGroundInfo interpolates between neighbours. A
		/// reading taken at a point d units ahead of the body is stored with Distance TargetLane +
		/// d - 1.
		/// </summary>
		private BikeController.GroundSample [] groundSamples = new BikeController.GroundSample [20];

		/// <summary>
		/// Physics ticks of the last five filtered collisions, used as a ring by GetNextState;
		/// GetState fills it with -1000.
		/// </summary>
		private int [] collisionTicks = new int [5];

		/// <summary>
		/// Same kind of ring as collisionTicks, fed by GetBlendWeight for every tick that has any
		/// usable body contact, filtered or not.
		/// </summary>
		private int [] unfilteredCollisionTicks = new int [5];

		private const float AirDrag = 0.01875f;

		private const float BrakeForce = 15f;

		private const float MaxGripFactor = 0.5f;

		private const float MinGripFactor = 0.95f;

		/// <summary>
		/// Advance applies gravity as 9.8 times a scale of 2, so 19.6 m/s² downward every tick,
		/// whether grounded or not.
		/// </summary>
		private const float Gravity = 9.8f;

		private const float FrictionScale = 55f;

		private const float MaxRollingResistance = 0.3f;

		private const float MinRollingResistance = 0.01f;

		private const float MaxSlowdownFactor = 0.4f;

		private const float MinSlowdownFactor = 1f;

		private const int BumpFrameCount = 6;

		private const float BumpStrength = 3f;

		private const float MaxAccelerationScale = 0f;

		private const float MinAccelerationScale = 1f;

		private const float MaxVerticalVelocityChange = 5f;

		private const float MaxVerticalVelocity = 18f;

		private const float GroundRayLength = 10f;

		private const float FastSteerRate = 10f;

		private const float SlipRecoveryRate = 1f;

		private const float SlipThreshold = 0.9f;

		private const float ProbeOffset = 1f;

		/// <summary>
		/// tickScale is this rate divided by the physics tick rate. At 100 ticks per second it is
		/// 0.5, so the per-tick pitch step and the steering-slip boost shrink to match the shorter
		/// ticks.
		/// </summary>
		private const float ReferenceTickRate = 50f;

		/// <summary>
		/// A wheel's compression is its ground penetration divided by this travel, clamped to 0..1.
		/// Penetration beyond it counts as clip, which lifts the bike.
		/// </summary>
		private const float SuspensionTravel = 0.3f;

		private const float SuspensionStiffness = 5f;

		private const float DefaultSuspension = 0.22f;

		private const float GravityScale = 2f;

		private const float MaxSteerSmoothing = 0.5f;

		private const float MinSteeringRate = 3.5f;

		private const float MaxSteeringRate = 3.5f;

		private const float SteerSmoothing = 0.7f;

		private const float MaxSteerSpeedScale = 1.6f;

		private const float MinSteerSpeedScale = 1.6f;

		private const float HighSpeedThrottle = 0.05f;

		private const float Wheelbase = 1.2f;

		private const float WheelRadius = 0.35f;

		private const float DefaultScale = 1f;

		private const float MaxThrottleForce = 0.4f;

		private const float MinThrottleForce = 0.4f;

		private const float MaxSpeed = 20f;

		private const float SpeedRatioScale = 1f;

		/// <summary>
		/// In Active suspension mode this is the per-tick limit on pitch change; in Off mode it is
		/// an angular velocity. The constructor and CanAccept zero it.
		/// </summary>
		private float pitchVelocity;

		/// <summary>
		/// Tuning values written only by UpdateView from the difficulty; until it is called they
		/// keep the default 0.
		/// </summary>
		private float accelerationScale;

		private float rollingResistance;

		private float slowdownFactor;

		private float gripFactor;

		private float steeringRate;

		private float steerSpeedScale;

		private float throttleForce;

		/// <summary>
		/// Body reference point, roughly at ground height between the wheels; wheel positions are
		/// offsets from it in the current frame.
		/// </summary>
		private Vector3D position;

		/// <summary>
		/// Orientation built at the end of each Advance and in CanAccept from side, up and
		/// pitchedForward. Ground probing reads it as the previous tick's frame.
		/// </summary>
		private CameraPose rotation;

		private BikeController.JumpState pendingJump;

		/// <summary>
		/// Weight of the old motion in the velocity blend of Advance. At 1 the previous velocity is
		/// kept, as when airborne or sliding; at 0 the bike follows the steered heading. It jumps
		/// up to the grip value at once and falls by 1 per second.
		/// </summary>
		private float slipFactor;

		/// <summary>
		/// Dot of the heading with the ground normal. Its arcsine is the pitch the bike leans
		/// toward and the angle slopeDir is tilted by.
		/// </summary>
		private float groundSlope;

		private float difficulty;

		private float pitch;

		/// <summary>
		/// Running extremes of pitchDelta; Active suspension mode only ever widens them.
		/// </summary>
		private float maxPitchDelta;

		private float minPitchDelta;

		/// <summary>
		/// Horizontal heading, turned about world up by steering and kept normalized;
		/// pitchedForward is this tilted by pitch.
		/// </summary>
		private Vector3D direction;

		private Vector3D pitchedForward;

		/// <summary>
		/// Slot of the newest ground sample. RecordGroundSample moves it backward, and
		/// GetGroundInfo starts its search there.
		/// </summary>
		private int groundSampleIndex;

		private int collisionIndex;

		private int unfilteredCollisionIndex;

		/// <summary>
		/// Whether the previous Advance ended with the body within 0.3 of the ground. The pitch
		/// logic treats it as contact even when both wheels have just lost theirs.
		/// </summary>
		private bool wasGrounded;

		/// <summary>
		/// Result of the last UpdateGroundContact, cleared whenever a body collision was handled.
		/// Advance applies ground forces only while it is set.
		/// </summary>
		private bool isGrounded;

		/// <summary>
		/// Countdown of ticks for a sine-shaped upward push in Advance.
		/// </summary>
		private int bumpFrames;

		/// <summary>
		/// Ground under the body. Point is the body's horizontal position at the computed ground
		/// height, and Normal is the ground normal from UpdateGroundContact.
		/// </summary>
		private RayHit groundHit;

		private Vector3D previousPosition;

		/// <summary>
		/// Mean wheel compression as of the last grounded tick; it feeds the suspension lift
		/// damping and the collider height.
		/// </summary>
		private float averageSuspension;

		/// <summary>
		/// Smoothed nose-down offset added to the target pitch while braking in Active mode.
		/// </summary>
		private float brakePitch;

		/// <summary>
		/// Body position lowered along up by 0.2, less the suspension drop; SamplePosition returns
		/// it.
		/// </summary>
		private Vector3D framePosition;

		/// <summary>
		/// Low-pass filtered steering input, clamped to ±0.5, that drives the sideways tilt.
		/// </summary>
		private float smoothedSteer;

		/// <summary>
		/// Steering angle that GetTiltAngle eases toward PendingSlideBoost and Advance copies into
		/// PendingJumpBoost.
		/// </summary>
		private float steerAngle;

		/// <summary>
		/// Speed signed by whether the last step moved forward along the heading; it is negative
		/// when the bike rolls back.
		/// </summary>
		private float signedSpeed;

		private BikeController.WheelSample backSuspension;

		private BikeController.WheelSample frontSuspension;

		private Vector3D up;

		private PhysicsBody bodyCollider;

		private PhysicsBody frontWheelCollider;

		private PhysicsBody backWheelCollider;

		private bool drawDebug;

		private bool drawCollisionDebug;

		/// <summary>
		/// Set when a wheel lost contact this tick, when either probe gave no reading, or when a
		/// body collision was handled. While it is set, collision messages are logged and the box
		/// collider runs without the ground layer being switched on.
		/// </summary>
		private bool contactChanged;

		/// <summary>
		/// Velocity / 20, capped at 1. It blends throttle, resistance and steering slip between low
		/// speed and top speed.
		/// </summary>
		private float speedRatio;

		private BikeController.ContactMode contactMode;

		private BikeController.SuspensionMode suspensionMode;

		private float tickScale;

		/// <summary>
		/// Debug records appended by RecordGroundContacts and drawn as boxes at the start of each
		/// Advance.
		/// </summary>
		private List<BikeController.GroundContact> groundContacts;

		/// <summary>
		/// One ground reading: the height, normal and material of the track at a Distance on the
		/// TargetLane scale.
		/// </summary>
		private struct GroundSample {
			public float Distance;

			public float Height;

			public FeatureMaterial Material;

			public Vector3D Normal;
		}

		private enum ClipMode {
			Off = 0,
			Low = 1,
			Medium = 2,
			High = 3,
			Max = 4
		}

		/// <summary>
		/// How ProbeFrontWheel and ProbeBackWheel find ground. Direct interpolates the
		/// ground-sample ring, Ray casts along the bike's up axis, DualRay collides per-wheel
		/// boxes, and WheelSpan casts at the front and back edges of each wheel.
		/// </summary>
		private enum ContactMode {
			Direct = 0,
			Ray = 1,
			DualRay = 2,
			WheelSpan = 3
		}

		private enum SuspensionMode {
			Off = 0,
			Active = 1
		}

		/// <summary>
		/// UpdateGroundContact computes Compression in 0..1, but the Active-mode pitch update
		/// shifts it beyond that range. PreviousCompression is copied from Compression at the end
		/// of each Advance.
		/// </summary>
		private struct WheelSample {
			public float Compression;

			public float PreviousCompression;
		}

		private struct GroundContact {
			public Vector3D ContactPoint;

			public FrameBasis ContactFrame;

			public Vector3D ContactNormal;
		}

		/// <summary>
		/// Noise source for the slipperiness jitter; SetLaneIndex replaces it with a seeded one.
		/// </summary>
		private Sampler sampler = new Sampler();

		/// <summary>
		/// Full extents of the body box along side, up and forward: 0.4 wide, 1.4 tall and 1.8
		/// long.
		/// </summary>
		private Vector3D bodySize = new Vector3D(0.4f, 1.4f, 1.8f);

		private Vector3D wheelSize = new Vector3D(0.1f, 0.7f, 0.25f);

		/// <summary>
		/// Sets up a stationary, ungrounded bike with both wheels at the default 0.22 compression,
		/// WheelSpan contact and Active suspension. Placing it on the track is left to CanAccept.
		/// </summary>
		public BikeController(PhysicsWorld world, RaceWorld session)
			: base(world, session)
		{
			this.groundContacts = new List<GroundContact>();
			this.isGrounded = false;
			this.IsFinished = false;
			this.wasGrounded = true;
			this.IsCrashed = false;
			base.SetState(RunnerState.Idle);
			this.SetSpinAngle(0f);
			this.groundSlope = 0f;
			this.bumpFrames = 0;
			this.steerAngle = 0f;
			this.TargetLane = 0f;
			this.pitch = 0f;
			this.SetBlendWeight(0f);
			this.Velocity = 0f;
			this.SetTiltAngle(0f);
			this.pitchVelocity = 0f;
			FrameBasis basis = FrameBasis.FromPose(this.rotation);
			this.direction = basis.GetAxis(2);
			this.direction.Normalize();
			this.pitchedForward = this.direction;
			this.up = Vector3D.Up;
			this.frontSuspension.Compression = 0.22f;
			this.backSuspension.Compression = this.frontSuspension.Compression;
			this.frontSuspension.PreviousCompression = this.frontSuspension.Compression;
			this.backSuspension.PreviousCompression = this.backSuspension.Compression;
			this.pendingJump = BikeController.JumpState.Neutral;
			this.groundHit.Normal = Vector3D.Up;
			this.contactMode = BikeController.ContactMode.WheelSpan;
			this.suspensionMode = BikeController.SuspensionMode.Active;
			// At 50 ticks per second this is 1; at 100 it is 0.5.
			this.tickScale = 50f / this.Physics.TicksPerSecond();
			// Clears both collision-tick rings so that no earlier collision counts toward a crash
			// burst.
			this.GetState();
			CollisionShape bodyShape = this.Physics.Shapes.CreateBox(this.bodySize);
			this.bodyCollider = this.Physics.CreateBody(bodyShape, true, true);
			this.Physics.AddBody(this.bodyCollider);
			// Per-wheel box colliders exist only when DualRay is chosen here, and the DualRay
			// probes depend on them. With the WheelSpan mode set above, only the body box is made.
			if (this.contactMode == BikeController.ContactMode.DualRay) {
				CollisionShape frontShape = this.Physics.Shapes.CreateBox(this.wheelSize);
				this.frontWheelCollider = this.Physics.CreateBody(frontShape, true, true);
				this.Physics.AddBody(this.frontWheelCollider);
				CollisionShape backShape = this.Physics.Shapes.CreateBox(this.wheelSize);
				this.backWheelCollider = this.Physics.CreateBody(backShape, true, true);
				this.Physics.AddBody(this.backWheelCollider);
			}
		}

		/// <summary>
		/// Returns the clamped difficulty stored by UpdateView, or 0 before the first call.
		/// </summary>
		public float Reset() {
			return this.difficulty;
		}

		/// <summary>
		/// Grip and slowdown blend on the cube of the clamped value; the rest blend linearly on the
		/// value as passed. Example at 0.5: curve is 0.125, so gripFactor = 0.5*0.125 + 0.95*0.875
		/// ≈ 0.894, slowdownFactor 0.925, rollingResistance 0.155 and accelerationScale 0.5.
		/// Steering rate, steer speed scale and throttle force blend equal endpoints, so they stay
		/// at 3.5, 1.6 and 0.4.
		/// </summary>
		public void UpdateView(float value) {
			this.difficulty = MathUtil.Clamp(value, 0f, 1f);
			float curve = MathUtil.Pow(this.difficulty, 3f);
			this.gripFactor = 0.5f * curve + 0.95f * (1f - curve);
			this.steerSpeedScale = 1.6f * value + 1.6f * (1f - value);
			this.steeringRate = 3.5f * value + 3.5f * (1f - value);
			this.throttleForce = 0.4f * value + 0.4f * (1f - value);
			this.rollingResistance = 0.3f * value + 0.01f * (1f - value);
			this.slowdownFactor = 0.4f * curve + 1f * (1f - curve);
			this.accelerationScale = 0f * value + 1f * (1f - value);
		}

		public override Vector3D CurrentPosition() {
			return this.position;
		}

		/// <summary>
		/// Returns the ground normal; DefaultRotation below returns the ground point. Both come
		/// from groundHit as the last Advance or CanAccept set it.
		/// </summary>
		public override Vector3D DefaultPosition() {
			return this.groundHit.Normal;
		}

		public override Vector3D DefaultRotation() {
			return this.groundHit.Point;
		}

		/// <summary>
		/// Returns the position at the start of the last Advance.
		/// </summary>
		public override Vector3D CurrentRotation() {
			return this.previousPosition;
		}

		public override Vector3D SamplePosition() {
			return this.framePosition;
		}

		public override CameraPose SampleFrame() {
			return this.rotation;
		}

		/// <summary>
		/// Outputs the front and back wheel compressions.
		/// </summary>
		public override void GetRange(out float front, out float back) {
			front = this.frontSuspension.Compression;
			back = this.backSuspension.Compression;
		}

		/// <summary>
		/// True only when both wheel probes found ground on the last UpdateGroundContact, whether
		/// touching or not.
		/// </summary>
		public override bool CanJump() {
			return this.SecondaryContact.HasProbe && this.PrimaryContact.HasProbe;
		}

		public override void SetSpeed(float speed) {
		}

		/// <summary>
		/// Resets both collision rings and their indices. A value of -1000 lies more than a second
		/// back for any tick count at or above TicksPerSecond - 1000, so no old slot can make
		/// GetNextState or GetBlendWeight report a burst.
		/// </summary>
		protected void GetState() {
			for (int i = 0; i < this.collisionTicks.Length; i++) {
				this.collisionTicks[i] = -1000;
			}
			this.collisionIndex = 0;
			for (int j = 0; j < this.unfilteredCollisionTicks.Length; j++) {
				this.unfilteredCollisionTicks[j] = -1000;
			}
			this.unfilteredCollisionIndex = 0;
		}

		/// <summary>
		/// Advances the ring to its oldest entry, which was written five calls ago. If that tick
		/// lies within the last second, this is the sixth collision inside one second, and the
		/// method returns true without recording. Otherwise the current tick replaces the entry.
		/// Example at 50 ticks per second: entries 10, 20, 30, 40, 50 and a call at tick 55 find 10
		/// &gt; 5, so the result is true.
		/// </summary>
		protected bool GetNextState() {
			this.collisionIndex = (this.collisionIndex + 1) % this.collisionTicks.Length;
			if (this.collisionTicks[this.collisionIndex] > this.Physics.Tick - this.Physics.TicksPerSecond()) {
				return true;
			}
			this.collisionTicks[this.collisionIndex] = this.Physics.Tick;
			return false;
		}

		/// <summary>
		/// Same five-per-second test as GetNextState, but on the unfiltered ring, so the two counts
		/// run independently.
		/// </summary>
		protected bool GetBlendWeight() {
			this.unfilteredCollisionIndex = (this.unfilteredCollisionIndex + 1) % this.unfilteredCollisionTicks.Length;
			if (this.unfilteredCollisionTicks[this.unfilteredCollisionIndex] > this.Physics.Tick - this.Physics.TicksPerSecond()) {
				return true;
			}
			this.unfilteredCollisionTicks[this.unfilteredCollisionIndex] = this.Physics.Tick;
			return false;
		}

		/// <summary>
		/// In collision-debug mode only, stores the pose of a hit body whose tag is a BodyTag owned
		/// by a DynamicEntity, for Advance to draw.
		/// </summary>
		protected void RecordGroundContacts(PhysicsBody body) {
			if (!this.drawCollisionDebug) {
				return;
			}
			BodyTag tag = body.Tag as BodyTag;
			if (tag != null) {
				DynamicEntity entity = tag.Owner as DynamicEntity;
				if (entity != null) {
					BikeController.GroundContact item = default(BikeController.GroundContact);
					item.ContactNormal = new Vector3D(entity.GetPosition().X, entity.GetPosition().Y, entity.GetPosition().Z);
					item.ContactPoint = body.Frame.GetPosition();
					item.ContactFrame = FrameBasis.FromPose(body.Frame.GetRotation());
					this.groundContacts.Add(item);
				}
			}
		}

		/// <summary>
		/// Formats the three components with two decimals for log lines.
		/// </summary>
		private string FormatVector(Vector3D vector)
		{
			return vector.X.ToString("0.00") + ", " + vector.Y.ToString("0.00") + ", " + vector.Z.ToString("0.00");
		}

		/// <summary>
		/// Handles the contacts the last Collide call left on the body box. Contacts with a usable
		/// normal push the bike out, and wall-like ones facing the motion reflect it. Returns true
		/// when it crashed the bike through GetSpinAngle or changed pos or vel. Advance then adopts
		/// vel as the grip velocity and clears grounding.
		/// </summary>
		protected bool ResolveCollision(ref Vector3D pos, ref Vector3D vel, Vector3D moveDir)
		{
			float minCrashAngle = -1f;
			float maxCrashAngle = -0.5f;
			float minTurnAngle = -1f;
			float maxTurnAngle = 0f;
			float minSpeed = 2f;
			float maxSpeed = 10f;
			// The thresholds loosen with speed between 2 and 10. At 6 m/s speedFactor is 0.5, so a
			// head-on hit crashes below a flat cosine of -0.75 and a turn crashes at or below
			// -0.5. At 2 m/s or less, both sit at -1.
			float speedFactor = MathUtil.Clamp((this.Velocity - minSpeed) / (maxSpeed - minSpeed), 0f, 1f);
			float crashAngle = minCrashAngle + (maxCrashAngle - minCrashAngle) * speedFactor;
			float turnLimit = minTurnAngle + (maxTurnAngle - minTurnAngle) * speedFactor;
			bool result = false;
			if (this.bodyCollider.HasContacts) {
				Vector3D flatDir = new Vector3D(moveDir.X, 0f, moveDir.Z);
				flatDir.Normalize();
				Vector3D reflected = Vector3D.Zero;
				Vector3D normalSum = Vector3D.Zero;
				Vector3D pushOut = Vector3D.Zero;
				int hitCount = 0;
				float maxDepth = 0f;
				bool crash = false;
				bool anyContact = false;
				foreach (BodyContact contact in this.bodyCollider.Contacts) {
					Vector3D flatNormal = new Vector3D(contact.Normal.X, 0f, contact.Normal.Z);
					// Skips contacts whose normal is vertical or whose squared length is below
					// 0.9.
					if (flatNormal.LengthSquared() != 0f && contact.Normal.LengthSquared() >= 0.9f) {
						flatNormal.Normalize();
						float flatAngle = flatDir.Dot(flatNormal);
						float contactAngle = moveDir.Dot(contact.Normal);
						float verticalAngle = contact.Normal.Dot(this.up);
						if (this.drawCollisionDebug) {
							Debug.DrawLine(contact.Point.ToUnity(), (contact.Point + contact.Normal).ToUnity(), Color.green);
							this.RecordGroundContacts(contact.Body);
						}
						anyContact = true;
						// Only normals whose dot with up lies between -0.6 and 0.7 count as walls.
						// Flatter and overhang-like normals add nothing here but still count
						// toward anyContact.
						if (verticalAngle <= 0.7f && verticalAngle >= -0.6f) {
							// pushOut sums the normals weighted by depth. Only its direction is
							// used later; the length comes from maxDepth.
							pushOut += contact.Normal * contact.Depth;
							maxDepth = MathUtil.Max(maxDepth, contact.Depth);
							// flatAngle < 0 means the wall faces against the horizontal motion.
							// The bounce mirrors moveDir, using the horizontal cosine (at least
							// 0.01 in magnitude) as the normal component.
							if (flatAngle < 0f) {
								Vector3D projected = contact.Normal * MathUtil.Min(flatAngle, -0.01f);
								Vector3D bounce = moveDir - 2f * projected;
								reflected += bounce;
								normalSum += contact.Normal;
								float reflectAngle = bounce.Dot(moveDir);
								// Crashes when the hit is steeper than crashAngle and the bounce
								// turns the bike backward against moveDir.
								if (flatAngle < crashAngle && reflectAngle < 0f) {
									if (this.contactChanged) {
										Logger.Log(LogCat.PHYSICS, string.Concat(new object[]
										{
											"cangle triggered crash, cAngle = ",
											contactAngle.ToString("0.00"),
											" vAngle = ",
											verticalAngle.ToString("0.00"),
											" interval = ",
											contact.Depth.ToString("0.00"),
											" cAngleFlat = ",
											flatAngle.ToString("0.00"),
											" rAngle = ",
											reflectAngle.ToString("0.00")
										}));
									}
									crash = true;
								}
								if (this.drawCollisionDebug) {
									Debug.DrawLine(contact.Point.ToUnity(), (contact.Point + bounce).ToUnity(), Color.red);
								}
								hitCount++;
							}
						}
					}
				}
				// After the finish, walls neither reflect nor crash the bike; only the push-out
				// below still moves it.
				if (hitCount > 0 && !this.IsFinished) {
					if (this.contactChanged) {
						Logger.Log(LogCat.PHYSICS, "doing box check against ground mesh");
					}
					reflected.Normalize();
					normalSum.Normalize();
					float turnAngle = reflected.Dot(moveDir);
					// Fraction of speed kept after a bounce: 0.4 for a turnAngle at or below 0,
					// rising to 0.9 at turnAngle 1. For example, turnAngle 0.6 gives 0.7.
					float bounceFactor = MathUtil.Max(0f, turnAngle) * 0.5f + 0.4f;
					// Velocity is replaced only when the averaged wall normal does not point along
					// the heading and opposes the motion. The speed used is at least 0.5 before
					// the factor is applied.
					if (normalSum.Dot(this.direction) < 0.1f && normalSum.Dot(moveDir) < 0f) {
						vel = reflected * MathUtil.Max(this.Velocity, 0.5f) * bounceFactor;
						Logger.Log(LogCat.PHYSICS, "reflection changed velocity");
					}
					// If the reflected direction turns too far from the motion, the bike crashes.
					// At low speed turnLimit is -1, so only a full reversal does so.
					if (turnAngle <= turnLimit) {
						Logger.Log(LogCat.PHYSICS, string.Concat(new object[]
						{
							"velocity direction change triggered crash, angle = ",
							turnAngle,
							", oldDir = ",
							this.FormatVector(moveDir),
							", newDir = ",
							this.FormatVector(reflected)
						}));
						crash = true;
					}
					if (this.drawCollisionDebug) {
						Debug.DrawLine(pos.ToUnity(), (pos + moveDir).ToUnity(), Color.yellow);
						Debug.DrawLine(pos.ToUnity(), (pos + reflected).ToUnity(), Color.magenta);
					}
					this.isGrounded = false;
					// Counts this wall hit toward the five-per-second limit.
					if (this.GetNextState()) {
						Logger.Log(LogCat.PHYSICS, "more than 5 collisions/sec triggered crash");
						crash = true;
					}
					// Crash paths return at once and skip the push-out.
					if (crash && !this.IsFinished) {
						this.GetSpinAngle();
						Logger.Log(LogCat.PHYSICS, "collision crash, " + hitCount + " points");
						return true;
					}
					// A survived wall hit reseeds the ground-sample ring and sets the runner state
					// to Crashed while IsCrashed stays false. The simulation continues, and
					// Advance does not replace that state with Falling.
					this.FillGroundSamples(this.position);
					base.SetState(RunnerState.Crashed);
					result = true;
				}
				if (pushOut.LengthSquared() > 0f) {
					pushOut.Normalize();
					// Moves the bike along the summed normal by the deepest penetration, capped at
					// 1. Only a depth of 1 or more reaches the large-translation crash.
					Vector3D translation = pushOut * MathUtil.Min(1f, maxDepth);
					pos += translation;
					if (this.contactChanged) {
						Logger.Log(LogCat.PHYSICS, "translate " + this.FormatVector(translation) + ", l = " + translation.Length().ToString("0.00"));
					}
					if (translation.Length() >= 1f && !this.IsFinished) {
						Logger.Error(LogCat.PHYSICS, "crash, large translation: " + this.FormatVector(translation), null);
						this.GetSpinAngle();
						return true;
					}
					result = true;
				}
				// Any usable contact, wall or not, counts toward a separate five-per-second limit;
				// exceeding it crashes the bike.
				if (anyContact && this.GetBlendWeight() && !this.IsFinished) {
					Logger.Log(LogCat.PHYSICS, "exceeded unfiltered collision limit, crash");
					this.GetSpinAngle();
					return true;
				}
			}
			return result;
		}

		/// <summary>
		/// Casts a short ray through point along normal, 0.1 to each side, and reports whether a
		/// surface is found there. Distance and normal angle are only logged.
		/// </summary>
		private bool ConfirmCollisionPoint(Vector3D point, Vector3D normal, Vector3D moveDir)
		{
			RayHit hit;
			if (this.Physics.Raycast(out hit, point - normal * 0.1f, point + normal * 0.1f, true)) {
				if (this.drawCollisionDebug) {
					Debug.DrawLine((point - normal * 0.1f).ToUnity(), hit.Point.ToUnity(), Color.blue);
					Debug.DrawLine((point + normal * 0.1f).ToUnity(), hit.Point.ToUnity(), Color.cyan);
					Debug.DrawLine(hit.Point.ToUnity(), (hit.Point + hit.Normal).ToUnity(), Color.grey);
				}
				float distance = (point - hit.Point).Length();
				float normalsAngle = moveDir.Dot(hit.Normal);
				Logger.Log(LogCat.PHYSICS, string.Concat(new string[]
				{
					"hit confirmed, dist = ",
					distance.ToString("0.00"),
					", normals angle",
					normalsAngle.ToString("0.00")
				}));
				return true;
			}
			Logger.Log(LogCat.PHYSICS, "checkCollision: point could not be confirmed");
			return false;
		}

		/// <summary>
		/// The order of steps matters: steering before motion, collision before ground forces,
		/// integration before re-probing, and the collider pose last so the next Advance sees its
		/// contacts.
		/// </summary>
		public override void Advance(float dt) {
			this.GetTiltAngle();
			// A non-zero steerAngle becomes the steering input used below. At exactly 0, the input
			// keeps whatever value it already had.
			if (this.steerAngle != 0f) {
				this.PendingJumpBoost = this.steerAngle;
			}
			// After the finish the input is fixed to full brake, no throttle and no steering.
			if (this.IsFinished) {
				this.SpeedMultiplier = 1f;
				this.PendingDrop = 0f;
				this.PendingJumpBoost = 0f;
			}
			foreach (BikeController.GroundContact contact in this.groundContacts) {
				this.DebugDrawBox(contact.ContactPoint, contact.ContactFrame, contact.ContactNormal);
			}
			// A crashed bike keeps its last pose, and nothing below runs.
			if (this.IsCrashed) {
				return;
			}
			float steerInput = this.PendingJumpBoost * MathUtil.Min(1f, this.speedRatio);
			// Each tick the smoothing keeps steerBlend of the old value: 0.7 at dt 0.02, 0.49 at
			// dt 0.01.
			float steerBlend = MathUtil.Pow(0.7f, 0.02f / dt);
			this.smoothedSteer = this.smoothedSteer * steerBlend + steerInput * (1f - steerBlend);
			this.smoothedSteer = MathUtil.Clamp(this.smoothedSteer, -0.5f, 0.5f);
			// The heading turns by input times steeringRate radians per second. For example, 0.5 *
			// 3.5 * 0.02 = 0.035 rad in one 50 Hz tick.
			this.direction = this.direction.RotateAround(Vector3D.Up, this.PendingJumpBoost * this.steeringRate * dt);
			this.direction.Normalize();
			// PositionDelta / Velocity is the unit direction of last tick's motion, because the
			// end of Advance sets Velocity to its length. moveDir is the heading tilted to that
			// climb; slopeDir is the heading tilted to the ground slope.
			float climbAngle = -MathUtil.Asin((this.PositionDelta * (1f / this.Velocity)).Dot(Vector3D.Up));
			float slopeAngle = MathUtil.Asin(this.groundSlope);
			Vector3D right = Vector3D.Cross(Vector3D.Up, this.direction);
			Vector3D moveDir = this.direction.RotateAround(right, climbAngle);
			Vector3D slopeDir = this.direction.RotateAround(right, slopeAngle);
			Vector3D velocity = moveDir * this.Velocity;
			// There are two velocity candidates. velocity follows the new heading at the old
			// speed; gripVelocity keeps last tick's motion. Forces go into both, some at half
			// strength, and slipFactor blends them later.
			Vector3D oldVelocity = this.PositionDelta;
			Vector3D gripVelocity = this.PositionDelta;
			// Clamps the throttle and brake inputs to non-negative values.
			this.PendingDrop = MathUtil.Max(0f, this.PendingDrop);
			this.SpeedMultiplier = MathUtil.Max(0f, this.SpeedMultiplier);
			base.SetState((this.Velocity > 0.1f) ? RunnerState.Running : RunnerState.Idle);
			bool collided = false;
			// ResolveCollision may move position and replace velocity. The reflected velocity then
			// becomes gripVelocity too.
			if (this.ResolveCollision(ref this.position, ref velocity, moveDir)) {
				gripVelocity = velocity;
				this.isGrounded = false;
				collided = true;
				if (this.IsCrashed) {
					return;
				}
			}
			float slippery = 0f;
			float slowdown = 0f;
			// Surface values average the two wheels' materials. Slipperiness gets a squared noise
			// sample times 0.1 added, capped at 1. With no material table, or a missing wheel
			// material, both stay 0.
			if (this.Session.FeatureMaterials != null && this.SecondaryContact.Material != null && this.PrimaryContact.Material != null) {
				float noise = this.sampler.Next();
				noise = noise * noise * 0.1f;
				slippery = (this.SecondaryContact.Material.Slippery + this.PrimaryContact.Material.Slippery) * 0.5f;
				slippery = MathUtil.Min(1f, slippery + noise);
				slowdown = (this.SecondaryContact.Material.Slowdown + this.PrimaryContact.Material.Slowdown) * 0.5f;
			}
			bool onGround = false;
			if (this.isGrounded) {
				// The body never sinks below the ground point, and up to 0.3 above it still counts
				// as on ground.
				if (this.groundHit.Point.Y > this.position.Y) {
					this.position.Y = this.groundHit.Point.Y;
				}
				if (this.groundHit.Point.Y + 0.3f > this.position.Y) {
					onGround = true;
					// Throttle sets the state to Sliding, and braking while moving sets it to
					// Jumping; when both apply, Jumping wins.
					base.SetState((this.PendingDrop > 0f) ? RunnerState.Sliding : base.GetState());
					base.SetState((this.SpeedMultiplier > 0f && this.Velocity > 0.1f) ? RunnerState.Jumping : base.GetState());
					// The suspension lift pushes up by average compression * 5 per 0.02 s, damped
					// by how fast the average changed. Example: compression 0.22 at dt 0.02 gives
					// 1.1; a change of 0.05 since last tick gives damping 0.1, so the lift is 1.0.
					float averageCompression = (this.frontSuspension.Compression + this.backSuspension.Compression) * 0.5f;
					float lift = averageCompression * 5f * (0.02f / dt);
					float damping = MathUtil.Min(MathUtil.Abs(this.averageSuspension - averageCompression) * 50f * dt * 2f, lift);
					lift -= damping;
					this.averageSuspension = averageCompression;
					velocity += Vector3D.Up * lift;
					gripVelocity += Vector3D.Up * lift;
					// Throttle force fades from throttleForce at rest to 0.05 at top speed.
					// Example: speedRatio 0.5, throttleForce 0.4 and full input give 0.225, which
					// adds 0.225 * dt * 50 = 0.225 m/s along slopeDir in a 0.02 s tick.
					float throttle = (0.05f * this.speedRatio + this.throttleForce * (1f - this.speedRatio)) * this.PendingDrop;
					velocity += slopeDir * throttle * dt * 50f;
					// Slope gravity uses the heading against the mean wheel normal. A positive
					// value means the ground falls away ahead and always pulls the bike; a
					// negative value only slows a bike that is moving forward.
					float slope = this.direction.Dot(this.SecondaryContact.Normal + this.PrimaryContact.Normal) * 0.5f;
					if ((slope < 0f && this.signedSpeed > 0f) || slope > 0f) {
						velocity += slopeDir * slope * 9.8f * dt;
						gripVelocity += slopeDir * slope * 9.8f * dt;
					}
					// Braking removes up to 15 * input * dt of speed but never more than the
					// current speed, so it stops the bike without reversing it. The grip side gets
					// half the braking.
					velocity -= moveDir * MathUtil.Min(this.SpeedMultiplier * 15f * dt, this.Velocity);
					gripVelocity -= moveDir * MathUtil.Min(this.SpeedMultiplier * 15f * 0.5f * dt, this.Velocity * 0.5f);
					// Rolling resistance plus material slowdown, scaled by speedRatio so it
					// vanishes at rest. At 10 m/s with rollingResistance 0.155, no slowdown and dt
					// 0.02: 0.155 * 55 * 0.5 * 0.02 ≈ 0.085 m/s.
					velocity -= moveDir * ((this.rollingResistance + slowdown * 2f * this.slowdownFactor) * 55f * this.speedRatio * dt);
					// Holding the brake below 1 m/s stops horizontal motion outright.
					if (this.Velocity < 1f && this.SpeedMultiplier > 0f) {
						velocity.X = 0f;
						velocity.Z = 0f;
						gripVelocity.X = 0f;
						gripVelocity.Z = 0f;
					}
					// Slip is the larger of material slip (0.9 of slipperiness) and steering slip,
					// scaled by gripFactor. Example: speedRatio 0.5 and steering 0.3 give
					// steerSlip 0.6; at gripFactor 0.95 the grip is 0.57, unless slipFactor is
					// already higher.
					float slip = slippery * 0.9f;
					float steerSlip = MathUtil.Min(1f, this.speedRatio * MathUtil.Abs(this.PendingJumpBoost) * 4f);
					float grip = MathUtil.Max(steerSlip, slip) * this.gripFactor;
					this.slipFactor = MathUtil.Max(this.slipFactor, grip);
					this.SetSpinAngle(this.slipFactor);
					// Adds extra throttle while slipping, scaled by accelerationScale and
					// tickScale. At difficulty 1 accelerationScale is 0, so this term vanishes.
					velocity += slopeDir * throttle * steerSlip * this.accelerationScale * this.tickScale;
				} else {
					// Ground point more than 0.3 below the body: treated as airborne, with full
					// slip and unloaded wheels.
					this.slipFactor = 1f;
					this.frontSuspension.Compression = 0f;
					this.backSuspension.Compression = 0f;
				}
			} else {
				this.slipFactor = 1f;
			}
			if (!onGround && base.GetState() != RunnerState.Crashed) {
				base.SetState(RunnerState.Falling);
			}
			// The bump push follows half a sine over six ticks, peaking at 3 m/s when bumpFrames
			// is 3. It acts along the mean of body up and world up.
			if (this.bumpFrames > 0) {
				float bump = MathUtil.Sin((float)this.bumpFrames / 6f * 3.1415927f) * 3f;
				Vector3D bumpDir = (this.up + Vector3D.Up) * 0.5f;
				velocity += bumpDir * bump;
				gripVelocity += bumpDir * bump;
				this.bumpFrames--;
			}
			// gripBlend is slipFactor per 0.02 s. At slipFactor 0.5 and dt 0.02, the result is an
			// even mix of heading-following motion and old motion.
			float gripBlend = MathUtil.Pow(this.slipFactor, dt / 0.02f);
			velocity = (1f - gripBlend) * velocity + gripBlend * gripVelocity;
			this.slipFactor = MathUtil.Max(this.slipFactor - 1f * dt, 0f);
			// Applies gravity at double strength, then drag proportional to speed squared. At 20
			// m/s and dt 0.02, velocity shrinks by 0.0075 of itself, i.e. 0.15 m/s.
			velocity += Vector3D.Down * 9.8f * dt * 2f;
			velocity -= velocity * this.Velocity * 0.01875f * dt;
			// Caps the change in vertical speed at ±5 per tick against last tick's motion, and
			// logs the hard hit.
			float verticalChange = velocity.Y - oldVelocity.Y;
			if (MathUtil.Abs(verticalChange) > 5f) {
				Logger.Log(LogCat.PHYSICS, string.Concat(new object[]
				{
					"hard hit, nextVel.y =",
					verticalChange.ToString("0.0"),
					", ground contact: ",
					onGround,
					", ",
					this.wasGrounded
				}));
				velocity.Y = MathUtil.Clamp(verticalChange, -5f, 5f) + oldVelocity.Y;
			}
			// Upward speed never exceeds 18.
			velocity.Y = MathUtil.Min(velocity.Y, 18f);
			Vector3D step = velocity * dt;
			Vector3D nextPosition = this.position + step;
			// Horizontal progress along the heading; its sign becomes the sign of signedSpeed.
			float forwardStep = new Vector3D(step.X, 0f, step.Z).Dot(this.direction);
			this.wasGrounded = onGround;
			// Direct mode records the ground one unit ahead of the next position into the sample
			// ring. A miss stores height -10000 with the default material.
			if (this.contactMode == BikeController.ContactMode.Direct) {
				Vector3D rayStart = nextPosition + Vector3D.Up * 1f + this.direction * 1f;
				Vector3D rayEnd = nextPosition + Vector3D.Down * 10f + this.direction * 1f;
				RayHit hit;
				if (this.Physics.Raycast(out hit, rayStart, rayEnd, true)) {
					this.RecordGroundSample(this.TargetLane + forwardStep, hit.Normal, hit.Point.Y, this.Session.FeatureMaterials.Find(hit.Info));
				} else {
					this.RecordGroundSample(this.TargetLane + forwardStep, Vector3D.Up, -10000f, this.Session.FeatureMaterials.DefaultMaterial);
				}
			}
			Vector3D groundNormal;
			float groundHeight;
			float liftSpeed;
			// Contact flags before re-probing, kept to detect a wheel leaving the ground this
			// tick.
			bool frontWasTouching = this.SecondaryContact.InContact;
			bool backWasTouching = this.PrimaryContact.InContact;
			// Probing at the next position may crash the bike, which ends the tick.
			this.isGrounded = this.UpdateGroundContact(ref nextPosition, out groundNormal, out groundHeight, out liftSpeed, false);
			if (this.IsCrashed) {
				return;
			}
			Vector3D bodyPosition = nextPosition;
			this.groundHit.Point = new Vector3D(bodyPosition.X, groundHeight, bodyPosition.Z);
			this.groundHit.Normal = groundNormal;
			this.contactChanged = (frontWasTouching && !this.SecondaryContact.InContact) || (backWasTouching && !this.PrimaryContact.InContact) || (!this.SecondaryContact.HasProbe || !this.PrimaryContact.HasProbe) || collided;
			if (this.isGrounded) {
				// Only bodyPosition is lifted to the ground height here, and that lift flows into
				// PositionDelta. The stored position takes nextPosition, and the next tick's
				// ground snap catches it up.
				bodyPosition.Y = MathUtil.Max(bodyPosition.Y, groundHeight);
			}
			this.groundSlope = this.direction.Dot(groundNormal);
			float targetPitch = MathUtil.Asin(this.groundSlope);
			float suspensionDrop = 0f;
			// Active mode eases pitch toward the ground slope at a rate limited per tick, and
			// shifts compression between the wheels by the remaining error.
			if (this.suspensionMode == BikeController.SuspensionMode.Active) {
				if (this.wasGrounded || this.SecondaryContact.InContact || this.PrimaryContact.InContact) {
					// Braking above 0.5 m/s eases brakePitch toward 0.1 by a fifth per tick,
					// reaching 0.02 after one tick.
					float brakeLean = (this.SpeedMultiplier > 0f && this.Velocity > 0.5f) ? 0.1f : 0f;
					this.brakePitch = brakeLean * 0.2f + this.brakePitch * 0.8f;
					targetPitch += this.brakePitch;
					float pitchDelta = targetPitch - this.pitch;
					// The brake offset is taken back out of the error, so braking tilts the target
					// without compressing the suspension.
					pitchDelta -= this.brakePitch;
					// With throttle on and only the back wheel touching, the error shrinks to a
					// tenth, which softens the pull while the front wheel is up.
					if (this.PendingDrop > 0f && this.PrimaryContact.InContact && !this.SecondaryContact.InContact) {
						pitchDelta *= 0.1f;
					}
					float compressionDiff = MathUtil.Abs(this.frontSuspension.Compression - this.backSuspension.Compression);
					// The rate limit is 0.03 * response, shrinking as pitch nears 1.5 rad, and is
					// averaged with the last limit. Example at pitch 0, error 0.1 and equal
					// compressions: response 0.8, maxRate 0.024.
					float response = MathUtil.Abs(pitchDelta) * 3f + 0.5f + compressionDiff;
					float maxRate = (1f - MathUtil.Abs(this.pitch) / 1.5f) * 0.03f * response;
					this.pitchVelocity = maxRate * 0.5f + this.pitchVelocity * 0.5f;
					// The step toward the target is clamped to the smoothed limit, then scaled by
					// tickScale.
					float pitchStep = MathUtil.Clamp(targetPitch - this.pitch, -this.pitchVelocity, this.pitchVelocity);
					this.maxPitchDelta = MathUtil.Max(this.maxPitchDelta, pitchDelta);
					this.minPitchDelta = MathUtil.Min(this.minPitchDelta, pitchDelta);
					this.pitch += pitchStep * this.tickScale;
					// Each unit of error moves 5 units of compression from front to back. The
					// amount by which the lower wheel goes below 0, minus brakePitch and clamped
					// to 0..1, becomes suspensionDrop, which raises framePosition.
					this.frontSuspension.Compression -= pitchDelta * 5f;
					this.backSuspension.Compression += pitchDelta * 5f;
					float overshoot = -MathUtil.Min(this.frontSuspension.Compression, this.backSuspension.Compression);
					suspensionDrop = MathUtil.Clamp(overshoot - this.brakePitch, 0f, 1f);
				} else {
					// With neither wheel nor last tick on ground, pitch relaxes toward 0 at 0.5
					// rad per second of physics time, and the suspension unloads.
					this.pitch -= MathUtil.Min(MathUtil.Abs(this.pitch), this.Physics.DeltaTime() * 0.5f) * MathUtil.Sign(this.pitch);
					this.frontSuspension.Compression = 0f;
					this.backSuspension.Compression = 0f;
					this.brakePitch = 0f;
				}
			} else if (this.suspensionMode == BikeController.SuspensionMode.Off) {
				// Off mode runs a spring-damper on pitch, driven by the compression difference and
				// compression rates, and clamps pitch to ±1 rad. It sets the compressions around
				// averageSuspension and shifts both up by the lower one's overshoot, limited by
				// the headroom below 1.
				if (this.wasGrounded || this.SecondaryContact.InContact || this.PrimaryContact.InContact) {
					float brakeLean = (this.SpeedMultiplier > 0f && this.Velocity > 0.1f) ? 0.1f : 0f;
					targetPitch += brakeLean;
					float pitchDelta = targetPitch - this.pitch;
					pitchDelta -= brakeLean;
					if (this.PendingDrop > 0f && this.PrimaryContact.InContact && !this.SecondaryContact.InContact) {
						pitchDelta *= 0.1f;
					}
					float frontSpeed = MathUtil.Max(0f, (this.frontSuspension.Compression - this.frontSuspension.PreviousCompression) * this.frontSuspension.Compression);
					float backSpeed = MathUtil.Max(0f, (this.backSuspension.Compression - this.backSuspension.PreviousCompression) * this.backSuspension.Compression);
					float compressionDiff = this.backSuspension.Compression - this.frontSuspension.Compression;
					float speedDiff = backSpeed - frontSpeed;
					float stiffness = 5f;
					float damping = 10f;
					float friction = 0.3f;
					float torque = compressionDiff * stiffness + speedDiff * damping - this.pitchVelocity * friction;
					this.pitchVelocity = (this.pitchVelocity + torque) * 0.5f + this.pitchVelocity * 0.5f;
					this.pitch += this.pitchVelocity * this.Physics.DeltaTime();
					this.pitch = MathUtil.Clamp(this.pitch, -1f, 1f);
					this.frontSuspension.Compression = this.averageSuspension - pitchDelta * 5f;
					this.backSuspension.Compression = this.averageSuspension + pitchDelta * 5f;
					float overshoot = -MathUtil.Min(this.frontSuspension.Compression, this.backSuspension.Compression);
					float headroom = MathUtil.Max(0f, 1f - MathUtil.Max(this.frontSuspension.Compression, this.backSuspension.Compression));
					float correction = MathUtil.Clamp(overshoot, 0f, headroom);
					this.frontSuspension.Compression = MathUtil.Clamp(this.frontSuspension.Compression + correction, 0f, 1f);
					this.backSuspension.Compression = MathUtil.Clamp(this.backSuspension.Compression + correction, 0f, 1f);
					suspensionDrop = MathUtil.Clamp(overshoot - brakeLean, 0f, 1f);
				} else {
					this.frontSuspension.Compression = 0f;
					this.backSuspension.Compression = 0f;
				}
			}
			// Frame: side comes from world up and the heading, pitchedForward is tilted by pitch,
			// and up is perpendicular to both.
			Vector3D side = Vector3D.Cross(Vector3D.Up, this.direction);
			this.pitchedForward = this.direction.RotateAround(side, this.pitch);
			// The tilt target is twice the smoothed steering with the opposite sign, capped at
			// ±0.5. The stored blend weight keeps 80% of its old value per 0.02 s tick.
			float targetTilt = MathUtil.Clamp(-this.smoothedSteer * 2f, -0.5f, 0.5f);
			float tiltBlend = MathUtil.Pow(0.2f, 0.02f / dt);
			this.SetBlendWeight(base.GetBlendWeight() * (1f - tiltBlend) + targetTilt * tiltBlend);
			this.up = Vector3D.Cross(this.pitchedForward, side);
			// Next tick's velocity comes from the lifted body position. A vertical jump above 5
			// that also speeds the bike up is cut to ±2.5 around last tick's vertical speed and
			// capped at 18.
			this.PositionDelta = (bodyPosition - this.position) / dt;
			verticalChange = this.PositionDelta.Y - oldVelocity.Y;
			if (MathUtil.Abs(verticalChange) > 5f && this.PositionDelta.LengthSquared() > oldVelocity.LengthSquared()) {
				Logger.Log(LogCat.PHYSICS, string.Concat(new object[]
				{
				"postcalc hard accel, nextVel.y =",
				verticalChange.ToString("0.0"),
				", ground contact: ",
				onGround,
				", ",
				this.wasGrounded
				}));
				float limitedY = MathUtil.Clamp(verticalChange, -2.5f, 2.5f) + oldVelocity.Y;
				limitedY = MathUtil.Min(limitedY, 18f);
				this.PositionDelta = new Vector3D(this.PositionDelta.X, limitedY, this.PositionDelta.Z);
			}
			FrameBasis frame = new FrameBasis(ref side, ref this.up, ref this.pitchedForward, false);
			this.rotation = CameraPose.FromBasis(frame);
			// The rendered frame point sits 0.2 below the body along up, reduced by
			// suspensionDrop.
			this.framePosition = bodyPosition - this.up * (0.2f * (1f - suspensionDrop));
			this.previousPosition = this.position;
			// A collision after the finish freezes the bike in place. Otherwise the bike moves and
			// its speed comes from the actual motion.
			if (!collided || !this.IsFinished) {
				this.position = nextPosition;
				this.Velocity = this.PositionDelta.Length();
			} else {
				this.Velocity = 0f;
				this.PositionDelta = Vector3D.Zero;
			}
			// signedSpeed and speedRatio feed next tick's slope and resistance terms. SetTiltAngle
			// stores the highest speed reached so far.
			this.signedSpeed = this.Velocity * MathUtil.Sign(forwardStep);
			this.speedRatio = MathUtil.Min(1f, this.Velocity / 20f);
			this.SetTiltAngle(MathUtil.Max(base.GetTiltAngle(), this.Velocity));
			// TargetLane advances by the horizontal distance actually moved along the heading,
			// keeping the ground-sample scale in step with position.
			Vector3D moved = this.position - this.previousPosition;
			moved.Y = 0f;
			this.TargetLane += moved.Dot(this.direction);
			this.frontSuspension.PreviousCompression = this.frontSuspension.Compression;
			this.backSuspension.PreviousCompression = this.backSuspension.Compression;
			if (this.bodyCollider != null) {
				// The body box centre sits 0.8 above the body point along up, plus 0.3 per unit of
				// mean compression. The Collide call here supplies the contacts ResolveCollision
				// reads on the next tick.
				Vector3D colliderPosition = bodyPosition + this.up * (0.8f + this.averageSuspension * 0.3f);
				this.bodyCollider.Frame.SetPose(colliderPosition, this.rotation);
				if (this.drawCollisionDebug) {
					this.DebugDrawBox(colliderPosition, frame, this.bodySize);
				}
				// The track's Ground layer is switched on only for this Collide, and only when
				// contact did not change. Otherwise the box collides with the layer as this class
				// left it after its last toggle, which is off.
				if (!this.contactChanged) {
					this.Session.TrackPhysics.SetShapesEnabled(CollisionShapeBuilder.CollisionLayer.Ground, true);
				}
				this.bodyCollider.Refresh();
				this.Physics.Collide(this.bodyCollider);
				if (!this.contactChanged) {
					this.Session.TrackPhysics.SetShapesEnabled(CollisionShapeBuilder.CollisionLayer.Ground, false);
				}
			}
		}

		/// <summary>
		/// Places the bike at start, facing along the pose's forward axis, at rest and grounded,
		/// and always returns true. The point is raised by 0.16 and the ground ring refilled. Both
		/// wheels are then probed in placing mode, which skips the clip checks that lift or fail
		/// and the wall crash, and the body drops to the resulting height.
		/// </summary>
		public override bool CanAccept(CameraPose pose, Vector3D start)
		{
			this.frontSuspension.Compression = 0.22f;
			this.backSuspension.Compression = this.frontSuspension.Compression;
			this.groundHit.Point = start;
			this.groundHit.Normal = Vector3D.Up;
			start.Y += 0.16f;
			this.previousPosition = start;
			this.position = start;
			this.rotation = pose;
			FrameBasis basis = FrameBasis.FromPose(pose);
			this.direction = basis.GetAxis(2);
			this.pitchedForward = this.direction;
			this.PositionDelta = Vector3D.Zero;
			this.Velocity = 0f;
			this.pitch = 0f;
			this.bumpFrames = 0;
			this.groundSlope = 0f;
			this.steerAngle = 0f;
			this.pitchVelocity = 0f;
			this.SetBlendWeight(0f);
			this.brakePitch = 0f;
			this.isGrounded = true;
			this.signedSpeed = 0f;
			base.SetState(RunnerState.Idle);
			this.FillGroundSamples(this.position);
			float groundHeight;
			float liftSpeed;
			// The computed ground normal becomes the bike's up.
			this.UpdateGroundContact(ref this.position, out this.up, out groundHeight, out liftSpeed, true);
			this.position.Y = groundHeight;
			this.previousPosition = this.position;
			this.framePosition = this.position - this.up * 0.2f;
			this.frontSuspension.PreviousCompression = this.frontSuspension.Compression;
			this.backSuspension.PreviousCompression = this.backSuspension.Compression;
			// The resulting compressions seed PreviousCompression and averageSuspension, so the
			// first Advance sees no compression change.
			this.averageSuspension = (this.frontSuspension.PreviousCompression + this.backSuspension.PreviousCompression) * 0.5f;
			Vector3D side = Vector3D.Cross(this.up, this.direction);
			// Forward is made perpendicular to the ground normal again, and pitch starts at the
			// slope's angle.
			this.pitchedForward = Vector3D.Cross(side, this.up);
			this.groundSlope = this.direction.Dot(this.up);
			this.pitch = MathUtil.Asin(this.groundSlope);
			FrameBasis frame = new FrameBasis(ref side, ref this.up, ref this.pitchedForward, false);
			this.rotation = CameraPose.FromBasis(frame);
			this.GetState();
			if (this.bodyCollider != null) {
				Vector3D colliderPosition = this.position + this.up * (0.8f + this.averageSuspension * 0.3f);
				this.bodyCollider.Frame.SetPose(colliderPosition, this.rotation);
				if (this.drawCollisionDebug) {
					this.DebugDrawBox(colliderPosition, frame, this.bodySize);
				}
				// Unlike Advance, this Collide always runs with the Ground layer on.
				this.Session.TrackPhysics.SetShapesEnabled(CollisionShapeBuilder.CollisionLayer.Ground, true);
				this.bodyCollider.Refresh();
				this.Physics.Collide(this.bodyCollider);
				this.Session.TrackPhysics.SetShapesEnabled(CollisionShapeBuilder.CollisionLayer.Ground, false);
			}
			return true;
		}

		/// <summary>
		/// Draws the 12 edges of a box centred on center, with full extents size along basis axes
		/// 0, 1 and 2.
		/// </summary>
		protected void DebugDrawBox(Vector3D center, FrameBasis basis, Vector3D size)
		{
			Vector3D halfX = basis.GetAxis(0) * size.X * 0.5f;
			Vector3D halfY = basis.GetAxis(1) * size.Y * 0.5f;
			Vector3D halfZ = basis.GetAxis(2) * size.Z * 0.5f;
			Debug.DrawLine((center - halfX - halfY - halfZ).ToUnity(), (center + halfX - halfY - halfZ).ToUnity(), Color.white);
			Debug.DrawLine((center - halfX - halfY + halfZ).ToUnity(), (center + halfX - halfY + halfZ).ToUnity(), Color.white);
			Debug.DrawLine((center - halfX - halfY - halfZ).ToUnity(), (center - halfX - halfY + halfZ).ToUnity(), Color.white);
			Debug.DrawLine((center + halfX - halfY - halfZ).ToUnity(), (center + halfX - halfY + halfZ).ToUnity(), Color.white);
			Debug.DrawLine((center - halfX + halfY - halfZ).ToUnity(), (center + halfX + halfY - halfZ).ToUnity(), Color.white);
			Debug.DrawLine((center - halfX + halfY + halfZ).ToUnity(), (center + halfX + halfY + halfZ).ToUnity(), Color.white);
			Debug.DrawLine((center - halfX + halfY - halfZ).ToUnity(), (center - halfX + halfY + halfZ).ToUnity(), Color.white);
			Debug.DrawLine((center + halfX + halfY - halfZ).ToUnity(), (center + halfX + halfY + halfZ).ToUnity(), Color.white);
			Debug.DrawLine((center - halfX - halfY - halfZ).ToUnity(), (center - halfX + halfY - halfZ).ToUnity(), Color.white);
			Debug.DrawLine((center - halfX - halfY + halfZ).ToUnity(), (center - halfX + halfY + halfZ).ToUnity(), Color.white);
			Debug.DrawLine((center + halfX - halfY - halfZ).ToUnity(), (center + halfX + halfY - halfZ).ToUnity(), Color.white);
			Debug.DrawLine((center + halfX - halfY + halfZ).ToUnity(), (center + halfX + halfY + halfZ).ToUnity(), Color.white);
		}

		/// <summary>
		/// Marks the crash and stops the bike. Nothing happens after the finish, and a repeat call
		/// only warns.
		/// </summary>
		protected void GetSpinAngle()
		{
			if (this.IsFinished) {
				return;
			}
			if (this.IsCrashed) {
				Logger.Warning(LogCat.PHYSICS, "crash() was called although biker was already crashing", null);
			}
			Logger.Log(LogCat.PHYSICS, "CRASH");
			// Advance checks IsCrashed after each step that can call this, and returns early once
			// it is set.
			this.IsCrashed = true;
			this.Velocity = 0f;
			this.PositionDelta = Vector3D.Zero;
			base.SetState(RunnerState.Landing);
			// Clears the collision rings, so burst counting starts fresh.
			this.GetState();
			this.SetSpinAngle(0f);
		}

		/// <summary>
		/// Eases steerAngle toward PendingSlideBoost, scaled down by speed. The factor falls from 1
		/// at rest to 0 at 20 * steerSpeedScale, which is 32 m/s at a scale of 1.6, so at 16 m/s it
		/// is 0.5. Below 1 m/s the target is also multiplied by the speed.
		/// </summary>
		protected void GetTiltAngle()
		{
			float speedFactor = MathUtil.Clamp(1f - this.Velocity / (20f * this.steerSpeedScale), 0f, 1f);
			float targetSteer = this.PendingSlideBoost * speedFactor;
			if (this.Velocity < 1f) {
				targetSteer *= this.Velocity;
			}
			float steerDelta = targetSteer - this.steerAngle;
			int steerSign = MathUtil.Sign(steerDelta);
			float steerRate = speedFactor;
			// Reversing or releasing the input steers at 10 times the factor in rad/s; otherwise
			// at 2.5 times. At factor 0.5 and dt 0.02, a reversal moves at most 0.1 rad per tick
			// and never overshoots.
			if (MathUtil.Sign(targetSteer) != MathUtil.Sign(this.steerAngle) || this.PendingSlideBoost == 0f) {
				steerRate *= 10f;
			} else {
				steerRate *= 2.5f;
			}
			this.steerAngle += MathUtil.Min(this.Physics.DeltaTime() * steerRate, MathUtil.Abs(steerDelta)) * (float)steerSign;
		}

		/// <summary>
		/// Finds the point on segment start–end closest to point, and returns true, writing it to
		/// closest, when its squared distance is below maxDistanceSquared. distanceSquared is
		/// always written; closest is written only on success. Example: start (0,0), end (2,0) and
		/// point (1,1) give t 0.5, closest (1,0) and distanceSquared 1.
		/// </summary>
		protected bool TrySegmentProjection(Point2 start, Point2 end, Point2 point, float maxDistanceSquared, ref Point2 closest, ref float distanceSquared)
		{
			Point2 toPoint = point - start;
			Point2 segment = end - start;
			float t = (toPoint.X * segment.X + toPoint.Y * segment.Y) / (segment.X * segment.X + segment.Y * segment.Y);
			if (t <= 0f)
			{
				distanceSquared = toPoint.X * toPoint.X + toPoint.Y * toPoint.Y;
				if (distanceSquared < maxDistanceSquared)
				{
					closest = start;
					return true;
				}
			}
			else if (t >= 1f)
			{
				Point2 toEnd = point - end;
				distanceSquared = toEnd.X * toEnd.X + toEnd.Y * toEnd.Y;
				if (distanceSquared < maxDistanceSquared)
				{
					closest = end;
					return true;
				}
			}
			else
			{
				Point2 projected = start + t * segment;
				Point2 offset = point - projected;
				distanceSquared = offset.X * offset.X + offset.Y * offset.Y;
				if (distanceSquared < maxDistanceSquared)
				{
					closest = projected;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Hands out the queued jump once and resets it to Neutral. strength and count are always
		/// 0, and false means nothing was queued.
		/// </summary>
		public bool TryDequeueJump(out BikeController.JumpState state, out float strength, out int count)
		{
			state = this.pendingJump;
			count = 0;
			strength = 0f;
			if (this.pendingJump == BikeController.JumpState.Neutral) {
				return false;
			}
			this.pendingJump = BikeController.JumpState.Neutral;
			return true;
		}

		/// <summary>
		/// Clamps value to 0..1 and takes the exponent-th root; value 0.25 with exponent 2 gives
		/// 0.5.
		/// </summary>
		protected float ExponentialCurve(float value, float exponent)
		{
			float clamped = MathUtil.Clamp(value, 0f, 1f);
			return MathUtil.Pow(clamped, 1f / exponent);
		}

		/// <summary>
		/// Clamps value to 0..1 and raises its complement to the exponent; value 0.5 with exponent
		/// 2 gives 0.25.
		/// </summary>
		protected float ExponentialDecay(float value, float exponent)
		{
			float inverted = 1f - MathUtil.Clamp(value, 0f, 1f);
			return MathUtil.Pow(inverted, exponent);
		}

		/// <summary>
		/// If the newest sample lies at least 0.1 beyond the next-older one, the index steps back
		/// (wrapping from 0 to 19) to the oldest slot, and the reading goes there. Otherwise the
		/// newest slot is overwritten, so close readings replace it instead of filling the ring.
		/// </summary>
		private void RecordGroundSample(float distance, Vector3D normal, float height, FeatureMaterial material)
		{
			int current = this.groundSampleIndex;
			int next = (current + 1) % 20;
			if (this.groundSamples[current].Distance - this.groundSamples[next].Distance >= 0.1f) {
				this.groundSampleIndex--;
				if (this.groundSampleIndex < 0) {
					this.groundSampleIndex = 19;
				}
			}
			this.groundSamples[this.groundSampleIndex].Distance = distance;
			this.groundSamples[this.groundSampleIndex].Normal = normal;
			this.groundSamples[this.groundSampleIndex].Height = height;
			this.groundSamples[this.groundSampleIndex].Material = material;
		}

		private Vector3D GetFrontWheelPosition(Vector3D pos, FrameBasis basis, bool withSuspension)
		{
			// Front wheel centre: 0.63 ahead and 0.14 up in the bike frame, plus 0.3 per unit of
			// compression when asked.
			Vector3D wheel = pos + basis.GetAxis(2) * 0.63f + basis.GetAxis(1) * 0.14f;
			if (withSuspension)
			{
				wheel += basis.GetAxis(1) * this.frontSuspension.Compression * 0.3f;
			}
			return wheel;
		}

		private Vector3D GetBackWheelPosition(Vector3D pos, FrameBasis basis, bool withSuspension)
		{
			// Back wheel centre: half the 1.2 wheelbase behind, with the same height offset.
			Vector3D wheel = pos - basis.GetAxis(2) * 1.2f * 0.5f + basis.GetAxis(1) * 0.14f;
			if (withSuspension)
			{
				wheel += basis.GetAxis(1) * this.backSuspension.Compression * 0.3f;
			}
			return wheel;
		}

		/// <summary>
		/// Debug only: casts count vertical rays of the given length, spaced along step, and draws
		/// the segments that hit.
		/// </summary>
		private void DebugDrawRays(Vector3D start, Vector3D step, float spacing, int count, float length)
		{
			for (int i = 0; i < count; i++) {
				Vector3D origin = start + step * spacing * (float)i;
				Vector3D rayStart = origin + Vector3D.Up * length * 0.5f;
				Vector3D rayEnd = origin + Vector3D.Down * length * 0.5f;
				RayHit hit;
				if (this.Physics.Raycast(out hit, rayStart, rayEnd, true)) {
					Debug.DrawLine(rayStart.ToUnity(), hit.Point.ToUnity(), Color.white);
					Debug.DrawLine(hit.Point.ToUnity(), rayEnd.ToUnity(), Color.blue);
				}
			}
		}

		/// <summary>
		/// Returns whether the front wheel touches ground. probed reports whether any ground
		/// reading came back, and can be true while the method returns false; height, normal and
		/// material are output in either case.
		/// </summary>
		private bool ProbeFrontWheel(Vector3D pos, FrameBasis basis, out Vector3D normal, out float height, out FeatureMaterial material, out bool probed)
		{
			height = 0f;
			normal = Vector3D.Up;
			material = null;
			probed = false;
			if (this.contactMode == BikeController.ContactMode.Direct) {
				// Direct mode reads the sample ring 0.32 and 0.48 behind the TargetLane point,
				// which matches ground about 0.6 ahead of the body, and keeps the higher of the
				// two.
				float distance = 0.39999998f;
				this.GetGroundInfo(distance - 0.08f, out normal, out height, out material);
				Vector3D otherNormal;
				float otherHeight;
				FeatureMaterial otherMaterial;
				this.GetGroundInfo(distance + 0.08f, out otherNormal, out otherHeight, out otherMaterial);
				if (otherHeight > height) {
					height = otherHeight;
					material = otherMaterial;
					normal = otherNormal;
				}
				probed = true;
				return true;
			}
			// DualRay takes the highest contact point, sums the contact normals onto the initial
			// up normal, and takes the material of the last contact.
			if (this.contactMode == BikeController.ContactMode.DualRay) {
				Vector3D wheel = this.GetFrontWheelPosition(pos, basis, false);
				this.frontWheelCollider.Frame.SetPose(wheel, this.rotation);
				if (this.drawCollisionDebug) {
					this.DebugDrawBox(wheel, basis, this.wheelSize);
				}
				this.frontWheelCollider.Refresh();
				this.Physics.Collide(this.frontWheelCollider);
				int hitCount = 0;
				height = -100f;
				ContactInfo info = null;
				if (this.frontWheelCollider.HasContacts) {
					foreach (BodyContact contact in this.frontWheelCollider.Contacts) {
						if (this.drawDebug) {
							Debug.DrawLine(contact.Point.ToUnity(), (contact.Point + contact.Normal).ToUnity(), Color.green);
						}
						normal = normal + contact.Normal;
						height = MathUtil.Max(height, contact.Point.Y);
						info = contact.Info;
						hitCount++;
					}
				}
				if (hitCount > 0) {
					normal.Normalize();
					material = this.Session.FeatureMaterials.Find(info);
					probed = true;
					return true;
				}
				return false;
			} else {
				// Ray mode makes one cast along the bike's up axis, from 0.35 above to 0.35 below
				// the wheel centre.
				if (this.contactMode == BikeController.ContactMode.Ray) {
					Vector3D wheel = this.GetFrontWheelPosition(pos, basis, false);
					Vector3D rayStart = wheel + basis.GetAxis(1) * 0.35f;
					Vector3D rayEnd = wheel - basis.GetAxis(1) * 0.35f;
					RayHit hit;
					if (this.Physics.Raycast(out hit, rayStart, rayEnd, true)) {
						normal = hit.Normal;
						height = hit.Point.Y;
						material = this.Session.FeatureMaterials.Find(hit.Info);
						probed = true;
						return true;
					}
					return false;
				}
				// WheelSpan first casts at the wheel's front edge, from 0.7 above the wheel bottom
				// down to it; a hit means contact.
				if (this.contactMode == BikeController.ContactMode.WheelSpan) {
					Vector3D wheel = this.GetFrontWheelPosition(pos, basis, false);
					Vector3D wheelFront = wheel + basis.GetAxis(2) * 0.1f;
					Vector3D wheelBack = wheel - basis.GetAxis(2) * 0.1f;
					Vector3D rayEnd = wheelFront - basis.GetAxis(1) * 0.35f;
					Vector3D rayStart = rayEnd + Vector3D.Up * 0.35f * 2f;
					RayHit hit;
					if (this.Physics.Raycast(out hit, rayStart, rayEnd, true)) {
						normal = hit.Normal;
						height = hit.Point.Y;
						material = this.Session.FeatureMaterials.Find(hit.Info);
						if (this.drawDebug) {
							Debug.DrawLine(rayStart.ToUnity(), hit.Point.ToUnity(), Color.white);
							Debug.DrawLine(hit.Point.ToUnity(), rayEnd.ToUnity(), Color.grey);
							this.RecordGroundContacts(hit.Body);
						}
						probed = true;
						return true;
					}
					// Otherwise a cast at the back edge, reaching 10 further down, finds ground
					// below the wheel. It is reported as probed, and as contact only if the ground
					// is above that edge's wheel-bottom level.
					rayEnd = wheelBack - basis.GetAxis(1) * 0.35f;
					rayStart = rayEnd + Vector3D.Up * 0.35f * 2f;
					rayEnd += Vector3D.Down * 10f;
					if (this.Physics.Raycast(out hit, rayStart, rayEnd, true)) {
						normal = hit.Normal;
						height = hit.Point.Y;
						material = this.Session.FeatureMaterials.Find(hit.Info);
						if (this.drawDebug) {
							Debug.DrawLine(rayStart.ToUnity(), hit.Point.ToUnity(), Color.white);
							Debug.DrawLine(hit.Point.ToUnity(), rayEnd.ToUnity(), Color.grey);
						}
						probed = true;
						return height > wheelBack.Y - 0.35f;
					}
				}
				return false;
			}
		}

		private bool ProbeBackWheel(Vector3D pos, FrameBasis basis, out Vector3D normal, out float height, out FeatureMaterial material, out bool probed)
		{
			height = 0f;
			// Unlike the front probe, the normal starts at zero, so a probe that finds nothing
			// hands back a zero normal.
			normal = new Vector3D();
			material = null;
			probed = false;
			if (this.contactMode == BikeController.ContactMode.Direct) {
				float distance = 1.6f;
				this.GetGroundInfo(distance - 0.08f, out normal, out height, out material);
				Vector3D otherNormal;
				float otherHeight;
				FeatureMaterial otherMaterial;
				this.GetGroundInfo(distance + 0.08f, out otherNormal, out otherHeight, out otherMaterial);
				if (otherHeight > height) {
					height = otherHeight;
					material = otherMaterial;
					normal = otherNormal;
				}
				probed = true;
				return true;
			}
			if (this.contactMode == BikeController.ContactMode.DualRay) {
				Vector3D wheel = this.GetBackWheelPosition(pos, basis, false);
				this.backWheelCollider.Frame.SetPose(wheel, this.rotation);
				if (this.drawCollisionDebug) {
					this.DebugDrawBox(wheel, basis, this.wheelSize);
				}
				this.backWheelCollider.Refresh();
				this.Physics.Collide(this.backWheelCollider);
				int hitCount = 0;
				height = -100f;
				ContactInfo info = null;
				if (this.backWheelCollider.HasContacts) {
					foreach (BodyContact contact in this.backWheelCollider.Contacts) {
						if (this.drawDebug) {
							Debug.DrawLine(contact.Point.ToUnity(), (contact.Point + contact.Normal).ToUnity(), Color.green);
						}
						normal = normal + contact.Normal;
						height = MathUtil.Max(height, contact.Point.Y);
						info = contact.Info;
						hitCount++;
					}
				}
				if (hitCount > 0) {
					normal.Normalize();
					material = this.Session.FeatureMaterials.Find(info);
					probed = true;
					return true;
				}
				return false; 
			}
			if (this.contactMode == BikeController.ContactMode.Ray) {
				Vector3D wheel = this.GetBackWheelPosition(pos, basis, false);
				Vector3D rayStart = wheel + basis.GetAxis(1) * 0.35f;
				Vector3D rayEnd = wheel - basis.GetAxis(1) * 0.35f;
				RayHit hit;
				if (this.Physics.Raycast(out hit, rayStart, rayEnd, true)) {
					normal = hit.Normal;
					height = hit.Point.Y;
					material = this.Session.FeatureMaterials.Find(hit.Info);
					probed = true;
					return true;
				}
				return false;
			}
			if (this.contactMode == BikeController.ContactMode.WheelSpan) {
				Vector3D wheel = this.GetBackWheelPosition(pos, basis, false);
				Vector3D wheelFront = wheel + basis.GetAxis(2) * 0.1f;
				Vector3D wheelBack = wheel - basis.GetAxis(2) * 0.1f;
				Vector3D rayEnd = wheelFront - basis.GetAxis(1) * 0.35f;
				Vector3D rayStart = rayEnd + Vector3D.Up * 0.35f * 2f;
				RayHit hit;
				if (this.Physics.Raycast(out hit, rayStart, rayEnd, true)) {
					normal = hit.Normal;
					height = hit.Point.Y;
					material = this.Session.FeatureMaterials.Find(hit.Info);
					if (this.drawDebug) {
						Debug.DrawLine(rayStart.ToUnity(), hit.Point.ToUnity(), Color.white);
						Debug.DrawLine(hit.Point.ToUnity(), rayEnd.ToUnity(), Color.grey);
					}
					probed = true;
					return true;
				}
				rayEnd = wheelBack - basis.GetAxis(1) * 0.35f;
				rayStart = rayEnd + Vector3D.Up * 0.35f * 2f;
				rayEnd += Vector3D.Down * 10f;
				if (this.Physics.Raycast(out hit, rayStart, rayEnd, true)) {
					normal = hit.Normal;
					height = hit.Point.Y;
					material = this.Session.FeatureMaterials.Find(hit.Info);
					if (this.drawDebug) {
						Debug.DrawLine(rayStart.ToUnity(), hit.Point.ToUnity(), Color.white);
						Debug.DrawLine(hit.Point.ToUnity(), rayEnd.ToUnity(), Color.grey);
					}
					probed = true;
					return height > wheelBack.Y - 0.35f;
				}
			}
			return false;
		}

		/// <summary>
		/// Probes both wheels at pos in the previous frame, writes the contact records and
		/// compressions, and outputs the ground normal and height under the body. Returns whether a
		/// wheel touches; it returns false on a large back clip and on crashes. After the finish it
		/// may set pos back to previousPosition.
		/// </summary>
		private bool UpdateGroundContact(ref Vector3D pos, out Vector3D normal, out float height, out float liftSpeed, bool placing)
		{
			normal = Vector3D.Up;
			height = 0f;
			liftSpeed = 0f;
			FrameBasis basis = FrameBasis.FromPose(this.rotation);
			Vector3D frontWheel = this.GetFrontWheelPosition(pos, basis, false);
			Vector3D backWheel = this.GetBackWheelPosition(pos, basis, false);
			// Wheel bottoms lie one wheel radius, 0.35, below each centre along the bike's up.
			Vector3D frontBase = frontWheel - basis.GetAxis(1) * 0.35f;
			Vector3D backBase = backWheel - basis.GetAxis(1) * 0.35f;
			Vector3D frontNormal;
			Vector3D backNormal;
			FeatureMaterial frontMaterial;
			FeatureMaterial backMaterial;
			float frontHeight;
			float backHeight;
			bool frontProbed;
			this.SecondaryContact.InContact = this.ProbeFrontWheel(pos, basis, out frontNormal, out frontHeight, out frontMaterial, out frontProbed);
			bool backProbed;
			this.PrimaryContact.InContact = this.ProbeBackWheel(pos, basis, out backNormal, out backHeight, out backMaterial, out backProbed);
			this.SecondaryContact.HasProbe = frontProbed;
			this.PrimaryContact.HasProbe = backProbed;
			// Vertical speed divided by the tick rate; a clip must exceed this per-tick vertical
			// travel before it adds lift.
			float verticalStep = this.PositionDelta.Y / this.Physics.TicksPerSecond();
			float frontDepth = 0f;
			float frontClip = 0f;
			float backDepth = 0f;
			float backClip = 0f;
			if (this.SecondaryContact.HasProbe) {
				// Depth is how far the ground sits above the wheel bottom; clip is the depth
				// beyond the 0.3 of travel. Example: back ground 0.5 above the bottom gives depth
				// 0.5 and clip 0.2.
				frontDepth = frontHeight - frontBase.Y;
				frontClip = MathUtil.Max(0f, frontDepth - 0.3f);
				frontBase.Y = frontHeight;
				if (frontHeight > frontWheel.Y + 0.3f) {
					Logger.Log(LogCat.PHYSICS, "Y-diff crash (front)");
				}
				if (frontClip > MathUtil.Abs(verticalStep) && !placing) {
					liftSpeed += frontClip / this.Physics.DeltaTime();
				}
			}
			if (this.PrimaryContact.HasProbe) {
				backDepth = backHeight - backBase.Y;
				backClip = MathUtil.Max(0f, backDepth - 0.3f);
				backBase.Y = backHeight;
				// Ground above the back wheel centre adds its depth as lift speed. A back clip
				// larger than the tick's vertical travel returns false at once, leaving the
				// compressions and contact records from the previous call and IsCrashed unchanged.
				if (backHeight > backWheel.Y) {
					liftSpeed += backDepth / this.Physics.DeltaTime();
				}
				if (backClip > MathUtil.Abs(verticalStep) && !placing) {
					Logger.Log(LogCat.PHYSICS, "crash: back clip too large");
					liftSpeed += backClip / this.Physics.DeltaTime();
					return false;
				}
			}
			// The larger of the two clips raises the height and adds lift.
			float frameClip = MathUtil.Max(frontClip, backClip);
			liftSpeed += frameClip / this.Physics.DeltaTime();
			if (this.drawDebug) {
				Debug.DrawLine(frontBase.ToUnity(), (frontBase + frontNormal).ToUnity(), Color.magenta);
				Debug.DrawLine(backBase.ToUnity(), (backBase + backNormal).ToUnity(), Color.magenta);
			}
			// The normal is the mean wheel normal made perpendicular to the line between the wheel
			// bottoms.
			Vector3D wheelAxis = frontBase - backBase;
			Vector3D averageNormal = (frontNormal + backNormal) * 0.5f;
			Vector3D side = Vector3D.Cross(averageNormal, wheelAxis);
			normal = Vector3D.Cross(wheelAxis, side);
			normal.Normalize();
			// If either wheel is unprobed, the height stays at pos.Y. Otherwise it is the mean
			// bottom height plus the 0.14 wheel-centre offset scaled by up.Y.
			if (!frontProbed || !backProbed) {
				height = pos.Y;
			} else {
				height = (frontBase.Y + backBase.Y) * 0.5f + basis.GetAxis(1).Y * 0.14f;
			}
			height += frameClip;
			if (frameClip > 0f) {
				Logger.Log(LogCat.PHYSICS, string.Concat(new object[]
				{
					"frameClip = ",
					frameClip.ToString("0.00"),
					", fc = ",
					frontClip.ToString("0.00"),
					", bc = ",
					backClip.ToString("0.00")
				}));
				Logger.Log(LogCat.PHYSICS, string.Concat(new object[]
				{
					"suspfont = ",
					this.frontSuspension.Compression.ToString("0.0"),
					", suspback = ",
					this.backSuspension.Compression.ToString("0.0")
				}));
			}
			// A steep wall at the front while clipping is a crash, or after the finish a step back to
			// the previous position.
			if (frontHeight > this.SecondaryContact.ContactPoint.Y && frameClip > 0f && MathUtil.Abs(frontNormal.Dot(Vector3D.Up)) < 0.1f && !placing) {
				// The wall test compares against the front ContactPoint from the previous call,
				// which is overwritten further down. A near-vertical front normal, with |dot up| <
				// 0.1, marks the wall.
				if (this.IsFinished) {
					pos = this.previousPosition;
				} else {
					Logger.Log(LogCat.PHYSICS, "collision bug, crashing");
					this.GetSpinAngle();
					return false;
				}
			}
			// Feature ids come from the feature map's alpha times 255 under each wheel bottom,
			// defaulting to 1; id 255 under either wheel crashes the bike.
			int frontFeature = 1;
			int backFeature = 1;
			if (this.Session.FeatureMap != null) {
				Color color;
				if (this.Session.FeatureMap.GetFeature(frontBase, out color, false)) {
					frontFeature = (int)(color.a * 255f);
				}
				if (this.Session.FeatureMap.GetFeature(backBase, out color, false)) {
					backFeature = (int)(color.a * 255f);
				}
			}
			if (frontFeature == 255 || backFeature == 255) {
				this.GetSpinAngle();
				Logger.Log(LogCat.PHYSICS, "crash by featuremap/any height");
				return false;
			}
			this.SecondaryContact.Material = this.Session.FeatureMaterials.Find(frontFeature);
			this.PrimaryContact.Material = this.Session.FeatureMaterials.Find(backFeature);
			this.SecondaryContact.ContactPoint = frontBase;
			this.SecondaryContact.Normal = frontNormal;
			this.SecondaryContact.Direction = this.direction;
			// Compression is depth over the 0.3 travel, clamped; a depth of 0.066 gives 0.22.
			this.frontSuspension.Compression = MathUtil.Clamp(frontDepth / 0.3f, 0f, 1f);
			// A probed material overrides the feature-map one only while that wheel touches; the
			// default material fills any remaining null.
			if (frontMaterial != null && this.SecondaryContact.InContact) {
				this.SecondaryContact.Material = frontMaterial;
			}
			this.SecondaryContact.Material = this.SecondaryContact.Material ?? this.Session.FeatureMaterials.DefaultMaterial;
			this.PrimaryContact.ContactPoint = backBase;
			this.PrimaryContact.Normal = backNormal;
			this.PrimaryContact.Direction = this.direction;
			this.backSuspension.Compression = MathUtil.Clamp(backDepth / 0.3f, 0f, 1f);
			if (backMaterial != null && this.PrimaryContact.InContact) {
				this.PrimaryContact.Material = backMaterial;
			}
			this.PrimaryContact.Material = this.PrimaryContact.Material ?? this.Session.FeatureMaterials.DefaultMaterial;
			if (this.drawDebug) {
				Debug.DrawLine(frontBase.ToUnity(), backBase.ToUnity(), Color.blue);
				Vector3D center = (frontBase + backBase) * 0.5f;
				Debug.DrawLine(center.ToUnity(), (center + normal).ToUnity(), Color.yellow);
			}
			// Touching the crash material crashes the bike, but the contact result is still
			// returned.
			if (this.SecondaryContact.InContact && this.SecondaryContact.Material == this.Session.FeatureMaterials.ContactCrashMaterial) {
				Logger.Log(LogCat.PHYSICS, "crash by featuremap/groundcontact front wheel, " + frontDepth.ToString("0.00"));
				this.GetSpinAngle();
			}
			if (this.PrimaryContact.InContact && this.PrimaryContact.Material == this.Session.FeatureMaterials.ContactCrashMaterial) {
				Logger.Log(LogCat.PHYSICS, "crash by featuremap/groundcontact back wheel " + backDepth.ToString("0.00"));
				this.GetSpinAngle();
			}
			return this.SecondaryContact.InContact || this.PrimaryContact.InContact;
		}

		/// <summary>
		/// Interpolates height and normal from the sample ring at TargetLane - distance. The walk
		/// goes from the newest sample toward older ones until one lies at or below the target;
		/// last is the sample before it. Example: 5.0 at height 1.0, then 4.9 at 1.2, with target
		/// 4.95, gives factor 0.5 and height 1.1. Material comes from the older sample. A negative
		/// distance, or no match within 20 steps, gives height -10000.
		/// </summary>
		private void GetGroundInfo(float distance, out Vector3D normal, out float height, out FeatureMaterial material)
		{
			if (distance < 0f) {
				Logger.Warning("GetGroundInfo: distance < 0", null);
				normal = Vector3D.Up;
				height = -10000f;
				material = null;
				return;
			}
			float target = this.TargetLane - distance;
			int next = this.groundSampleIndex;
			int last = next;
			int steps = 0;
			while (this.groundSamples[next].Distance > target && steps < 20) {
				last = next;
				next = (next + 1) % 20;
				steps++;
				if (steps == 20) {
					Logger.Warning("did not find targetdist", null);
					break;
				}
			}
			if (steps == 20) {
				Logger.Warning("GetGroundInfo: distance out of range", null);
				normal = Vector3D.Up;
				height = -10000f;
				material = null;
				return;
			}
			float span = this.groundSamples[last].Distance - this.groundSamples[next].Distance;
			float factor = 0f;
			if (span > 0f) {
				factor = (this.groundSamples[last].Distance - target) / span;
			}
			if (factor < 0f || factor > 1f) {
				Logger.Trace("intfactor = " + factor);
				Logger.Trace(string.Concat(new object[]
				{
					"lastDist = ",
					this.groundSamples[last].Distance,
					" nextDist = ",
					this.groundSamples[next].Distance,
					" target = ",
					target
				}));
			}
			normal = Vector3D.Lerp(this.groundSamples[last].Normal, this.groundSamples[next].Normal, factor);
			normal.Normalize();
			height = this.groundSamples[last].Height + (this.groundSamples[next].Height - this.groundSamples[last].Height) * factor;
			material = this.groundSamples[next].Material;
		}

		/// <summary>
		/// Replaces the slipperiness noise source with one built from seed.
		/// </summary>
		public override void SetLaneIndex(int seed)
		{
			this.sampler = new Sampler(seed);
		}

		/// <summary>
		/// Refills all 20 samples from rays spaced 0.1 back from one unit ahead of pos, cast from
		/// 1.5 above to 10 below and labelled TargetLane minus the offset. A miss stores up, the
		/// default material and the current position's height. groundSampleIndex is left where it
		/// was.
		/// </summary>
		private void FillGroundSamples(Vector3D pos)
		{
			Vector3D ahead = pos + this.direction * 1f;
			for (int i = 0; i < this.groundSamples.Length; i++) {
				float offset = (float)i * 0.1f;
				Vector3D rayStart = ahead - this.direction * offset + Vector3D.Up * 1.5f;
				Vector3D rayEnd = ahead - this.direction * offset + Vector3D.Down * 10f;
				this.groundSamples[i].Distance = this.TargetLane - offset;
				RayHit hit;
				if (this.Physics.Raycast(out hit, rayStart, rayEnd, true)) {
					this.groundSamples[i].Normal = hit.Normal;
					this.groundSamples[i].Material = this.Session.FeatureMaterials.Find(hit.Info);
					this.groundSamples[i].Height = hit.Point.Y;
				} else {
					this.groundSamples[i].Normal = Vector3D.Up;
					this.groundSamples[i].Material = this.Session.FeatureMaterials.DefaultMaterial;
					this.groundSamples[i].Height = this.position.Y;
				}
			}
		}

		/// <summary>
		/// When not paused, writes text to the GUIText on a scene object named guidebug, if both
		/// exist.
		/// </summary>
		private void ShowDebugText(string text)
		{
			if (!this.IsPaused) {
				GameObject gameObject = GameObject.Find("guidebug");
				if (gameObject != null) {
					GUIText component = gameObject.GetComponent<GUIText>();
					if (component != null) {
						component.text = text;
					}
				}
			}
		}
	}
}
