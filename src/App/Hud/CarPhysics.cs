/*
 * Steps one body carried on a front and a rear contact point over ray-cast ground. CanAccept
 * places it at a start pose and clears its state; UpdateView and SetSpeed set tuning fields; then
 * Advance runs once per step. Each Advance turns the body by the steering value UpdateSlip
 * maintains, builds a new velocity from last step's motion, collision, surface material, drive,
 * braking, drag, jump and gravity, and moves the body. It then calls UpdateContacts and
 * UpdateSuspension, whose CorrectionForce the next Advance adds to its velocity, so the springs
 * act one step late.
 */
using System;
using UnityEngine;
using ClientUpdate;

namespace App.Hud {
	public class CarPhysics : RunnerBase {

		private const float AirDrag = 0.000375f;
		private const float SuspensionTravel = 0.3f;
		private const float SteerSmoothing = 0.7f;
		private const float Gravity = 9.8f;
		private const float SteerLimit = 0.5f;
		private const float SurfaceDragHigh = 0.3f;
		private const float SurfaceDragLow = 0.01f;
		private const int JumpFrameCount = 6;
		private const float JumpForce = 3f;
		private const float MaxVerticalChange = 5f;
		private const float MaxVerticalSpeed = 18f;
		private const float RayLength = 10f;
		private const float RayHeight = 1f;
		private const float SpringDamping = 2.2f;
		private const float SteerBlend = 0.3f;
		private const float SpringStrength = 2.5f;
		private const float MaxAccelerationChange = 2f;
		private const float HalfWheelBase = 0.5f;
		private const float SteerRateHigh = 0.07f;
		private const float SteerRateLow = 0.07f;
		private const float CrashAngle = 0.7f;
		private const float TopSpeedHigh = 1.6f;
		private const float TopSpeedLow = 1.6f;
		private const float HighSpeedThrottle = 0.05f;
		private const float ThrottleHigh = 0.4f;
		private const float ThrottleLow = 0.4f;
		private const float MaxSpeed = 20f;
		private const float ForceScale = 1f;

		/// <summary>
		/// Hit data read by the bounce branch of Advance when collided is set; its aUr is the
		/// surface that forward is mirrored against.
		/// </summary>
		private global::Physics.RayHit collisionHit = default(global::Physics.RayHit);
		/// <summary>
		/// Ring of 20 trail samples: ResetSkidPoints seeds it and AddSkidPoint writes into it,
		/// keyed by the TargetLane value.
		/// </summary>
		private CarPhysics.SkidPoint[] skidPoints = new CarPhysics.SkidPoint[20];

		public enum ContactLevel : int {
			Step0,
			Step1,
			Step2,
			Step3,
			Step4,
			Step5,
			Step6,
			Step7,
			Step8,
			Step9,
			Step10
		}

		/// <summary>
		/// Pose and motion of the body; Forward, Up and Right are kept in step with Rotation by
		/// UpdateAxes and RebuildRotation.
		/// </summary>
		public struct BodyState {
			public ClientUpdate.Vector3D Position;
			public ClientUpdate.CameraPose Rotation;
			public ClientUpdate.Vector3D Velocity;
			/// <summary>
			/// PitchRate, PitchAccel and Pitch are integrated in UpdateSuspension, which holds
			/// Pitch between -1 and 1.
			/// </summary>
			public float PitchRate;
			public float PitchAccel;
			public float Pitch;
			public ClientUpdate.Vector3D Forward;
			public ClientUpdate.Vector3D Up;
			/// <summary>
			/// Both spring vectors plus a lift term, written by UpdateSuspension and added to the
			/// velocity by the next Advance.
			/// </summary>
			public ClientUpdate.Vector3D CorrectionForce;
			public ClientUpdate.Vector3D Right;
		}

		/// <summary>
		/// Per-contact ray result and spring state: UpdateContacts fills the ray fields and
		/// Compression, and UpdateSuspension adds SpringVector and may shift ContactPosition.
		/// </summary>
		public struct WheelContact {
			public ClientUpdate.Vector3D ContactPosition;
			public float ContactHeight;
			public ClientUpdate.Vector3D SurfaceNormal;
			public float SurfaceHeight;
			public float Compression;
			public bool InContact;
			public float Stiffness;
			public float Damping;
			public float Slip;
			public int MaterialIndex;
			public ClientUpdate.Vector3D SpringVector;
			public bool HasHit;
		}

		/// <summary>
		/// One trail sample; Time holds the TargetLane value at the moment it was written.
		/// </summary>
		private struct SkidPoint {
			public float Time;
			public ClientUpdate.Vector3D Point;
			public float Height;
			public int Flag;
		}

		protected CarPhysics.BodyState Body;
		/// <summary>
		/// GetState returns the front contact and GetNextState the rear one; GetRange reads both
		/// Compression values.
		/// </summary>
		protected CarPhysics.WheelContact FrontContact;
		protected CarPhysics.WheelContact RearContact;

		/// <summary>
		/// Added to 0.1 to give how far a collision bounce backs the body out along forward.
		/// </summary>
		private float collisionDepth;

