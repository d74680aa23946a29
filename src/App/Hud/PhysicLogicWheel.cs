/*
 * Simulates one vehicle wheel against the custom physics world: a raycast suspension, sideways
 * grip and wheel spin. Attach must come first, since it supplies the vehicle body and the world
 * and sets both offsets to full travel. Each step, ApplyWheelForces casts a ray down from above
 * the mount point, pushes the body up and records the hit in State. UpdateAxes, ComputeSpringForce
 * and UpdateRotation then read State to build contact axes, a lateral force and the spin angle.
 * WheelState holds the per-step contact data, and SurfaceContact is the contact material the ray
 * can report.
 */
using ClientUpdate;
using Physics;

namespace App.Hud
{
	public class Wheel
	{
		public float Damping;

		public float RollAngle;

		public float Compression;

		private float spinVelocity;

		public float AppliedForce;

		private PhysicsWorld world;

		private bool airborne;

		private float offset;

		private float previousOffset;

		public float PredictedOffset;

		private VehiclePhysics vehicle;

		public WheelState State = new WheelState();

		public float Stiffness = 0.5f;

		public Vector3D AnchorPoint = Vector3D.Zero;

		public Vector3D MountAxis = Vector3D.Up * 0.5f;

		/// <summary>
		/// Offset is zero at this suspension length, and UpdateRotation also uses it as the rolling
		/// radius.
		/// </summary>
		public float RestLength = 0.3545f;

		public float MaxForce = 15000f;

		public float Grip = 1f;

		public Vector3D LocalAxis = Vector3D.Zero;

		private Vector3D contactVelocity = Vector3D.Zero;

		private Vector3D lateralAxis = Vector3D.Zero;

		private Vector3D longitudinalAxis = Vector3D.Zero;

		private float maxTravel = 0.5f;

		private Vector3D lateralVelocity = Vector3D.Zero;

		private Vector3D longitudinalVelocity = Vector3D.Zero;

		public float SpinAngle { get; private set; }

		public float SlipRatio { get; private set; }

		public Vector3D LateralAxis
		{
			get { return lateralAxis; }
		}

		public Vector3D LongitudinalAxis
		{
			get { return longitudinalAxis; }
		}

		public Vector3D ContactForward
		{
			get { return contactVelocity; }
		}

		public bool Airborne
		{
			get { return airborne; }
		}

		public float Offset
		{
			get { return offset; }
		}

		public float MaxTravel
		{
			get { return maxTravel; }
		}

		/// <summary>
		/// The axes and velocities are filled only while grounded. The body velocity is sampled at
		/// the contact point that the last ApplyWheelForces stored in State.contactForwardDir, then
		/// split onto the longitudinal and lateral axes.
		/// </summary>
		public void UpdateAxes()
		{
			if (IsGrounded())
			{
				ProjectAxes(State.contactNormal, out longitudinalAxis, out lateralAxis);
				Vector3D pointVelocity = vehicle.Body.GetVelocityAtPoint(State.contactForwardDir);
				longitudinalVelocity = longitudinalAxis * longitudinalAxis.Dot(pointVelocity);
				lateralVelocity = lateralAxis * lateralAxis.Dot(pointVelocity);
				contactVelocity = pointVelocity;
			}
			else
			{
				longitudinalAxis = Vector3D.Zero;
				lateralAxis = Vector3D.Zero;
				longitudinalVelocity = Vector3D.Zero;
				lateralVelocity = Vector3D.Zero;
				contactVelocity = Vector3D.Zero;
			}
		}

		/// <summary>
		/// Builds a basis from the lateral axis, the given normal and the longitudinal axis, in
		/// that order, with both axes first projected onto the plane of that normal.
		/// </summary>
		public FrameBasis BuildFrame(Vector3D normal)
		{
			Vector3D longitudinal;
			Vector3D lateral;
			ProjectAxes(normal, out longitudinal, out lateral);
			return new FrameBasis(ref lateral, ref normal, ref longitudinal, false);
		}

