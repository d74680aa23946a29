// Stands in for the physics engine's world with its joints and motors.
using System.Collections.Generic;
using ClientUpdate;
using Dynamics;

namespace Physics {
    public class ConstraintHost : PhysicsWorld {
        private readonly List<Motor> motors = new List<Motor>();

        /// <summary>A world stepping ticksPerSecond times per simulated second.</summary>
        public ConstraintHost(float ticksPerSecond) : base(ticksPerSecond) {
        }

        /// <summary>The world's constraint set, to which motors are added with A.</summary>
        public ConstraintHost b() {
            return this;
        }

        public void A(Motor motor) {
            if (!motors.Contains(motor)) {
                motors.Add(motor);
            }
        }

        /// <summary>Each motor turns its body's spin about the axis towards the rate, within its torque.</summary>
        protected override void ApplyMotors(float dt) {
            foreach (Motor motor in motors) {
                PhysicsBody body = motor.UT;
                if (body == null || motor.Ut == null || body.IsStatic || !body.Enabled) {
                    continue;
                }
                Vector3D axis = motor.UU ? motor.Ut.Value : body.Frame.Rotation * motor.Ut.Value;
                if (axis.B() == 0f) {
                    continue;
                }
                float change = motor.UV - body.AngularVelocity.Dot(axis);
                float limit = motor.Uu * body.InverseInertiaAbout(axis) * dt;
                if (change > limit) {
                    change = limit;
                } else if (change < -limit) {
                    change = -limit;
                }
                body.AngularVelocity += axis * change;
            }
        }
    }
}