		/// <summary>
		/// Tuning values written by UpdateView from its blend argument.
		/// </summary>
		private float surfaceDrag;
		private float steerRate;
		private float topSpeedFactor;
		private float throttleGain;

		/// <summary>
		/// Body positions after the current and the prior Advance; TargetLane grows by C() of their
		/// difference.
		/// </summary>
		private ClientUpdate.Vector3D position;
		private ClientUpdate.CameraPose bodyRotation;
		private float driftFactor;
		private float slopeFactor;
		private float handling;
		private bool collided;
		private bool wasGrounded;
		private bool canJump;
		private int jumpFrames;
		private ClientUpdate.Vector3D previousPosition;
		/// <summary>
		/// Snapshots returned by SamplePosition and SampleFrame.
		/// </summary>
		private ClientUpdate.Vector3D bodyPosition;
		/// <summary>
		/// Smoothed steering that feeds only SetBlendWeight; currentSteer is the value that turns
		/// the body.
		/// </summary>
		private float smoothedSteer;
		/// <summary>
		/// Moved toward its target a step at a time by UpdateSlip, and set directly by ResetSlip.
		/// </summary>
		private float currentSteer;
		private float throttleScale;
		/// <summary>
		/// Compressions from the previous UpdateContacts; UpdateSuspension compares them with the
		/// new ones as a damping term.
		/// </summary>
		private float previousFrontCompression;
		private float previousRearCompression;
		/// <summary>
		/// Slot AddSkidPoint writes next; it moves backward through the ring, wrapping from 0 to
		/// 19.
		/// </summary>
		private int skidIndex;
		/// <summary>
		/// Start pose from CanAccept; DefaultPosition returns its aUr and DefaultRotation its aUs.
		/// </summary>
		private global::Physics.RayHit defaultHit = default(global::Physics.RayHit);

		public CarPhysics(global::Physics.PhysicsWorld world, RaceWorld raceWorld) : base(world, raceWorld) {
			this.canJump = false;
			this.collided = false;
			this.IsFinished = false;
			this.wasGrounded = true;
			this.IsCrashed = false;
			this.SetState(RunnerBase.RunnerState.Idle);
			this.SetSpinAngle(0f);
			this.slopeFactor = 0f;
			this.jumpFrames = 0;
			this.currentSteer = 0f;
			this.TargetLane = 0f;
			this.defaultHit.aUr = ClientUpdate.Vector3D.agR;
			this.throttleScale = 1f;
		}

		/// <summary>
		/// Returns the handling value UpdateView last stored.
		/// </summary>
		public float Reset() {
			return this.handling;
		}

		/// <summary>
		/// Each field is high*blend + low*(1 - blend). topSpeedFactor, steerRate and throttleGain
		/// have equal ends (1.6, 0.07, 0.4), so only surfaceDrag varies: 0.01 at blend 0, 0.3 at 1,
		/// 0.155 at 0.5. UpdateSlip divides by 20 * topSpeedFactor, so this has to run before
		/// Advance while that field is still zero.
		/// </summary>
		public void UpdateView(float blend) {
			this.handling = ClientUpdate.MathUtil.A(blend, 0f, 1f);
			this.topSpeedFactor = 1.6f * blend + 1.6f * (1f - blend);
			this.steerRate = 0.07f * blend + 0.07f * (1f - blend);
			this.throttleGain = 0.4f * blend + 0.4f * (1f - blend);
			this.surfaceDrag = 0.3f * blend + 0.01f * (1f - blend);
		}

		public WheelContact GetState() {
			return this.FrontContact;
		}

		public WheelContact GetNextState() {
			return this.RearContact;
		}

		public CarPhysics.BodyState GetBlendWeight() {
			return this.Body;
		}

		/// <summary>
		/// Reports each compression as UpdateContacts left it, the ground's height above the
		/// contact point divided by 0.3.
		/// </summary>
		override public void GetRange(out float front, out float rear) {
			front = this.FrontContact.Compression;
			rear = this.RearContact.Compression;
		}

		override public ClientUpdate.Vector3D CurrentPosition() {
			return this.position;
		}

		override public ClientUpdate.Vector3D CurrentRotation() {
			return this.previousPosition;
		}

		override public ClientUpdate.Vector3D SamplePosition() {
			return this.bodyPosition;
		}

		override public ClientUpdate.CameraPose SampleFrame() {
			return this.bodyRotation;
		}

		override public ClientUpdate.Vector3D DefaultPosition() {
			return this.defaultHit.aUr;
		}

		override public ClientUpdate.Vector3D DefaultRotation() {
			return this.defaultHit.aUs;
		}

		override public bool CanJump() {
			return this.canJump;
		}

		/// <summary>
		/// The argument is 0.5 + throttle*0.5, so -1 gives 0, 0 gives 0.5 and 1 gives 1;
		/// throttleScale then scales the rear-contact drive force in Advance.
		/// </summary>
		override public void SetSpeed(float throttle) {
			this.throttleScale = ClientUpdate.MathUtil.A(0.5f + throttle * 0.5f, 0f, 1f);
		}