		/// <summary>
		/// Despite the name, this returns the sideways grip force; false and a zero force when the
		/// wheel is off the ground. SlipRatio is 0 unless the force exceeds the cap.
		/// </summary>
		public bool ComputeSpringForce(out Vector3D force, float deltaTime)
		{
			UpdateAxes();
			if (!IsGrounded())
			{
				SlipRatio = 0f;
				force = Vector3D.Zero;
				return false;
			}
			// The direction opposes the sideways slide. Example: with Stiffness 0.5 at 110 km/h
			// (about 30.6 m/s), speedRatio is 1 and sin of a quarter turn is 1, so gripFactor = 1
			// + 1.3·0.5 = 1.65.
			float lateralSpeed = lateralVelocity.Dot(lateralAxis);
			float direction = lateralSpeed < 0f ? 1f : -1f;
			float mass = vehicle.Body.GetMass();
			float gripFactor = 1f;
			float speedSquared = contactVelocity.Dot(contactVelocity);
			if (speedSquared > 0.001f)
			{
				float maxBoost = 1.3f * Stiffness;
				float speed = MathUtil.Sqrt(speedSquared);
				float speedRatio = speed * 3.6f / 110f;
				speedRatio = MathUtil.Clamp(speedRatio, 0f, 1f);
				speedRatio = maxBoost * MathUtil.Sin(1.5707964f * speedRatio);
				gripFactor += speedRatio;
			}
			// The force grows with the square of the lateral speed, times mass. With Grip 1 and
			// Stiffness 0.5 the limit is 25000·1.1 = 27500, and the 0.7 floor keeps it at 17500 or
			// more. A magnitude of 55000 then gives SlipRatio 1 − 27500/55000 = 0.5.
			float lateralSquared = lateralSpeed * lateralSpeed;
			float magnitude = lateralSquared * mass * gripFactor;
			float gripLimit = Grip * (0.8f + 0.6f * Stiffness);
			gripLimit = MathUtil.Max(0.7f, gripLimit);
			float maxLateralForce = 25000f * gripLimit;
			SlipRatio = 0f;
			if (maxLateralForce < magnitude)
			{
				float ratio = maxLateralForce / magnitude;
				SlipRatio = 1f - ratio;
			}
			force = lateralAxis * (magnitude * direction);
			return true;
		}

		public void Detach()
		{
			vehicle = null;
		}

		/// <summary>
		/// The ray starts rayLength above the mount point and ends at it, so hit.Fraction 0 is the
		/// top of the ray and 1 is the mount point.
		/// </summary>
		public bool ApplyWheelForces(float deltaTime)
		{
			float rayLength = maxTravel + RestLength;
			Vector3D origin = vehicle.BodyPosition + vehicle.BodyRotation * LocalAxis;
			Vector3D up = Vector3D.Up;
			Vector3D start = origin + up * rayLength;
			airborne = false;
			RayHit hit;
			bool hasHit = world.Raycast(out hit, start, start + up * -rayLength, true);
			if (hasHit)
			{
				// A downward normal is flipped, so the alignment factor below stays positive
				// whichever side the ray hit.
				if (hit.Normal.Y < 0f)
				{
					hit.Normal = -hit.Normal;
				}
				float springForce = 6000f;
				float damperForce = 750f;
				// Example with maxTravel 0.5 and RestLength 0.3545: rayLength is 0.8545, and a hit
				// at fraction 0.5 gives offset 0.0727. That is under 0.2, so the spring is boosted
				// by 1 + 0.1273^4·100 ≈ 1.026. compressionRatio 1 − 0.0727/0.5 ≈ 0.855 then gives
				// about 5260 before damping.
				offset = rayLength * hit.Fraction - RestLength;
				offset = MathUtil.Max(0f, offset);
				if (offset <= 0.2f)
				{
					airborne = offset <= -0.25f;
					float boost = 1f + MathUtil.Pow(0.2f - offset, 4f) * 100f;
					springForce *= boost;
				}
				float compressionRatio = 1f - offset / maxTravel;
				float force = compressionRatio * springForce;
				// Damping is positive while offset shrinks between steps, which adds to the push.
				// deltaTime must be nonzero.
				float damping = (previousOffset - offset) / deltaTime * damperForce;
				force += damping;
				previousOffset = offset;
				// Scaling by the normal's up component weakens the push on slopes, and the clamp
				// stops the suspension from pulling the body down.
				float alignment = hit.Normal.Dot(up);
				force *= alignment;
				force = MathUtil.Max(0f, force);
				PhysicsBody body = vehicle.Body;
				body.AddForceAtPoint(origin, up * force);
				AppliedForce = force;
				// slipSpeed takes the hit fraction, forceMagnitude takes the ray length past the
				// hit scaled by alignment, and contactForwardDir takes the hit point. The surface
				// values are zero when the material is not a SurfaceContact.
				float contactForce = rayLength * (1f - hit.Fraction) * alignment;
				SurfaceContact surface = hit.Material as SurfaceContact;
				State.InContact = true;
				State.slipSpeed = hit.Fraction;
				State.forceMagnitude = contactForce;
				State.contactForwardDir = hit.Point;
				State.contactNormal = hit.Normal;
				State.surfaceElasticity = surface != null ? surface.ReadFrictionScale() : 0f;
				State.frictionLimit = surface != null ? surface.SlipLimit : 0f;
				State.surface = surface;
			}
			else
			{
				State.InContact = false;
				// With no hit, both offsets reset to full travel, so the next contact starts
				// without a damping jump.
				previousOffset = maxTravel;
				offset = maxTravel;
				AppliedForce = 0f;
				State.surface = null;
			}
			return State.InContact;
		}

