/*
 * Abstract base for runners that holds the pending-input, speed, distance and contact fields
 * callers write and subclasses read in Advance, plus a state pair for transitions. Concrete
 * runners must supply the pose, jump, step and acceptance hooks. Virtual members such as Reset,
 * UpdateView, GetRange and AttachPhysics have default bodies a subclass may override.
 */
using UnityEngine;

namespace App.Hud {
    public abstract class RunnerBase {
        protected ContactData PrimaryContact;
        protected ContactData SecondaryContact;
        public UnityEngine.Transform PlayerTransform;
        public Startup.SplineFollower TrackSampler;
        /// <summary>
        /// The pending fields are one-step inputs; PathRunner adds them into its item inputs during
        /// Advance and zeroes them in the same call.
        /// </summary>
        public float PendingSlideBoost;
        public App.Achievements.TrackDataLoader Level;
        public ClientUpdate.Vector3D PositionDelta;
        /// <summary>
        /// PathRunner writes each step's pose here and reads it back when placing PlayerTransform.
        /// </summary>
        public ClientUpdate.CameraControl Track = new ClientUpdate.CameraControl(true);
        public bool IsGrounded;
        public float SpeedMultiplier, TargetLane;
        public bool IsCrashed;
        public bool IsFinished;
        public float PendingBonus;
        public float Distance;
        private RunnerState state;
        private RunnerState nextState;
        private float blendWeight;
        private float spinAngle;
        private float tiltAngle;
        protected global::Physics.PhysicsWorld Physics;
        public bool IsPaused;
        public float Velocity;
        public RaceWorld Session;
        public float PendingJumpBoost;
        public float PendingDrop;

        /// <summary>
        /// Both state fields start at Idle; the SetState call changes nothing because Idle is the
        /// enum's zero value, so SetNextState sets nextState explicitly.
        /// </summary>
        public RunnerBase(global::Physics.PhysicsWorld physics, RaceWorld session) {
            this.SetState(RunnerState.Idle);
            this.SetNextState(RunnerState.Idle);
            this.Physics = physics;
            this.Session = session;
        }

        public RunnerState GetState() {
            return this.state;
        }

       /// <summary>
       /// On an actual change nextState receives the outgoing state, e.g. going from Idle to
       /// Running leaves nextState at Idle; setting the same state again leaves nextState
       /// untouched.
       /// </summary>
       protected  void SetState(RunnerState newState) {
            if (this.state != newState) {
                this.SetNextState(this.state);
            }
            this.state = newState;
        }

        public RunnerState GetNextState() {
            return this.nextState;
        }

        private void SetNextState(RunnerState newState) {
            this.nextState = newState;
        }

        public float GetBlendWeight() {
            return this.blendWeight;
        }

        protected void SetBlendWeight(float value) {
            this.blendWeight = value;
        }

        public float GetSpinAngle() {
            return this.spinAngle;
        }

        protected void SetSpinAngle(float value) {
            this.spinAngle = value;
        }

        public float GetTiltAngle() {
            return this.tiltAngle;
        }

        protected void SetTiltAngle(float value) {
            this.tiltAngle = value;
        }

        public enum RunnerState {
            Idle = 0,
            Running = 1,
            Jumping = 2,
            Sliding = 3,
            Falling = 4,
            Landing = 5,
            Crashed = 6
        }

        /// <summary>
        /// Per-contact snapshot returned by value from GetPrimaryContact and GetSecondaryContact.
        /// </summary>
        public struct ContactData {
            public bool IsBlocked;
            public bool IsOnGround;
            public FeatureMaterial Surface;
            public ClientUpdate.Vector3D Normal;
            public ClientUpdate.Vector3D ContactPoint;
            public ClientUpdate.Vector3D Direction;
            /// <summary>Whether the ground probe under this contact found ground.</summary>
            public bool HasProbe;
            /// <summary>
            /// InContact and Material are aliases that read and write IsOnGround and Surface.
            /// </summary>
            public bool InContact { get { return IsOnGround; } set { IsOnGround = value; } }
            public FeatureMaterial Material { get { return Surface; } set { Surface = value; } }
        }

        public virtual ContactData GetPrimaryContact() {
            return this.PrimaryContact;
        }

        public virtual ContactData GetSecondaryContact() {
            return this.SecondaryContact;
        }

        public abstract ClientUpdate.Vector3D CurrentPosition();

        public abstract ClientUpdate.Vector3D DefaultPosition();

        public abstract ClientUpdate.Vector3D DefaultRotation();

        public abstract ClientUpdate.Vector3D CurrentRotation();

        public abstract ClientUpdate.Vector3D SamplePosition();

        public abstract ClientUpdate.CameraPose SampleFrame();

        public abstract bool CanJump();

        public virtual global::Physics.PhysicsWorld GetPhysics() {
            return this.Physics;
        }

        /// <summary>
        /// The default range is 0 to 0 for runners that do not override it.
        /// </summary>
        public virtual void GetRange(out float low, out float high) {
            low = 0.0f;
            high = 0.0f;
        }

        /// <summary>
        /// Replaces the physics world and reports success in this base version.
        /// </summary>
        public virtual bool AttachPhysics(global::Physics.PhysicsWorld physics) {
            this.Physics = physics;
            return true;
        }

        public virtual void Reset() {
        }

        public virtual void UpdateView(float alpha) {
        }

        public virtual void SetLaneIndex(int lane) {
        }

        public virtual void SetSpeed(float speed) {
        }

        public abstract void Advance(float deltaTime);

        public abstract bool CanAccept(ClientUpdate.CameraPose pose, ClientUpdate.Vector3D position);
    }
}