		/// <summary>
		/// Runs one step. Steering updates before the body turns, velocity is built before the
		/// position moves, and contacts are probed after the move so suspension sees the new
		/// position. deltaTime must be non-zero, because the displacement is divided by it to get
		/// PositionDelta.
		/// </summary>
		override public void Advance(float deltaTime) {
			// A non-zero currentSteer replaces PendingJumpBoost, which then serves as the turning
			// input for the rest of this step.
			this.UpdateSlip();
			if (this.currentSteer != 0f) {
				this.PendingJumpBoost = this.currentSteer;
			}
			// After the finish, drive and turning inputs are cleared and 0.8 is fed into the
			// grounded braking term.
			if (this.IsFinished) {
				this.SpeedMultiplier = 0.8f;
				this.PendingDrop = 0f;
				this.PendingJumpBoost = 0f;
			}
			// A crashed body keeps its pose: nothing below runs, including the position snapshots.
			if (this.IsCrashed) {
				return;
			}
			// For example, a Velocity of 10 passes 10/20 = 0.5 to C; speedRatio then weights the
			// drive and spin terms below.
			float speedRatio = ClientUpdate.MathUtil.C(1f, this.Velocity / 20f);
			float steerTarget = this.PendingJumpBoost * ClientUpdate.MathUtil.C(1f, speedRatio);
			// Moves 30% of the way toward steerTarget each step: from 0 toward 0.5 it reads 0.15,
			// then 0.255.
			this.smoothedSteer = this.smoothedSteer * 0.7f + steerTarget * 0.3f;
			this.smoothedSteer = ClientUpdate.MathUtil.A(this.smoothedSteer, -0.5f, 0.5f);
			// Turns the body about its Up by PendingJumpBoost*steerRate, which is 0.07 per step
			// for an input of 1; UpdateAxes must follow so that forward reflects the new heading.
			ClientUpdate.FrameBasis steerBasis = ClientUpdate.FrameBasis.A(this.Body.Up, this.PendingJumpBoost * this.steerRate);
			ClientUpdate.CameraPose steerRotation = ClientUpdate.CameraPose.A(steerBasis);
			this.Body.Rotation *= steerRotation;
			this.UpdateAxes();
			ClientUpdate.Vector3D forward = this.Body.Forward;
			// Starts from last step's measured displacement rate; while either contact touches, it
			// is turned with the body and scaled by 1 - driftFactor.
			ClientUpdate.Vector3D nextVelocity = this.PositionDelta;
			if (this.FrontContact.InContact || this.RearContact.InContact) {
				nextVelocity = this.PositionDelta.A(this.Body.Up, this.PendingJumpBoost * this.steerRate * (1f - this.driftFactor));
			}
			ClientUpdate.Vector3D previousDelta = this.PositionDelta;
			this.PendingDrop = ClientUpdate.MathUtil.b(0f, this.PendingDrop);
			this.SpeedMultiplier = ClientUpdate.MathUtil.b(0f, this.SpeedMultiplier);
			if (this.collided) {
				// angle comes from forward and the hit's aUr with their middle components zeroed.
				// forward is mirrored in the form d - 2*angle*n, speed drops to 70%, and the body
				// backs out along forward by collisionDepth + 0.1, for example 0.3 for a depth of
				// 0.2.
				ClientUpdate.Vector3D flatForward = new ClientUpdate.Vector3D(forward.agl, 0f, forward.agm);
				ClientUpdate.Vector3D flatNormal = new ClientUpdate.Vector3D(this.collisionHit.aUr.agl, 0f, this.collisionHit.aUr.agm);
				flatForward.B();
				flatNormal.B();
				float angle = flatForward.a(flatNormal);
				ClientUpdate.Vector3D normalPart = this.collisionHit.aUr * angle;
				ClientUpdate.Vector3D reflected = forward - 2f * normalPart;
				nextVelocity = reflected * this.Velocity * 0.7f;
				nextVelocity.agM = ClientUpdate.MathUtil.b(0f, nextVelocity.agM);
				this.position -= forward * (this.collisionDepth + 0.1f);
				this.Body.Position -= forward * (this.collisionDepth + 0.1f);
				// After a bounce, CanJump reports false until CanAccept sets canJump again.
				this.canJump = false;
				// A hit steeper than the CrashAngle threshold (dot below -0.7) is a crash; the
				// check is skipped after the finish.
				if (angle < -0.7f && !this.IsFinished) {
					this.Crash();
					global::Core.Logger.A(LogCat.PHYSICS, "collision crash, angle = " + angle);
					return;
				}
				this.SetState(RunnerBase.RunnerState.Crashed);
				Core.Logger.A(LogCat.PHYSICS, string.Concat(new object[]
				{
					"collision bounce, angle = ",
					angle,
					", collDepth = ",
					this.collisionDepth
				}));
			}
			float slowdown = 0f;
			Color mapColor;
			// The map colour's grayscale becomes an index, so 0.5 gives 127 after truncation, and
			// an index past the material list crashes the run. With no map or no feature here,
			// slowdown stays 0.
			if (this.Session.FeatureMap && this.Session.FeatureMap.GetFeature(this.position, out mapColor, false)) {
				int materialIndex = (int)(mapColor.grayscale * 255f);
				if (materialIndex >= this.Session.FeatureMaterials.Materials.Count) {
					this.Crash();
					global::Core.Logger.A(LogCat.PHYSICS, "feature map crash");
					return;
				}
				slowdown = this.Session.FeatureMaterials.Materials[materialIndex].Slowdown;
			}
			this.SetState((this.Velocity > 0.1f) ? RunnerBase.RunnerState.Running : RunnerBase.RunnerState.Idle);
			// CorrectionForce is the one the previous UpdateSuspension computed.
			nextVelocity += this.Body.CorrectionForce;
			bool bothGrounded = this.FrontContact.InContact && this.RearContact.InContact;
			bool anyGrounded = this.FrontContact.InContact || this.RearContact.InContact;
			float force;
			if (this.RearContact.InContact) {
				// Drive goes through the rear contact alone. The gain blends 0.05 at full speed
				// with throttleGain near rest: speedRatio 0.5 and throttleGain 0.4 give 0.025 +
				// 0.2 = 0.225, which is then multiplied by PendingDrop and throttleScale.
				force = (0.05f * speedRatio + this.throttleGain * (1f - speedRatio)) * this.PendingDrop * this.throttleScale;
				nextVelocity += forward * force;
				if (this.PendingDrop > 0f) {
					this.SetState(RunnerBase.RunnerState.Running);
				}
			}
			if (anyGrounded) {
				// Grounded losses along forward: braking built from SpeedMultiplier*0.3, then
				// surface drag from surfaceDrag and the material slowdown at half strength. After
				// that, the velocity component along side is cut by an amount built from 0.4 and
				// that component.
				force = ClientUpdate.MathUtil.C(this.SpeedMultiplier * 0.3f, nextVelocity.C());
				nextVelocity -= forward * force;
				nextVelocity -= forward * ClientUpdate.MathUtil.C(ClientUpdate.MathUtil.b(this.surfaceDrag, slowdown) * 0.5f, this.Velocity * deltaTime);
				ClientUpdate.Vector3D side = ClientUpdate.Vector3D.A(this.Body.Forward, ClientUpdate.Vector3D.agR);
				float sideSpeed = nextVelocity.a(side);
				nextVelocity -= side * (float)ClientUpdate.MathUtil.G(sideSpeed) * ClientUpdate.MathUtil.C(0.4f, ClientUpdate.MathUtil.A(sideSpeed));
				// Moving faster than 0.1 with SpeedMultiplier above zero reports the Jumping
				// state.
				if (this.Velocity > 0.1f && this.SpeedMultiplier > 0f) {
					this.SetState(RunnerBase.RunnerState.Jumping);
				}
			}
			if (bothGrounded) {
				// With both contacts down, slopeFactor*9.8*deltaTime acts along forward and spin
				// grows with speed and steering. A positive PendingBonus also starts a six-frame
				// jump if none is running.
				nextVelocity += forward * this.slopeFactor * 9.8f * deltaTime;
				float spin = ClientUpdate.MathUtil.C(1f, speedRatio * ClientUpdate.MathUtil.A(this.PendingJumpBoost) * 4f);
				this.SetSpinAngle(spin);
				if (this.PendingBonus > 0f && this.jumpFrames == 0) {
					this.jumpFrames = 6;
				}
			}
			if (!anyGrounded && base.GetState() != RunnerBase.RunnerState.Crashed) {
				this.SetState(RunnerBase.RunnerState.Falling);
			}
			// The argument to g steps from pi down to pi/6 over the six frames; the result is
			// scaled by 3 and applied along the average of Body.Up and agR.
			if (this.jumpFrames > 0) {
				float jumpImpulse = ClientUpdate.MathUtil.g((float)this.jumpFrames / 6f * 3.1415927f) * 3f;
				ClientUpdate.Vector3D jumpDirection = (this.Body.Up + ClientUpdate.Vector3D.agR) * 0.5f;
				nextVelocity += jumpDirection * jumpImpulse;
				this.jumpFrames--;
			}
			// Gravity term: agn times 9.8 times Physics.c() times 2.
			nextVelocity += ClientUpdate.Vector3D.agn * 9.8f * this.Physics.c() * 2f;
			// The velocity loses Velocity*0.0015 of itself, for example 3% per step at a Velocity
			// of 20.
			nextVelocity -= nextVelocity * this.Velocity * 0.000375f * 4f;
			float verticalChange = nextVelocity.agM - previousDelta.agM;
			// A change in agM from last step whose A() is above 5 is logged and rebuilt as the
			// previous agM plus the change passed through A with bounds -5 and 5; C with 18
			// follows.
			if (ClientUpdate.MathUtil.A(verticalChange) > 5f) {
				global::Core.Logger.A(LogCat.PHYSICS, string.Concat(new object[]
				{
					"hard hit, nextVel.y =",
					verticalChange.ToString("0.0"),
					", ground contact: ",
					bothGrounded,
					", ",
					this.wasGrounded
				}));
				nextVelocity.agM = ClientUpdate.MathUtil.A(verticalChange, -5f, 5f) + previousDelta.agM;
			}
			nextVelocity.agM = ClientUpdate.MathUtil.C(nextVelocity.agM, 18f);
			ClientUpdate.Vector3D startPosition = this.Body.Position;
			this.Body.Position += nextVelocity * deltaTime;
			this.wasGrounded = bothGrounded;
			// Probes the ground 0.6 ahead along Body.Forward, from 1 along agR to 10 along agn,
			// and records a trail sample at the current TargetLane value.
			ClientUpdate.Vector3D rayStart = this.Body.Position + ClientUpdate.Vector3D.agR * 1f;
			ClientUpdate.Vector3D rayEnd = this.Body.Position + ClientUpdate.Vector3D.agn * 10f;
			global::Physics.RayHit groundHit;
			if (this.Physics.A(out groundHit, rayStart + this.Body.Forward * 0.6f, rayEnd + this.Body.Forward * 0.6f, true)) {
				this.AddSkidPoint(this.TargetLane, groundHit.aUr, groundHit.aUs.agM, 0);
			}
			// UpdateSuspension reads the heights and compressions just probed and also raises
			// Body.Position, so that lift is part of the displacement measured next.
			this.UpdateContacts();
			this.UpdateSuspension();
			this.SetBlendWeight(ClientUpdate.MathUtil.A(-this.smoothedSteer * 2f, -0.5f, 0.5f));
			// PositionDelta is the real displacement rate, including suspension and pitch lift,
			// and the next step starts from it.
			this.PositionDelta = (this.Body.Position - startPosition) / deltaTime;
			this.Body.Velocity = this.PositionDelta;
			verticalChange = this.PositionDelta.agM - previousDelta.agM;
			// A tighter 2.5 limit applies when the agM change is still large and b() of the new
			// delta exceeds the old. It edits only PositionDelta; Body.Velocity and Velocity keep
			// the unlimited value.
			if (ClientUpdate.MathUtil.A(verticalChange) > 5f && this.PositionDelta.b() > previousDelta.b()) {
				Core.Logger.A(LogCat.PHYSICS, string.Concat(new object[]
				{
					"postcalc hard accel, nextVel.y =",
					verticalChange.ToString("0.0"),
					", ground contact: ",
					bothGrounded,
					", ",
					this.wasGrounded
				}));
				float limitedY = ClientUpdate.MathUtil.A(verticalChange, -2.5f, 2.5f) + previousDelta.agM;
				limitedY = ClientUpdate.MathUtil.C(limitedY, 18f);
				this.PositionDelta = new ClientUpdate.Vector3D(this.PositionDelta.agl, limitedY, this.PositionDelta.agm);
			}
			// Publishes snapshots for the getters; TargetLane grows by C() of this step's movement
			// and serves as the sample key in AddSkidPoint.
			this.bodyRotation = this.Body.Rotation;
			this.bodyPosition = this.Body.Position;
			this.previousPosition = this.position;
			this.position = this.Body.Position;
			this.Velocity = this.Body.Velocity.C();
			this.TargetLane += (this.position - this.previousPosition).C();
		}

