// Stands in for the physics engine's own vector type for joint axes and anchors (namespace App.Configuration as its callers name it).
using ClientUpdate;

namespace App.Configuration {
    public class MotorPreset {
        internal readonly Vector3D Value;

        public MotorPreset(float x, float y, float z) {
            Value = new Vector3D(x, y, z);
        }

        /// <summary>The up axis (0, 1, 0).</summary>
        public static MotorPreset vk { get { return new MotorPreset(0f, 1f, 0f); } }

        /// <summary>The side axis (1, 0, 0).</summary>
        public static MotorPreset vj { get { return new MotorPreset(1f, 0f, 0f); } }
    }
}
