// Stands in for the physics engine's conversions into its own vector type.
using App.Configuration;
using ClientUpdate;

namespace Physics {
    public static class BodyFactory {
        /// <summary>An axis for a joint or motor.</summary>
        public static MotorPreset A(Vector3D v) {
            return new MotorPreset(v.X, v.Y, v.Z);
        }

        /// <summary>An anchor point for a joint.</summary>
        public static MotorPreset createTransform(Vector3D point) {
            return new MotorPreset(point.X, point.Y, point.Z);
        }
    }
}