		/// <summary>
		/// Forward, Up and Right are slots 2, 1 and 0 of the rotation's basis; RebuildRotation
		/// writes them back to the same slots, so the two must stay in agreement.
		/// </summary>
		private void UpdateAxes() {
			ClientUpdate.FrameBasis basis = ClientUpdate.FrameBasis.a(this.Body.Rotation);
			this.Body.Forward = basis.A(2);
			this.Body.Up = basis.A(1);
			this.Body.Right = basis.A(0);
		}

		private void RebuildRotation() {
			ClientUpdate.FrameBasis basis = new ClientUpdate.FrameBasis();
			basis.A(2, this.Body.Forward);
			basis.A(1, this.Body.Up);
			basis.A(0, this.Body.Right);
			this.Body.Rotation = ClientUpdate.CameraPose.A(basis);
		}

		/// <summary>
		/// The contact points sit 0.6 either side of the body along Body.Rotation.a(), half of 1.2;
		/// each ray runs from 1 along agR to 10 along agn.
		/// </summary>
		private void UpdateContacts() {
			ClientUpdate.Vector3D axis = this.Body.Rotation.a();
			float wheelBase = 1.2f;
			this.FrontContact.ContactPosition = this.Body.Position + axis * wheelBase * 0.5f;
			this.RearContact.ContactPosition = this.Body.Position - axis * wheelBase * 0.5f;
			this.FrontContact.ContactHeight = this.FrontContact.ContactPosition.agM;
			this.RearContact.ContactHeight = this.RearContact.ContactPosition.agM;
			global::Physics.RayHit hit;
			this.FrontContact.HasHit = this.Physics.A(out hit, this.FrontContact.ContactPosition + ClientUpdate.Vector3D.agR * 1f, this.FrontContact.ContactPosition + ClientUpdate.Vector3D.agn * 10f, true);
			// A miss leaves SurfaceNormal, SurfaceHeight and MaterialIndex from the last hit, and
			// InContact below still compares against that height.
			if (this.FrontContact.HasHit) {
				this.FrontContact.SurfaceNormal = hit.aUr;
				this.FrontContact.SurfaceHeight = hit.aUs.agM;
				this.FrontContact.MaterialIndex = hit.aUR.aUe;
			}
			this.RearContact.HasHit = this.Physics.A(out hit, this.RearContact.ContactPosition + ClientUpdate.Vector3D.agR * 1f, this.RearContact.ContactPosition + ClientUpdate.Vector3D.agn * 10f, true);
			if (this.RearContact.HasHit) {
				this.RearContact.SurfaceNormal = hit.aUr;
				this.RearContact.SurfaceHeight = hit.aUs.agM;
				this.RearContact.MaterialIndex = hit.aUR.aUe;
			}
			// A contact touches when the ground is at or above its point; compression is that gap
			// divided by 0.3, so ground 0.15 above gives 0.5. The old values are saved first for
			// the damping term.
			this.FrontContact.InContact = (this.FrontContact.SurfaceHeight >= this.FrontContact.ContactHeight);
			this.RearContact.InContact = (this.RearContact.SurfaceHeight >= this.RearContact.ContactHeight);
			this.previousFrontCompression = this.FrontContact.Compression;
			this.previousRearCompression = this.RearContact.Compression;
			this.FrontContact.Compression = ClientUpdate.MathUtil.b((this.FrontContact.SurfaceHeight - this.FrontContact.ContactHeight) / 0.3f, 0f);
			this.RearContact.Compression = ClientUpdate.MathUtil.b((this.RearContact.SurfaceHeight - this.RearContact.ContactHeight) / 0.3f, 0f);
			// Draws each surface normal from its contact point in the scene view, magenta for
			// front and cyan for rear.
			Debug.DrawLine(this.FrontContact.ContactPosition.A(), (this.FrontContact.ContactPosition + this.FrontContact.SurfaceNormal).A(), Color.magenta);
			Debug.DrawLine(this.RearContact.ContactPosition.A(), (this.RearContact.ContactPosition + this.RearContact.SurfaceNormal).A(), Color.cyan);
		}

