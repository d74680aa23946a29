namespace App.Hud
{
    /// <summary>
    /// The physical representation of a two-wheeled vehicle.
    /// </summary>
    public class VehiclePhysics
    {
        /// <summary>
        /// Mass of the vehicle body.
        /// </summary>
        private const float BodyMass = 85.0f;

        /// <summary>
        /// Shared factor for body damping and corrective forces.
        /// </summary>
        private const float DampingFactor = 0.2f;

        /// <summary>
        /// Distance between the wheels, used for the yaw rate.
        /// </summary>
        private const float WheelBase = 0.8f;

        /// <summary>
        /// Rest length of the wheel suspension.
        /// </summary>
        private const float SuspensionLength = 0.36f;

        /// <summary>
        /// Reference value for the speed dependent steering limits.
        /// </summary>
        private const float SteerSpeedReference = 90.0f;

        /// <summary>
        /// Maximum force of the yaw joint while no wheel is grounded.
        /// </summary>
        private const float YawJointMaxForce = 500.0f;

        /// <summary>
        /// The game object of the vehicle.
        /// </summary>
        public UnityEngine.GameObject VehicleObject;

        /// <summary>
        /// Throttle amount. 0 for off.
        /// </summary>
        public float ThrottleInput;

        /// <summary>
        /// Position of the car in world space.
        /// </summary>
        public ClientUpdate.Vector3D BodyPosition;

        /// <summary>
        /// Orientation of the car in world space.
        /// </summary>
        public ClientUpdate.FrameBasis BodyFrame;

        /// <summary>
        /// Orientation of the car in world space as a quaternion.
        /// </summary>
        public ClientUpdate.CameraPose BodyRotation;

        /// <summary>
        /// When set, the per frame update is skipped.
        /// </summary>
        public bool IsDestroyed;

        /// <summary>
        /// Whether or not the vehicle moved backwards fast in the last frame.
        /// </summary>
        public bool IsFlipped;

        /// <summary>
        /// The rigidbody of this vehicle.
        /// </summary>
        public Physics.PhysicsBody Body;

        /// <summary>
        /// Directional input: 1, -1 or 0.
        /// </summary>
        public float BrakeInput;

        /// <summary>
        /// Handbrake amount. 0 for off.
        /// </summary>
        public float HandbrakeInput;

        /// <summary>
        /// Tuning value for the handbrake force.
        /// </summary>
        public float SteerInput = 0.5f;

        /// <summary>
        /// Tuning value for the handling.
        /// </summary>
        public float HandlingFactor = 0.5f;

        /// <summary>
        /// The joint that drives the lean of the vehicle.
        /// </summary>
        public Dynamics.Motor SteerJoint;

        /// <summary>
        /// The physics world the vehicle lives in.
        /// </summary>
        private Physics.PhysicsWorld world;

        /// <summary>
        /// Drag coefficient scale.
        /// </summary>
        private float dragCoefficient = 0.5f;

        /// <summary>
        /// Selects the drag model.
        /// </summary>
        private float dragMode;

        /// <summary>
        /// Current lean angle in radians.
        /// </summary>
        private float leanAngle;

        /// <summary>
        /// Smoothed rate at which the lean changes.
        /// </summary>
        private float leanRate;

        /// <summary>
        /// Whether or not the vehicle slid sideways this frame. Cleared next frame.
        /// </summary>
        private bool isDrifting;

        /// <summary>
        /// The lean angle the vehicle is heading for.
        /// </summary>
        private float targetLean;

        /// <summary>
        /// Smoothed front wheel value.
        /// </summary>
        private float smoothedThrottle;

        /// <summary>
        /// Random source for drag variation.
        /// </summary>
        private Core.Sampler sampler;

        /// <summary>
        /// Pitch correction joint used while airborne.
        /// </summary>
        private Dynamics.Motor airJoint;

        /// <summary>
        /// Yaw joint.
        /// </summary>
        private Dynamics.Motor yawJoint;

        private bool isAirborne;

        private int gear;

        private bool isReversing;

        private bool allWheelsAirborne;

        private bool isStalled;

        private bool hasImpact;

        private bool hasWheelContact;

        private float throttleValue;

        /// <summary>
        /// Whether the upright torque is applied this frame.
        /// </summary>
        private bool applyUprightTorque = true;

        /// <summary>
        /// Strength used for the sideways friction.
        /// </summary>
        private float brakeStrength = 1f;

        /// <summary>
        /// Whether full sideways friction is enabled.
        /// </summary>
        private bool forwardEnabled = true;

        /// <summary>
        /// Modifier for the sideways friction.
        /// </summary>
        private float frictionScale = 1.0f;

        /// <summary>
        /// The wheels.
        /// </summary>
        private Wheel[] wheels = new Wheel[2];

        /// <summary>
        /// Latest position during the current or last jump.
        /// </summary>
        private ClientUpdate.Vector3D jumpEndPosition = global::ClientUpdate.Vector3D.agr;

        /// <summary>
        /// The position where the vehicle left the ground.
        /// </summary>
        private ClientUpdate.Vector3D takeoffPosition = global::ClientUpdate.Vector3D.agr;

        /// <summary>
        /// Maximum lean rate in degrees per second.
        /// </summary>
        private float leanRateDegrees = 90.0f;

        /// <summary>
        /// The speed at which the maximum lean rate is reached.
        /// </summary>
        private float leanReferenceSpeed = 80.0f;

        /// <summary>
        /// The linear velocity of this vehicle.
        /// </summary>
        private ClientUpdate.Vector3D velocity = global::ClientUpdate.Vector3D.agr;

        /// <summary>
        /// The angular velocity of this vehicle.
        /// </summary>
        private ClientUpdate.Vector3D spin = global::ClientUpdate.Vector3D.agr;

        /// <summary>
        /// The velocity of this vehicle.
        /// </summary>
        private ClientUpdate.Vector3D planarVelocity = global::ClientUpdate.Vector3D.agr;

        public enum GearMode
        {
            Neutral = 0,

            Forward = 1,

            Reverse = 2,
        }

        /// <summary>
        /// Whether or not a wheel is airborne.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public bool IsAirborne()
        {
            return isAirborne;
        }

        [System.Runtime.CompilerServices.SpecialName]
        private void SetAirborne(bool value)
        {
            isAirborne = value;
        }

        /// <summary>
        /// The configured gear.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public int Gear()
        {
            return gear;
        }

        [System.Runtime.CompilerServices.SpecialName]
        private void SetGear(int value)
        {
            gear = value;
        }

        /// <summary>
        /// Current linear velocity.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public ClientUpdate.Vector3D Velocity()
        {
            return velocity;
        }

        /// <summary>
        /// Current angular velocity.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public ClientUpdate.Vector3D Spin2()
        {
            return spin;
        }

        /// <summary>
        /// Whether or not a head-on contact occurred this frame.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public bool IsReversing()
        {
            return isReversing;
        }

        [System.Runtime.CompilerServices.SpecialName]
        private void SetReversing(bool value)
        {
            isReversing = value;
        }

        /// <summary>
        /// Whether or not all wheels are off the ground.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public bool AllWheelsAirborne()
        {
            return allWheelsAirborne;
        }

        [System.Runtime.CompilerServices.SpecialName]
        private void SetAllWheelsAirborne(bool value)
        {
            allWheelsAirborne = value;
        }

        /// <summary>
        /// Whether or not the simulation of the vehicle is halted.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public bool IsStalled()
        {
            return isStalled;
        }

        [System.Runtime.CompilerServices.SpecialName]
        private void SetStalled(bool value)
        {
            isStalled = value;
        }

        /// <summary>
        /// Whether or not the vehicle slid sideways this frame. Not guaranteed to be accurate past the end of this frame.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public bool IsDrifting2()
        {
            return isDrifting;
        }

        /// <summary>
        /// Whether or not an impact was registered.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public bool HasImpact()
        {
            return hasImpact;
        }

        [System.Runtime.CompilerServices.SpecialName]
        private void SetImpact(bool value)
        {
            hasImpact = value;
        }

        /// <summary>
        /// Whether or not any wheel touches the ground.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public bool HasWheelContact()
        {
            return hasWheelContact;
        }

        [System.Runtime.CompilerServices.SpecialName]
        private void SetWheelContact(bool value)
        {
            hasWheelContact = value;
        }

        /// <summary>
        /// Current value derived from the directional input and applied to the front wheel.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public float ThrottleValue()
        {
            return throttleValue;
        }

        [System.Runtime.CompilerServices.SpecialName]
        private void SetThrottleValue(float value)
        {
            throttleValue = value;
        }

        /// <summary>
        /// The current velocity of the car.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public ClientUpdate.Vector3D PlanarVelocity()
        {
            return planarVelocity;
        }

        /// <summary>
        /// Transforms a point from vehicle space into world space, including the lean.
        /// </summary>
        public ClientUpdate.Vector3D WheelPointAt(ClientUpdate.Vector3D point)
        {
            ClientUpdate.FrameBasis lean = global::ClientUpdate.FrameBasis.A(BodyFrame.A(2), leanAngle);
            ClientUpdate.FrameBasis frame = BodyFrame * lean;
            return BodyPosition + frame * point;
        }

        /// <summary>
        /// Sets the configuration of the car.
        /// </summary>
        public void Initialize(int gearIndex, ClientUpdate.CameraPose rotation, ClientUpdate.Vector3D position)
        {
            this.SetStalled(true);

            this.SetGear(gearIndex);
            this.Place(rotation, position);
        }

        /// <summary>
        /// Detaches and releases both wheels.
        /// </summary>
        public bool ReleaseWheels()
        {
            for (int i = 0; i < 2; i++)
            {
                this.wheels[i].Detach();
                this.wheels[i] = null;
            }

            return true;
        }

        /// <summary>
        /// Creates the wheels and the body in the physics world.
        /// </summary>
        public bool Attach(Physics.PhysicsWorld physicsWorld, out Physics.PhysicsBody body)
        {
            body = null;

            world = physicsWorld;

            if (!this.CreateWheels())
            {
                return false;
            }

            if (!this.CreateBody(out body))
            {
                return false;
            }

            this.Body = body;
            return true;
        }

        /// <summary>
        /// The front wheel.
        /// </summary>
        public Wheel FrontWheel()
        {
            return wheels[0];
        }

        /// <summary>
        /// Latest position during the current or last jump.
        /// </summary>
        public ClientUpdate.Vector3D LastGroundPosition()
        {
            return jumpEndPosition;
        }

        /// <summary>
        /// The position where the vehicle left the ground.
        /// </summary>
        public ClientUpdate.Vector3D AirbornePosition2()
        {
            return takeoffPosition;
        }

        /// <summary>
        /// The rear wheel.
        /// </summary>
        public Wheel RearWheel()
        {
            return wheels[1];
        }

        /// <summary>
        /// Contact callback. Flags contacts that oppose the forward direction.
        /// </summary>
        public bool ProbeContact(Physics.PhysicsBody body, ClientUpdate.Vector3D point, ClientUpdate.Vector3D normal, float depth, Physics.ContactInfo contact)
        {
            ClientUpdate.Vector3D forward = this.BodyFrame.A(2);

            float facing = forward.a(-normal);

            if (facing > 0.5f)
            {
                this.SetReversing(true);
            }

            return true;
        }

        /// <summary>
        /// Called once per frame to refresh some data.
        /// </summary>
        public void RefreshBody()
        {
            if (Body != null && !this.IsStalled())
            {
                BodyPosition = Body.aUH.b();
                BodyRotation = Body.aUH.C();
                BodyFrame = global::ClientUpdate.FrameBasis.a(BodyRotation);

                planarVelocity = Body.D();
            }
            else
            {
                planarVelocity = global::ClientUpdate.Vector3D.agr;
            }
        }

        /// <summary>
        /// Seeds the sampler used for the drag variation.
        /// </summary>
        public void SetShiftSeed(int seed)
        {
            sampler = new Core.Sampler(seed);
        }

        /// <summary>
        /// Switches between full and reduced sideways friction.
        /// </summary>
        public void SetForwardEnabled(bool enabled)
        {
            forwardEnabled = enabled;
            frictionScale = (forwardEnabled ? 1f : 0.4f);
        }

        /// <summary>
        /// Sets the stiffness of both wheels and the brake strength.
        /// </summary>
        public void SetBrakeStrength(float strength)
        {
            wheels[0].Stiffness = strength;
            wheels[1].Stiffness = strength;
            brakeStrength = strength;
        }

        /// <summary>
        /// Sets the position and orientation of the car.
        /// </summary>
        public void Place(ClientUpdate.CameraPose rotation, ClientUpdate.Vector3D position)
        {
            BodyPosition = position;
            BodyRotation = rotation;
            BodyFrame = global::ClientUpdate.FrameBasis.a(rotation);

            if (SteerJoint != null)
            {
                SteerJoint.Ut = global::Physics.BodyFactory.A(global::ClientUpdate.Vector3D.agO * -1f);
            }
        }

        /// <summary>
        /// Per frame logic.
        /// </summary>
        public void Update(float timeStep)
        {
            if (this.IsDestroyed || this.IsStalled())
            {
                this.SetReversing(false);
                this.IsFlipped = false;
                this.isDrifting = false;
                this.SetAirborne(false);
                this.SetImpact(false);
                return;
            }

            // Extra downward pull applies only while all wheels were airborne last frame; it
            // scales with forward speed up to 110 km/h and with body mass, so a grounded vehicle
            // gets none.
            float airGravity = (this.AllWheelsAirborne() ? 14.405f : 0f);
            // Clamped to 0..1, so reversing gives 0 and anything at or above 110 km/h gives the
            // full factor.
            float speedFactor = global::ClientUpdate.MathUtil.A(this.ForwardSpeedKmh() / 110f, 0f, 1f);

            Body.A(-global::ClientUpdate.Vector3D.agR * speedFactor * Body.b() * airGravity);

            // Drive runs before the reversing flag is cleared and before the wheels refresh their
            // grounded state, so it sees last frame's wheel contacts.
            this.ApplyDrive(timeStep);

            // Cleared here so that contact callbacks raised during the wheel pass below can set it
            // again for this frame.
            this.SetReversing(false);

            int groundedCount = 0;
            float gripSum = 0.0f;
            float frictionWeight = 1f;

            this.SetAirborne(false);

            // The wheel pass runs between these two calls on the body; keep both wheel updates
            // inside the pair.
            Body.a(true);

            for (int i = 0; i < 2; i++)
            {
                if (this.wheels[i].ApplyWheelForces(timeStep))
                {
                    groundedCount++;
                    // Each grounded wheel adds 1.75, so the sum is 3.5 with both down and is
                    // halved to 1.75 before the drag below uses it.
                    gripSum += 1.75f;
                    this.wheels[i].Grip = 1f;
                }

                if (this.wheels[i].Airborne)
                {
                    this.SetAirborne(true);
                }
            }

            Body.a(false);

            // The previous frame's value is captured before it is overwritten, so takeoff and
            // landing can be detected as transitions.
            bool wasAirborne = this.AllWheelsAirborne();

            this.SetAllWheelsAirborne(groundedCount == 0);
            this.SetWheelContact(!(groundedCount == 0));

            // On the first airborne frame both jump positions start at the takeoff point, so the
            // jump length reads 0 until the body moves.
            if (!wasAirborne && this.AllWheelsAirborne())
            {
                this.takeoffPosition = this.BodyPosition;
                this.jumpEndPosition = this.takeoffPosition;
            }
            else if (wasAirborne)
            {
                this.jumpEndPosition = this.BodyPosition;
            }

            // Rolling drag applies only with both wheels down: 0.025 * 1.75 * v² * mass * 0.2,
            // opposed along forward by the alignment of travel with forward.
            if (groundedCount == 2)
            {
                gripSum *= 0.5f;

                float dragForce = 0.025f * gripSum;
                float speedSquared = this.ForwardSpeed() * this.ForwardSpeed();
                dragForce *= speedSquared * this.Body.b() * DampingFactor;

                ClientUpdate.Vector3D moveDirection = Body.D();

                // Skips normalising a near-zero velocity, which would have no usable direction.
                if (moveDirection.a(moveDirection) > 0.001f)
                {
                    moveDirection.B();
                    ClientUpdate.Vector3D forward = this.BodyFrame.A(2);
                    float alignment = forward.a(moveDirection);
                    this.Body.A(forward * dragForce * -alignment);
                }
            }

            if (groundedCount != 0)
            {
                ClientUpdate.Vector3D[] springForces = new ClientUpdate.Vector3D[2];

                for (int i = 0; i < 2; i++)
                {
                    Wheel wheel = this.wheels[i];
                    wheel.ComputeSpringForce(out springForces[i], timeStep);
                }
            }

            // With no grounded wheel this divides by zero (1/0 gives infinity in float), but
            // ApplyLateralFriction returns early unless both wheels are grounded.
            this.ApplyLateralFriction(timeStep, frictionWeight / groundedCount);
            this.UpdateYawControl();
            this.UpdateLean(timeStep);
            this.UpdateAirControl(timeStep);
            this.ApplyDrag(timeStep);

            // ApplyDrive clears this while the throttle force is capped by momentum, so upright
            // torque is skipped on those frames.
            if (this.applyUprightTorque)
            {
                this.ApplyUprightTorque();
            }

            this.velocity = Body.D();
            this.spin = Body.B();

            this.wheels[0].UpdateRotation(timeStep);
            this.wheels[1].UpdateRotation(timeStep);

            this.isDrifting = false;
            this.IsFlipped = false;

            ClientUpdate.Vector3D bodyVelocity = Body.D();
            ClientUpdate.Vector3D velocityDirection = bodyVelocity;

            // Normalised copy; bodyVelocity itself keeps its length for the backward check below.
            velocityDirection.B();

            // Absolute cosine between travel and the side axis; above 0.5 the slide angle exceeds
            // about 60 degrees.
            float sideways = global::ClientUpdate.MathUtil.d(velocityDirection.a(this.BodyFrame.A(0)));

            if (this.ForwardSpeed() > 0.4f && groundedCount == 2)
            {
                if (sideways > 0.5f)
                {
                    this.isDrifting = true;
                }
            }

            float forwardComponent = bodyVelocity.a(this.BodyFrame.A(2));

            // Backward travel of at least 5 m/s with both wheels down raises the flipped flag; it
            // was cleared earlier in the frame.
            if (groundedCount == 2 && forwardComponent <= -5f)
            {
                this.IsFlipped = true;
            }
        }

        /// <summary>
        /// Rate at which the lean follows its target.
        /// </summary>
        private float ComputeLeanRate(float timeStep)
        {
            // Degrees to radians: 90 deg/s gives about 1.571 rad/s, scaled by speed over 80 km/h,
            // so at 40 km/h the cap is about 0.785 rad/s.
            float maxRate = leanRateDegrees * 0.017453292f;
            float error = targetLean - leanAngle;

            float sign = (error >= 0f ? 1f : -1f);

            error = ClientUpdate.MathUtil.d(error);
            float speedFactor = ClientUpdate.MathUtil.d(this.ForwardSpeedKmh()) / leanReferenceSpeed;

            float rate = maxRate * speedFactor;

            // Limits the rate so one step lands exactly on the target instead of overshooting it.
            if (error < rate * timeStep)
            {
                rate = error / timeStep;
            }

            rate *= sign;

            // Airborne lean follows 25 % faster.
            if (this.AllWheelsAirborne())
            {
                rate *= 1.25f;
            }

            return rate;
        }

        /// <summary>
        /// Returns the lean angle needed for the current turn.
        /// </summary>
        private float ComputeTurnLean()
        {
            if (this.AllWheelsAirborne())
            {
                return 0f;
            }

            // Uses the smoothed value plus a tenth of the raw value; a zero smoothed value means
            // going straight.
            float steer = smoothedThrottle + ThrottleValue() * 0.1f;
            float radius = 0f;

            if (smoothedThrottle != 0.0f)
            {
                // A value of 0.15 with smoothed 0.15 gives steer 0.165, radius about 2 / 0.165 ≈
                // 12.1 before the quarter scaling.
                radius = 2f / ClientUpdate.MathUtil.h(steer);
            }

            radius *= 0.25f;

            if (radius == 0f)
            {
                return 0f;
            }

            float maxLean = 0.61086524f;
            float speed = this.ForwardSpeed();
            // Banking angle whose tangent is v²/(g·r), clamped to ±0.611 rad (35 degrees); the
            // sign is flipped so the lean goes into the turn.
            float lean = ClientUpdate.MathUtil.b(speed * speed / (9.81f * radius));

            lean = ClientUpdate.MathUtil.A(lean, -maxLean, maxLean);

            return -lean;
        }

        /// <summary>
        /// Takes the extents of a box and a mass and returns the inertia tensor in the basis of the car.
        /// </summary>
        private ClientUpdate.Vector3D ComputeInertia(ClientUpdate.Vector3D size, float mass)
        {
            float xSquared = size.agl * size.agl;
            float ySquared = size.agM * size.agM;
            float zSquared = size.agm * size.agm;

            // Solid box inertia: for example x 0.4, y 1, z 2 with mass 85 gives x-axis (1+4)*85/12
            // ≈ 35.4.
            return new ClientUpdate.Vector3D((ySquared + zSquared) * mass / 12f, (xSquared + zSquared) * mass / 12f, (xSquared + ySquared) * mass / 12f);
        }

        /// <summary>
        /// Returns the current lean angle relative to a level frame.
        /// </summary>
        private float ComputeLeanAngle()
        {
            ClientUpdate.FrameBasis frame = this.BodyFrame;
            ClientUpdate.FrameBasis level = this.LevelBasis();

            ClientUpdate.Vector3D up = frame.A(1);
            ClientUpdate.Vector3D levelUp = level.A(1);
            float cosine = up.a(levelUp);
            float angle = ClientUpdate.MathUtil.a(cosine);
            // Cosine alone cannot tell left from right, so the side of the level up vector
            // relative to the body's side axis sets the sign.
            float side = levelUp.a(frame.A(0));

            if (side < 0f)
            {
                angle = -angle;
            }

            return angle;
        }

        /// <summary>
        /// Returns the forward speed in meters/second.
        /// </summary>
        private float ForwardSpeed()
        {
            return BodyFrame.A(2).a(planarVelocity);
        }

        /// <summary>
        /// Returns the forward speed in kilometres/hour.
        /// </summary>
        private float ForwardSpeedKmh()
        {
            // Meters per second to km/h: 10 m/s gives 36 km/h.
            return this.ForwardSpeed() * 3.6f;
        }

        /// <summary>
        /// Returns an orthonormal basis with the up vector pointed in the direction of the argument.
        /// </summary>
        private ClientUpdate.FrameBasis BasisWithUp(ClientUpdate.Vector3D up)
        {
            ClientUpdate.FrameBasis frame = this.BodyFrame;
            ClientUpdate.FrameBasis result = ClientUpdate.FrameBasis.aGw;

            ClientUpdate.Vector3D axis;

            int[] axes = new int[] { 0, 2 };
            for (int i = 0; i < 2; i++)
            {
                axis = frame.A(axes[i]);

                float projection = up.a(axis);
                // Removes the component along the new up so the side and forward axes are
                // perpendicular to it.
                axis += up * -projection;
                axis.B();
                result.A(axes[i], axis);
            }

            result.A(1, up);

            return result;
        }

        private ClientUpdate.FrameBasis LevelBasis()
        {
            ClientUpdate.FrameBasis frame = this.BodyFrame;
            // Side axis from forward crossed with world up; this has no direction when forward
            // points straight up or down.
            ClientUpdate.Vector3D side = frame.A(2).A(global::ClientUpdate.Vector3D.agR);
            side.B();
            ClientUpdate.Vector3D up = side.A(frame.A(2));
            up.B();
            ClientUpdate.Vector3D forward = frame.A(2);

            ClientUpdate.FrameBasis level = new ClientUpdate.FrameBasis(ref side, ref up, ref forward, false);
            return level;
        }

        /// <summary>
        /// Returns the yaw rate needed to follow the current front wheel angle at the current speed.
        /// </summary>
        private float ComputeYawRate()
        {
            if (ThrottleValue() == 0f)
            {
                return 0f;
            }

            float speed = this.ForwardSpeed();

            // Very low speed gives no yaw, to avoid turning in place.
            if (ClientUpdate.MathUtil.d(speed) < 0.006f)
            {
                return 0f;
            }

            float wheelAngle = ThrottleValue();
            // Bicycle model: yaw rate is tan(wheel angle) * speed / wheel base, so 0.15 rad at 10
            // m/s gives about 1.89 rad/s.
            float yawRate = ClientUpdate.MathUtil.g(wheelAngle) * speed / WheelBase;
            return yawRate;
        }

        private ClientUpdate.Vector3D ForwardVelocity()
        {
            ClientUpdate.Vector3D forward = BodyFrame.A(2);
            return forward * forward.a(Body.D());
        }

        /// <summary>
        /// Creates both wheels from the wheel transforms of the scene.
        /// </summary>
        private bool CreateWheels()
        {
            UnityEngine.Transform[] mounts =
            {
                UnityEngine.GameObject.Find("WheelFront").transform,
                UnityEngine.GameObject.Find("WheelBack").transform
            };

            for (int i = 0; i < 2; i++)
            {
                Wheel wheel = new Wheel();
                ClientUpdate.Vector3D local = new ClientUpdate.Vector3D(mounts[i].position);
                // Only the z coordinate of the scene mount is kept; x and y are zeroed so both
                // wheels lie on the body's centre line.
                local.agM = 0f;
                local.agl = 0f;
                ClientUpdate.Vector3D mount = local + global::ClientUpdate.Vector3D.agR * 0.76f;
                wheel.Attach(this, world);
                wheel.RestLength = SuspensionLength;
                wheel.MountAxis = mount;
                wheel.LocalAxis = local;
                // The anchor sits one suspension rest length (0.36) above the wheel point; the
                // mount axis sits 0.76 above it.
                wheel.AnchorPoint = local + global::ClientUpdate.Vector3D.agR * SuspensionLength;
                wheels[i] = wheel;
            }

            return true;
        }

        /// <summary>
        /// Creates the body of the vehicle and its joints.
        /// </summary>
        private bool CreateBody(out Physics.PhysicsBody body)
        {
            Physics.CollisionShape box = world.aUv.A(new ClientUpdate.Vector3D(0.4f, 1f, 2.2f));
            Physics.CollisionShape shape = world.aUv.A(box, new ClientUpdate.Vector3D(0.0f, 1f, 0f), default(ClientUpdate.CameraPose));
            body = world.A(shape, false, false);
            body.aUH.a(this.BodyPosition, this.BodyRotation);

            // Inertia uses the distance between the wheel anchors as the length, not the 2.2 of
            // the collision box, so CreateWheels must run first.
            float wheelSpan = ClientUpdate.MathUtil.d(wheels[1].AnchorPoint.agm - wheels[0].AnchorPoint.agm);

            ClientUpdate.Vector3D size = new ClientUpdate.Vector3D(0.4f, 1f, wheelSpan);
            ClientUpdate.Vector3D inertia = this.ComputeInertia(size, BodyMass);
            body.A(BodyMass, inertia);
            world.A(body);
            body.A(0f, DampingFactor);
            body.A(true);
            body.A(0f);

            yawJoint = new Dynamics.Motor();
            yawJoint.UT = ((object)body as Physics.DynamicBody).aty;
            yawJoint.Ut = global::App.Configuration.MotorPreset.vk;
            yawJoint.UU = false;
            yawJoint.UV = 0f;
            yawJoint.Uu = 0f;
            SteerJoint = new Dynamics.Motor();
            SteerJoint.UT = ((object)body as Physics.DynamicBody).aty;
            SteerJoint.Ut = global::Physics.BodyFactory.A(BodyFrame.A(2));
            SteerJoint.UU = true;
            SteerJoint.UV = 0f;
            SteerJoint.Uu = 0f;
            airJoint = new Dynamics.Motor();
            airJoint.UT = ((object)body as Physics.DynamicBody).aty;
            airJoint.Ut = global::App.Configuration.MotorPreset.vj;
            airJoint.UU = false;
            airJoint.UV = 0f;
            airJoint.Uu = 0f;

            ((object)world as Physics.ConstraintHost).b().A(this.SteerJoint);
            ((object)world as Physics.ConstraintHost).b().A(this.airJoint);
            ((object)world as Physics.ConstraintHost).b().A(this.yawJoint);

            return true;
        }

        /// <summary>
        /// Applies speed dependent drag to the body.
        /// </summary>
        private void ApplyDrag(float timeStep)
        {
            // Multiplies the drag coefficient by a small random factor every frame, so the
            // variation compounds over time.
            float jitter = 0.01f;
            float threshold = 0.1f;

            if (dragMode >= 2f)
            {
                jitter = 0.00001f;
                threshold = 0.001f;
            }

            float scale = 1f;

            if (sampler != null)
            {
                scale = 1f + ((float)sampler.a() - 0.5f) * 2f * jitter;
            }

            // The extra -0.0001 makes the coefficient shrink steadily in this mode.
            if (dragMode >= 2f)
            {
                scale -= 0.0001f;
            }

            dragCoefficient = dragCoefficient * scale;

            ClientUpdate.Vector3D bodyVelocity = Body.D();

            if (bodyVelocity.a(bodyVelocity) > threshold)
            {
                float speed = bodyVelocity.B();
                speed *= speed;

                float drag = 1f;

                // Mode 0 keeps drag 1, a force linear in velocity; modes 1 and 2 are quadratic,
                // with mode 2 at half strength.
                if (dragMode == 1f)
                {
                    drag = speed * 0.33f * 1.2f * dragCoefficient;
                }
                else if (dragMode >= 2f)
                {
                    drag = speed * 0.33f * 1.2f * dragCoefficient * 0.5f;
                }

                ClientUpdate.Vector3D force = -bodyVelocity * drag;
                this.Body.A(force);
            }
        }

        /// <summary>
        /// Drives the lean joint toward the target lean.
        /// </summary>
        private void UpdateLean(float timeStep)
        {
            leanAngle = this.ComputeLeanAngle();

            float turnLean = this.ComputeTurnLean();

            // Moves 10 % of the way to the turn lean each frame but never past it, and snaps to 0
            // once within 0.01 while going straight.
            targetLean += (turnLean - targetLean) * 0.1f;

            if (turnLean == 0f)
            {
                if (ClientUpdate.MathUtil.d(targetLean) < 0.01)
                {
                    targetLean = 0f;
                }
            }
            else if (turnLean < 0f)
            {
                targetLean = ClientUpdate.MathUtil.b(targetLean, turnLean);
            }
            else if (turnLean > 0f)
            {
                targetLean = ClientUpdate.MathUtil.C(targetLean, turnLean);
            }

            float rate = this.ComputeLeanRate(timeStep);
            float difference = rate - leanRate;
            float boost = 1f;
            float step = difference * 0.05f;

            // When the rate changes sign the smoothing step is tripled so the lean reverses
            // faster.
            if (rate >= 0 && leanRate < 0 || rate <= 0 && leanRate > 0)
            {
                boost = 3f;
            }

            leanRate += step * boost;

            // The smoothed rate is never allowed past the target rate in its own direction.
            if (rate < 0f)
            {
                leanRate = ClientUpdate.MathUtil.b(rate, leanRate);
            }

            if (rate > 0f)
            {
                leanRate = ClientUpdate.MathUtil.C(rate, leanRate);
            }

            // The joint is driven at the unsmoothed rate; leanRate is only kept as internal state.
            this.SteerJoint.Uu = 10000f;
            this.SteerJoint.Ut = global::Physics.BodyFactory.A(global::ClientUpdate.Vector3D.agO * -1f);
            this.SteerJoint.UU = false;
            this.SteerJoint.UV = rate;
        }

        /// <summary>
        /// Pitch correction while all wheels are off the ground.
        /// </summary>
        private void UpdateAirControl(float timeStep)
        {
            if (this.AllWheelsAirborne())
            {
                ClientUpdate.Vector3D side = this.BodyFrame.A(0);
                side.agM = 0f;
                side.B();

                float pitchRate = 0f;
                ClientUpdate.Vector3D up = global::ClientUpdate.Vector3D.agR;
                float pitch = this.BodyFrame.A(2).a(up);
                float pitchAngle = ClientUpdate.MathUtil.B(pitch);

                // MathUtil.B of the dot product with world up is taken as an angle; correction
                // applies only when it exceeds 1 in magnitude.
                if (ClientUpdate.MathUtil.d(pitchAngle) > 1f)
                {
                    pitchRate = pitchAngle / timeStep * DampingFactor;
                }

                this.airJoint.Ut = global::Physics.BodyFactory.A(side);
                this.airJoint.UU = true;
                this.airJoint.Uu = 3000;
                this.airJoint.UV = pitchRate;
            }
            else
            {
                // On the ground the air joint gets no force, leaving it inert.
                this.airJoint.Uu = 0f;
            }
        }

        /// <summary>
        /// Drives the yaw joint from the directional input.
        /// </summary>
        private void UpdateYawControl()
        {
            int groundedCount = 0;

            for (int i = 0; i < 2; i++)
            {
                if (this.wheels[i].IsGrounded())
                {
                    groundedCount++;
                }
            }

            if (groundedCount >= 1)
            {
                // With no directional input the yaw joint holds a zero rate with a small force,
                // damping any spin.
                if (this.BrakeInput == 0f)
                {
                    this.yawJoint.UV = 0f;
                    this.yawJoint.Uu = 200f;
                }
                else
                {
                    float yawRate = this.ComputeYawRate() * (DampingFactor + 1f * HandlingFactor);
                    float scale = 1f;
                    float speed = this.ForwardSpeedKmh();

                    if (speed > 60f)
                    {
                        // Above 60 km/h extra yaw is added: at 120 km/h 60/60 = 1 times (0.6 + 0.6
                        // * handling), falling as speed rises.
                        float extra = ClientUpdate.MathUtil.A(60f / (speed - 60f), 0f, 1f);

                        extra *= 0.6f + 0.6f * HandlingFactor;
                        scale += extra;
                    }

                    this.yawJoint.UV = yawRate * scale;
                    this.yawJoint.Uu = 3000f;
                }
            }
            else if (this.BrakeInput == 0f)
            {
                this.yawJoint.UV = 0f;
                this.yawJoint.Uu = 100f;
            }
            else
            {
                float airYawRate = 0.34906584f;
                float maxForce = YawJointMaxForce;
                // At or below 90 km/h air yaw gets full force; faster, it is reduced in
                // proportion. At zero or negative speed the division gives infinity or a negative
                // value, which the clamp limits to 1 or 0.
                float forceScale = SteerSpeedReference / this.ForwardSpeedKmh();

                forceScale = ClientUpdate.MathUtil.A(forceScale, 0f, 1f);
                this.yawJoint.UV = airYawRate * this.BrakeInput;
                this.yawJoint.Uu = maxForce * forceScale;
            }
        }

        /// <summary>
        /// Applies the handbrake and throttle forces while both wheels are grounded.
        /// </summary>
        private void ApplyDrive(float timeStep)
        {
            Wheel front = this.wheels[0];
            Wheel rear = this.wheels[1];

            this.applyUprightTorque = true;

            if (rear.IsGrounded() && front.IsGrounded())
            {
                float speed = this.ForwardSpeedKmh();

                if (this.HandbrakeInput > 0f)
                {
                    float strength = 3f + 6f * SteerInput;
                    // Scaled by the y component of the body's up, so the push weakens as the body
                    // tilts.
                    float upAlignment = this.BodyFrame.A(1).A(1);
                    float impulse = strength * upAlignment;

                    float fadeSpeed = 100f + 40f * SteerInput;
                    // Fades linearly to zero at 100 + 40 * SteerInput km/h; at SteerInput 0.5 it
                    // is 120 km/h.
                    float fade = 1f - speed / fadeSpeed;

                    if (fade < 0f)
                    {
                        fade = 0f;
                    }

                    impulse *= fade;
                    // Dividing by the time step turns the impulse into a force for this frame.
                    this.Body.A(this.BodyFrame.A(2) * (impulse / timeStep));
                }
                else if (this.ThrottleInput > 0f)
                {
                    float forwardSpeed = this.ForwardVelocity().b();
                    float momentum = forwardSpeed * this.Body.b();
                    // Force scale rises with speed and is capped at 1: 0 km/h gives 0.5 and 40
                    // km/h or more gives 1, so up to 1000.
                    float scale = (speed / 40f + 1f) / 2f;

                    scale = ClientUpdate.MathUtil.C(scale, 1f);

                    float force = 1000f * scale;

                    // The force is capped by current forward momentum, so it can only stop the
                    // body, not push it backward.
                    if (momentum < force)
                    {
                        force = momentum;
                        this.applyUprightTorque = false;
                    }

                    ClientUpdate.Vector3D forward = this.BodyFrame.A(2);
                    // The sign opposes the current forward velocity, so this force brakes along
                    // the forward axis.
                    float direction = -forward.a(this.ForwardVelocity());

                    if (direction > 0f)
                    {
                        direction = 1f;
                    }
                    else if (direction < 0f)
                    {
                        direction = -1f;
                    }

                    ClientUpdate.Vector3D driveForce = forward * force * direction;

                    this.Body.A(driveForce);
                }
            }

            // Runs every frame, even when airborne, so the front wheel value stays current.
            this.UpdateSteerInput();
        }

        /// <summary>
        /// Applies the torque that keeps the vehicle upright over its grounded wheels.
        /// </summary>
        private void ApplyUprightTorque()
        {
            ClientUpdate.Vector3D axis = global::ClientUpdate.Vector3D.agr;
            int groundedCount = 0;

            for (int i = 0; i < 2; i++)
            {
                Wheel wheel = this.wheels[i];

                if (wheel.IsGrounded())
                {
                    axis += wheel.LongitudinalAxis;
                    groundedCount++;
                }
            }

            if (groundedCount > 0)
            {
                axis.B();

                // Torque around the grounded wheels' mean axis grows with pitch and with 1.5 times
                // the body weight.
                float pitch = -this.BodyFrame.A(2).a(global::ClientUpdate.Vector3D.agR);
                float mass = this.Body.b() * 1.5f;
                float weight = mass * 9.81f;
                ClientUpdate.Vector3D torque = axis * pitch * weight;

                this.Body.A(torque);
            }
        }

        /// <summary>
        /// Cancels sideways sliding up to the available friction.
        /// </summary>
        private void ApplyLateralFriction(float timeStep, float weight)
        {
            if (!this.wheels[0].IsGrounded() || !this.wheels[1].IsGrounded())
            {
                return;
            }

            ClientUpdate.FrameBasis basis = this.BasisWithUp(global::ClientUpdate.Vector3D.agR);
            ClientUpdate.Vector3D side = basis.A(0);
            float sideSpeed = side.a(this.Body.D());
            ClientUpdate.Vector3D sideVelocity = side * sideSpeed;

            if (sideVelocity.a(sideVelocity) < 0.0006f)
            {
                return;
            }

            float speed = sideVelocity.B();

            // Force needed to cancel the sideways speed in one step: speed * mass / dt.
            float required = speed * this.Body.b() / timeStep;
            // 98.1 is ten times g; friction strength is that times 0.25 + 0.5 * brakeStrength,
            // e.g. 73.6 at strength 1.
            float friction = 98.100006f * (0.25f + 0.5f * brakeStrength);
            float scale = weight * this.frictionScale;
            float available = this.Body.b() * friction * scale;

            if (required > available)
            {
                float ratio = available / required;

                // The counter force is capped at what the friction allows, so faster slides only
                // partly stop.
                required *= ratio;
            }

            ClientUpdate.Vector3D force = -sideVelocity * required;

            this.Body.A(force);
        }

        /// <summary>
        /// Derives the front wheel value from the directional input.
        /// </summary>
        private void UpdateSteerInput()
        {
            float input = this.BrakeInput;
            float reference = SteerSpeedReference;

            float factor = 0.25f;
            float speed = this.ForwardSpeed();
            float speedSquared = speed * speed;
            float limit = reference * factor;

            // Squared speed has a floor of 27 (1.2 * 90 * 0.25), which keeps the ratio below 1 and
            // avoids dividing by zero at rest.
            speedSquared = ClientUpdate.MathUtil.b(speedSquared, limit * 1.2f);

            float angle = ClientUpdate.MathUtil.g(limit / speedSquared);

            if (this.AllWheelsAirborne())
            {
                input = 0f;
                angle = 0f;
            }

            if (this.HandbrakeInput == 0f)
            {
                angle *= 1.15f;
            }

            // Capped at 20 degrees (0.349 rad).
            angle = ClientUpdate.MathUtil.C(angle, 0.34906584f);

            float scale = 5f;
            float scaledAngle = angle / 100f * scale;

            scaledAngle *= DampingFactor + 1f * HandlingFactor;

            // The wheel value is 0.15 times the directional input, so ±0.15 or 0.
            float wheelValue = 0.15f * input;
            this.SetThrottleValue(wheelValue);

            // Moving further from zero is eased at 1 % per frame, while moving back toward or
            // through zero is applied at once.
            if (smoothedThrottle <= 0 && ThrottleValue() < smoothedThrottle || smoothedThrottle >= 0 && ThrottleValue() > smoothedThrottle)
            {
                smoothedThrottle = smoothedThrottle * 0.99f + ThrottleValue() * 0.01f;
            }
            else
            {
                smoothedThrottle = ThrottleValue();
            }

            Wheel front = wheels[0];
            front.RollAngle = ThrottleValue();
        }
    }
}
