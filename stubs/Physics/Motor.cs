// Stands in for the physics engine's angular motor: drives a body's spin about an axis towards a rate.
using App.Configuration;
using Physics;

namespace Dynamics {
    public class Motor {
        /// <summary>The driven body.</summary>
        public PhysicsBody UT;

        /// <summary>The axis.</summary>
        public MotorPreset Ut;

        /// <summary>True: the axis is in world space; false: in the body's own frame.</summary>
        public bool UU;

        /// <summary>The target spin rate about the axis, radians per second.</summary>
        public float UV;

        /// <summary>The largest torque the motor may apply.</summary>
        public float Uu;
    }
}