		/// <summary>
		/// Resolves penetration deeper than 0.3, then spring forces and pitch dynamics, then
		/// rebuilds the axes from heading and pitch; it reads what UpdateContacts just wrote.
		/// </summary>
		private void UpdateSuspension() {
			float frontPenetration = ClientUpdate.MathUtil.b(this.FrontContact.SurfaceHeight - (this.FrontContact.ContactHeight + 0.3f), 0f);
			float rearPenetration = ClientUpdate.MathUtil.b(this.RearContact.SurfaceHeight - (this.RearContact.ContactHeight + 0.3f), 0f);
			// lift is C of the two penetrations; each contact's agM changes by its own penetration
			// minus lift, and the body rises by lift.
			float lift = ClientUpdate.MathUtil.C(frontPenetration, rearPenetration);
			this.FrontContact.ContactPosition.agM += frontPenetration - lift;
			this.RearContact.ContactPosition.agM += rearPenetration - lift;
			float restLength = 0.2f;
			// Spring equals Compression*2.5*(0.2 - 4.4*(previous - current)). Holding at 0.5 gives
			// 0.25; rising from 0.5 to 0.55 gives 0.55*2.5*0.42 ≈ 0.58, so fast compression
			// stiffens the spring and extension softens it.
			this.FrontContact.SpringVector = ClientUpdate.Vector3D.agR * this.FrontContact.Compression * 2.5f * (restLength - (this.previousFrontCompression - this.FrontContact.Compression) * 2.2f * 2f);
			this.RearContact.SpringVector = ClientUpdate.Vector3D.agR * this.RearContact.Compression * 2.5f * (restLength - (this.previousRearCompression - this.RearContact.Compression) * 2.2f * 2f);
			this.Body.Position.agM += lift;
			float frontLeverage = this.ComputeLeverage(this.Body.Position, this.FrontContact.ContactPosition, this.FrontContact.SpringVector);
			float rearLeverage = this.ComputeLeverage(this.Body.Position, this.RearContact.ContactPosition, this.RearContact.SpringVector);
			// Pitch torque is the rear spring minus the front, each weighted by ComputeLeverage;
			// in the air the torque is dropped and the rate decays 20% per step.
			this.Body.PitchAccel = rearLeverage * this.RearContact.SpringVector.C() - frontLeverage * this.FrontContact.SpringVector.C();
			if (!this.RearContact.InContact && !this.FrontContact.InContact) {
				this.Body.PitchAccel = 0f;
				this.Body.PitchRate *= 0.8f;
			}
			// Damping grows with the rate's square; torque of 0.2 per unit comes from
			// SpeedMultiplier with both contacts down and from PendingDrop with the rear down.
			this.Body.PitchAccel -= ClientUpdate.MathUtil.G(this.Body.PitchRate) * (this.Body.PitchRate * this.Body.PitchRate * 0.9f);
			this.Body.PitchAccel += ((this.RearContact.InContact && this.FrontContact.InContact) ? (this.SpeedMultiplier * 0.2f) : 0f);
			this.Body.PitchAccel -= (this.RearContact.InContact ? (this.PendingDrop * 0.2f) : 0f);
			// Carries both springs and four times lift along agR into the next Advance.
			this.Body.CorrectionForce = this.FrontContact.SpringVector + this.RearContact.SpringVector + ClientUpdate.Vector3D.agR * lift * 1f * 4f;
			this.Body.PitchRate += this.Body.PitchAccel * this.Physics.c() * 4f;
			this.Body.Pitch += this.Body.PitchRate * this.Physics.c() * 6f;
			// Pitch stops at ±1, and its rate is zeroed there so it cannot build up against the
			// limit.
			if (this.Body.Pitch > 1f) {
				this.Body.Pitch = 1f;
				this.Body.PitchRate = 0f;
			}
			if (this.Body.Pitch < -1f) {
				this.Body.Pitch = -1f;
				this.Body.PitchRate = 0f;
			}
			float pitchLift = ClientUpdate.MathUtil.A(this.Body.Pitch);
			this.Body.Position.agM += pitchLift;
			this.UpdateAxes();
			// Up is reset to agR, and Forward (with agM zeroed) and Up are rebuilt from Right and
			// Pitch, so the result depends on the heading and Pitch rather than on the previous
			// tilt.
			ClientUpdate.Vector3D flatForward = this.Body.Forward;
			flatForward.agM = 0f;
			flatForward.B();
			this.Body.Up = ClientUpdate.Vector3D.agR;
			this.Body.Forward = flatForward.A(this.Body.Right, this.Body.Pitch);
			this.Body.Up = this.Body.Up.A(this.Body.Right, this.Body.Pitch);
			this.RebuildRotation();
		}

