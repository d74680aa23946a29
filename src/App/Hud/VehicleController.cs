namespace App.Hud
{
    /// <summary>
    /// A runner that drives a two-wheeled vehicle model.
    /// </summary>
    public class VehicleController : RunnerBase
    {
        /// <summary>
        /// Supported control method commands.
        /// </summary>
        public enum VehicleInput
        {
            /// <summary>
            /// Command to set the handbrake.
            /// </summary>
            Handbrake = 0,

            /// <summary>
            /// Command to set the throttle.
            /// </summary>
            Throttle = 1,

            /// <summary>
            /// Command to set the forward input.
            /// </summary>
            ForwardGear = 2,

            /// <summary>
            /// Command to set the reverse input.
            /// </summary>
            ReverseGear = 3,

            Extra = 4,
        }

        /// <summary>
        /// Set to true while the forward input is held.
        /// </summary>
        private bool forwardHeld;

        /// <summary>
        /// Set to true while the reverse input is held.
        /// </summary>
        private bool reverseHeld;

        /// <summary>
        /// The vehicle model.
        /// </summary>
        public VehiclePhysics Physics2;

        /// <summary>
        /// The physical body of the vehicle.
        /// </summary>
        public Physics.PhysicsBody PhysicsBody;

        /// <summary>
        /// The model that can be shown or hidden.
        /// </summary>
        private UnityEngine.GameObject model;

        /// <summary>
        /// Initializes a new instance of the VehicleController class.
        /// </summary>
        public VehicleController(Physics.PhysicsWorld world, RaceWorld raceWorld) : base(world, raceWorld)
        {
            // The base constructor may call the AttachPhysics override as well, so Attach can run
            // more than once and each call replaces the model and body.
            base.AttachPhysics(world);
            Physics2 = new VehiclePhysics();
            Physics2.Attach(world, out PhysicsBody);
        }

        /// <summary>
        /// Transforms a point from vehicle space into world space.
        /// </summary>
        public ClientUpdate.Vector3D ProjectPoint(ClientUpdate.Vector3D point)
        {
            return Physics2.WheelPointAt(point);
        }

        /// <summary>
        /// The current position.
        /// </summary>
        public override ClientUpdate.Vector3D CurrentPosition()
        {
            return this.SamplePosition();
        }

        /// <summary>
        /// Also returns the current position.
        /// </summary>
        public override ClientUpdate.Vector3D CurrentRotation()
        {
            // Rotation returns the position vector, as the code stands.
            return this.SamplePosition();
        }

        public override ClientUpdate.Vector3D DefaultPosition()
        {
            return global::ClientUpdate.Vector3D.agR;
        }

        public override ClientUpdate.Vector3D DefaultRotation()
        {
            return global::ClientUpdate.Vector3D.agr;
        }

        public override bool CanJump()
        {
            return false;
        }

        /// <summary>
        /// Zeroes the velocities of the body.
        /// </summary>
        public void GetState()
        {
            PhysicsBody.c(global::ClientUpdate.Vector3D.agr);
            PhysicsBody.B(global::ClientUpdate.Vector3D.agr);
        }

        /// <summary>
        /// Current linear velocity.
        /// </summary>
        public ClientUpdate.Vector3D GetNextState()
        {
            return Physics2.Velocity();
        }

        /// <summary>
        /// Current angular velocity.
        /// </summary>
        public ClientUpdate.Vector3D GetBlendWeight()
        {
            return Physics2.Spin2();
        }

        /// <summary>
        /// Returns the speed of the body, or 0 when it is nearly still.
        /// </summary>
        public float GetSpinAngle()
        {
            // Below a squared-length threshold the speed counts as zero.
            if (PhysicsBody.D().b() < 0.00006f)
            {
                return 0f;
            }
            else
            {
                return PhysicsBody.D().C();
            }
        }

        /// <summary>
        /// Whether all wheels are off the ground.
        /// </summary>
        public bool GetTiltAngle()
        {
            return Physics2.AllWheelsAirborne();
        }

        /// <summary>
        /// Applies a control command to the vehicle model.
        /// </summary>
        public void SetInput(VehicleController.VehicleInput input, float value)
        {
            switch (input)
            {
                case VehicleController.VehicleInput.Handbrake:
                    // Set the handbrake level.
                    this.Physics2.HandbrakeInput = value;
                    break;
                case VehicleController.VehicleInput.Throttle:
                    // Set the throttle level; throttle releases the handbrake.
                    this.Physics2.ThrottleInput = value;

                    if (value > 0.0f)
                    {
                        this.Physics2.HandbrakeInput = 0f;
                    }

                    break;
                case VehicleController.VehicleInput.ForwardGear:
                    this.forwardHeld = !(value == 0.0f);
                    if (!this.forwardHeld)
                    {
                        // Releasing one direction falls back to the other if it is still held, so
                        // overlapping presses keep the last one.
                        this.Physics2.BrakeInput = (this.reverseHeld ? -1.0f : 0.0f);
                    }
                    else
                    {
                        this.Physics2.BrakeInput = 1.0f;
                    }
                    break;
                case VehicleController.VehicleInput.ReverseGear:
                    this.reverseHeld = !(value == 0.0f);
                    if (!this.reverseHeld)
                    {
                        this.Physics2.BrakeInput = (this.forwardHeld ? 1.0f : 0.0f);
                    }
                    else
                    {
                        this.Physics2.BrakeInput = -1.0f;
                    }
                    break;
            }
        }

        /// <summary>
        /// Car initialization
        /// </summary>
        public override bool AttachPhysics(Physics.PhysicsWorld world)
        {
            bool result = base.AttachPhysics(world);
            Physics2 = new VehiclePhysics();
            Physics2.Attach(world, out PhysicsBody);
            return result;
        }

        /// <summary>
        /// Assigns the game object of the vehicle.
        /// </summary>
        public void AssignModel(UnityEngine.GameObject vehicleObject)
        {
            this.Physics2.VehicleObject = vehicleObject;
            this.model = vehicleObject;
        }

        /// <summary>
        /// Sets full throttle. True for on, false for off.
        /// </summary>
        public void SetAccelerating(bool accelerating)
        {
            this.Physics2.ThrottleInput = (accelerating ? 1f : 0f);
            if (accelerating)
            {
                this.Physics2.HandbrakeInput = 0f;
            }
        }

        /// <summary>
        /// Gets the position in world space.
        /// </summary>
        public override ClientUpdate.Vector3D SamplePosition()
        {
            return this.Physics2.BodyPosition;
        }

        /// <summary>
        /// Gets the orientation in world space.
        /// </summary>
        public override ClientUpdate.CameraPose SampleFrame()
        {
            return this.Physics2.BodyRotation;
        }

        /// <summary>
        /// Nothing to update.
        /// </summary>
        public override void UpdateView(float deltaTime)
        {
        }

        /// <summary>
        /// Refreshes the cached body state.
        /// </summary>
        public override void Reset()
        {
            this.Physics2.RefreshBody();
        }

        /// <summary>
        /// Seeds the sampler of the vehicle model.
        /// </summary>
        public void SetGear(int seed)
        {
            Physics2.SetShiftSeed(seed);
        }

        /// <summary>
        /// Calls the physics per frame logic.
        /// </summary>
        public override void Advance(float deltaTime)
        {
            // A nonzero slide boost overrides the jump boost as the directional input.
            Physics2.BrakeInput = PendingJumpBoost;

            if (PendingSlideBoost != 0f)
            {
                Physics2.BrakeInput = PendingSlideBoost;
            }

            Physics2.HandbrakeInput = PendingDrop;
            Physics2.ThrottleInput = SpeedMultiplier;
            Physics2.Update(deltaTime);
            // Reads the planar velocity cached by the last RefreshBody, not one measured after
            // this update.
            PositionDelta = Physics2.PlanarVelocity();
        }

        /// <summary>
        /// Switches between full and reduced sideways friction.
        /// </summary>
        public void SetReverseAllowed(bool enabled)
        {
            Physics2.SetForwardEnabled(enabled);
        }

        /// <summary>
        /// Sets the position and orientation.
        /// </summary>
        public override bool CanAccept(ClientUpdate.CameraPose rotation, ClientUpdate.Vector3D position)
        {
            Physics2.Place(rotation, position);
            // The physics body is moved as well and both velocities zeroed, so the placed vehicle
            // starts at rest.
            PhysicsBody.aUH.a(position, rotation);
            PhysicsBody.c(global::ClientUpdate.Vector3D.agr);
            PhysicsBody.B(global::ClientUpdate.Vector3D.agr);
            return true;
        }

        /// <summary>
        /// Returns whether the vehicle is in any disturbed state this frame.
        /// </summary>
        public bool GetPrimaryContact()
        {
            // Each flag is set per frame and cleared when the update is skipped, so this reflects
            // the latest frame only.
            return Physics2.IsReversing() || Physics2.IsDrifting2() || Physics2.IsFlipped || Physics2.IsAirborne() || Physics2.HasImpact();
        }

        /// <summary>
        /// Pause support.
        /// </summary>
        public void GetSecondaryContact()
        {
            Physics2.IsDestroyed = true;
        }

        /// <summary>
        /// Resume support.
        /// </summary>
        public void GetPhysics()
        {
            Physics2.IsDestroyed = false;
        }

        /// <summary>
        /// Hides the model.
        /// </summary>
        public void HideModel()
        {
            this.model.renderer.enabled = false;
        }

        /// <summary>
        /// Shows the model.
        /// </summary>
        public void ShowModel()
        {
            this.model.renderer.enabled = true;
        }

        /// <summary>
        /// Sets the handling parameters.
        /// </summary>
        public void SetHandling(float steer, float brakeStrength, float handling)
        {
            Physics2.SteerInput = steer;
            Physics2.HandlingFactor = handling;
            Physics2.SetBrakeStrength(brakeStrength);
        }

        /// <summary>
        /// Length of the current or last jump.
        /// </summary>
        public float GetPositionError()
        {
            ClientUpdate.Vector3D jump = Physics2.LastGroundPosition() - Physics2.AirbornePosition2();
            float lengthSquared = jump.a(jump);

            if (lengthSquared < 0.0001f)
            {
                return 0f;
            }

            // Tiny lengths are returned as zero to avoid noise.
            return global::ClientUpdate.MathUtil.H(lengthSquared);
        }

        /// <summary>
        /// Sets the car specifications.
        /// </summary>
        public void Configure(int gear, ClientUpdate.CameraPose rotation, ClientUpdate.Vector3D position)
        {
            Physics2.Initialize(gear, rotation, position);
        }

        /// <summary>
        /// Writes the state of both wheels into the telemetry.
        /// </summary>
        public void WriteWheelData(VehicleTelemetry telemetry)
        {
            Wheel front = Physics2.FrontWheel();
            WheelState state = front.State;
            telemetry.JC = state.contactForwardDir;
            telemetry.Jb = front.ContactForward;
            telemetry.JD = state.InContact;
            // Surface value defaults to 0 when a wheel reports no surface.
            telemetry.Jc = 0;
            if (state.surface != null)
            {
                telemetry.Jc = state.surface.aUe;
            }

            Wheel rear = Physics2.RearWheel();
            state = rear.State;
            telemetry.iy = state.contactForwardDir;
            telemetry.iY = rear.ContactForward;
            telemetry.iz = state.InContact;
            telemetry.iZ = 0;
            if (state.surface != null)
            {
                telemetry.iZ = state.surface.aUe;
            }

            telemetry.JE = false;
            telemetry.JA = Physics2.ThrottleInput;
        }
    }
}