		/// <summary>
		/// Outside contact the prediction is full travel, and a missed ray keeps the current
		/// offset. Unlike offset, a value from a hit is not clamped at zero.
		/// </summary>
		public void UpdatePredictedOffset(float deltaTime, Vector3D origin, Vector3D direction, float length)
		{
			if (!State.InContact)
			{
				PredictedOffset = maxTravel;
				return;
			}
			RayHit hit;
			bool hasHit = world.Raycast(out hit, origin, direction * length + origin, true);
			if (hasHit)
			{
				PredictedOffset = length * hit.Fraction - RestLength;
			}
			else
			{
				PredictedOffset = offset;
			}
		}

		public bool IsGrounded()
		{
			return State.InContact;
		}

		public void Attach(VehiclePhysics owner, PhysicsWorld physicsWorld)
		{
			vehicle = owner;
			world = physicsWorld;
			previousOffset = maxTravel;
			offset = maxTravel;
		}

		public void SetMaxTravel(float travel)
		{
			maxTravel = travel;
		}

		/// <summary>
		/// On the ground the spin follows rolling without slip, which is longitudinal speed divided
		/// by RestLength. In the air it decays by 30% of itself per second. The angle is then kept
		/// within ±2π.
		/// </summary>
		public void UpdateRotation(float deltaTime)
		{
			if (IsGrounded())
			{
				float speed = longitudinalVelocity.Dot(longitudinalAxis);
				spinVelocity = speed / RestLength;
			}
			else
			{
				spinVelocity -= spinVelocity * 0.3f * deltaTime;
			}
			SpinAngle = SpinAngle + spinVelocity * deltaTime;
			while (SpinAngle > 6.2831855f)
			{
				SpinAngle = SpinAngle - 6.2831855f;
			}
			while (SpinAngle < -6.2831855f)
			{
				SpinAngle = SpinAngle + 6.2831855f;
			}
		}

		/// <summary>
		/// Takes the side and forward columns of the steered body frame, removes their components
		/// along the normal and normalizes them, which gives axes lying in the contact plane.
		/// </summary>
		private void ProjectAxes(Vector3D normal, out Vector3D longitudinal, out Vector3D lateral)
		{
			FrameBasis frame = RollFrame(RollAngle);
			Vector3D forward = frame.GetColumn(2);
			Vector3D side = frame.GetColumn(0);
			float projection = normal.Dot(side);
			Vector3D projectedSide = side + normal * -projection;
			projectedSide.Normalize();
			projection = normal.Dot(forward);
			Vector3D projectedForward = forward + normal * -projection;
			projectedForward.Normalize();
			longitudinal = projectedForward;
			lateral = projectedSide;
		}

		/// <summary>
		/// Rotates the body frame about world up by the given angle, applied as bodyFrame * roll.
		/// </summary>
		private FrameBasis RollFrame(float angle)
		{
			FrameBasis bodyFrame = vehicle.BodyFrame;
			FrameBasis roll = FrameBasis.FromAxisAngle(Vector3D.Up, angle);
			FrameBasis result = bodyFrame * roll;
			return result;
		}
	}

	/// <summary>
	/// Per-step contact record written by ApplyWheelForces; IsGrounded reports InContact.
	/// </summary>
	public class WheelState
	{
		public bool InContact;

		public float slipSpeed;

		public float forceMagnitude;

		public Vector3D contactNormal;

		public Vector3D contactForwardDir;

		public float frictionLimit;

		public float surfaceElasticity;

		public SurfaceContact surface;
	}

	/// <summary>
	/// Contact material the wheel ray can report. SlipLimit feeds State.frictionLimit, and
	/// FrictionScale is read into State.surfaceElasticity.
	/// </summary>
	public class SurfaceContact : ContactInfo
	{
		public float SlipLimit;

		public float FrictionScale = 1f;

		public SurfaceContact(int id, float value) : base(id, value)
		{
		}

		/// <summary>
		/// Returns the inherited Restitution.
		/// </summary>
		public float Elasticity()
		{
			return Restitution;
		}

		public float ReadFrictionScale()
		{
			return FrictionScale;
		}
	}
}