		/// <summary>
		/// Weight for one spring's pitch torque: 1 minus a() of the centre-to-point offset and the
		/// spring, after B() on both local copies.
		/// </summary>
		private float ComputeLeverage(ClientUpdate.Vector3D center, ClientUpdate.Vector3D point, ClientUpdate.Vector3D spring) {
			ClientUpdate.Vector3D offset = center - point;
			offset.B();
			spring.B();
			float result = 1f - offset.a(spring);
			return result;
		}

		/// <summary>
		/// Keys step back 0.1 from TargetLane: slot 0 holds TargetLane and slot 19 holds TargetLane
		/// - 1.9, so the first AddSkidPoint sees a 0.1 gap and moves to slot 19.
		/// </summary>
		private void ResetSkidPoints() {
			for (int i = 0; i < this.skidPoints.Length; i++) {
				this.skidPoints[i].Time = this.TargetLane - (float)i * 0.1f;
				this.skidPoints[i].Point = ClientUpdate.Vector3D.agR;
				this.skidPoints[i].Flag = 0;
				this.skidPoints[i].Height = this.position.agM;
			}
		}

		/// <summary>
		/// Moves back one slot, wrapping from 0 to 19, when the current key leads the next slot's
		/// key by 0.1 or more; otherwise it overwrites the current slot, so the newest sample sits
		/// at skidIndex.
		/// </summary>
		private void AddSkidPoint(float time, ClientUpdate.Vector3D point, float height, int flag) {
			int current = this.skidIndex;
			int next = (current + 1) % 20;
			if (this.skidPoints[current].Time - this.skidPoints[next].Time >= 0.1f) {
				this.skidIndex--;
				if (this.skidIndex < 0) {
					this.skidIndex = 19;
				}
			}
			this.skidPoints[this.skidIndex].Time = time;
			this.skidPoints[this.skidIndex].Point = point;
			this.skidPoints[this.skidIndex].Height = height;
			this.skidPoints[this.skidIndex].Flag = flag;
		}

		/// <summary>
		/// Places the body at the given pose and clears motion, jump, collision and trail state; it
		/// returns true on every call. The published position is raised by 0.3*0.667 ≈ 0.2 along
		/// agM, and bodyPosition sits 0.15 back along Body.Up from it. Both compressions start at
		/// 0.5, which the first UpdateContacts keeps as the previous values.
		/// </summary>
		override public bool CanAccept(ClientUpdate.CameraPose rotation, ClientUpdate.Vector3D startPosition) {
			float heightScale = 0.667f;
			this.Body.Position = startPosition;
			this.Body.Rotation = rotation;
			this.UpdateAxes();
			this.defaultHit.aUs = startPosition;
			this.defaultHit.aUr = ClientUpdate.Vector3D.agR;

			startPosition.agM += .3f * heightScale;

			this.previousPosition = startPosition;
			this.position = startPosition;
			this.bodyPosition = startPosition - this.Body.Up * 0.3f * 0.5f;
			this.bodyRotation = rotation;
			this.PositionDelta = ClientUpdate.Vector3D.agr;
			this.Velocity = 0f;
			this.jumpFrames = 0;
			this.slopeFactor = 0f;
			this.currentSteer = 0f;
			this.canJump = true;
			this.collided = false;
			this.SetState(RunnerBase.RunnerState.Idle);
			this.ResetSkidPoints();
			this.FrontContact.Compression = 0.5f;
			this.RearContact.Compression = 0.5f;
			return true;
		}

		/// <summary>
		/// Sets IsCrashed, which makes every later Advance return early until it is cleared.
		/// </summary>
		protected void Crash() {
			Core.Logger.A(LogCat.PHYSICS, "CRASH");
			this.IsCrashed = true;
			this.SetState(RunnerBase.RunnerState.Landing);
		}

		/// <summary>
		/// Moves currentSteer toward PendingSlideBoost scaled by grip. With topSpeedFactor 1.6 the
		/// grip argument is 1 - Velocity/32, so a Velocity of 16 gives 0.5. Below a Velocity of 1
		/// the target is scaled down further by Velocity.
		/// </summary>
		protected void UpdateSlip() {
			float grip = ClientUpdate.MathUtil.A(1f - this.Velocity / (20f * this.topSpeedFactor), 0f, 1f);
			float targetSteer = this.PendingSlideBoost * grip;
			if (this.Velocity < 1f) {
				targetSteer *= this.Velocity;
			}
			float steerDelta = targetSteer - this.currentSteer;
			int direction = ClientUpdate.MathUtil.G(steerDelta);
			float rate = grip;
			// Reversing or releasing moves at grip*10, four times the grip*2.5 used when holding
			// the same direction; the step combines Physics.c()*rate with the gap to the target,
			// in the direction G gives.
			if (ClientUpdate.MathUtil.G(targetSteer) != ClientUpdate.MathUtil.G(this.currentSteer) || this.PendingSlideBoost == 0f) {
				rate *= 10f;
			} else {
				rate *= 2.5f;
			}
			this.currentSteer += ClientUpdate.MathUtil.C(this.Physics.c() * rate, ClientUpdate.MathUtil.A(steerDelta)) * (float)direction;
		}

		/// <summary>
		/// Sets currentSteer straight to its target, without the bounds, low-speed scaling or rate
		/// that UpdateSlip uses.
		/// </summary>
		protected void ResetSlip() {
			float grip = 1f - this.Velocity / (20f * this.topSpeedFactor);
			float targetSteer = this.PendingSlideBoost * grip;
			this.currentSteer = targetSteer;
		}

		/// <summary>
		/// Walks along direction in 0.1 steps up to just under 5, dropping a ray at each point. It
		/// returns the first distance where the ray misses or where a() of the step between
		/// successive hits and normal is below -0.2. It returns -1 if the origin ray misses or no
		/// point qualifies.
		/// </summary>
		protected float MeasureObstacleDistance(ClientUpdate.Vector3D origin, ClientUpdate.Vector3D direction, ClientUpdate.Vector3D normal) {
			ClientUpdate.Vector3D start = origin;
			ClientUpdate.Vector3D lastPoint;
			global::Physics.RayHit hit;
			if (this.Physics.A(out hit, start + ClientUpdate.Vector3D.agR * 1f, start + ClientUpdate.Vector3D.agn * 10f, true)) {
				lastPoint = hit.aUs;
			} else {
				return -1f;
			}
			for (float distance = 0.1f; distance < 5f; distance += 0.1f) {
				ClientUpdate.Vector3D probe = origin + direction * distance;
				if (this.Physics.A(out hit, probe + ClientUpdate.Vector3D.agR * 1f, probe + ClientUpdate.Vector3D.agn * 10f, true)) {
					ClientUpdate.Vector3D step = hit.aUs - lastPoint;
					step.B();
					lastPoint = hit.aUs;
					if (step.a(normal) < -0.2f) {
						return distance;
					}
				} else {
					return distance;
				}
			}
			return -1f;
		}

		/// <summary>
		/// value goes through A with bounds 0 and 1, then to c with 1/exponent, so exponent must be
		/// non-zero.
		/// </summary>
		protected float ComputeAccelerationCurve(float value, float exponent) {
			float result = ClientUpdate.MathUtil.A(value, 0f, 1f);
			result = ClientUpdate.MathUtil.c(result, 1f / exponent);
			return result;
		}

		/// <summary>
		/// Same pattern as ComputeAccelerationCurve, but on 1 minus the bounded value and with
		/// exponent passed directly.
		/// </summary>
		protected float ComputeBrakingCurve(float value, float exponent) {
			float result = 1f - ClientUpdate.MathUtil.A(value, 0f, 1f);
			result = ClientUpdate.MathUtil.c(result, exponent);
			return result;
		}
	}
}
