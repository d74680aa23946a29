// Stands in for the physics engine's joint holding two bodies together at an anchor point.
using App.Configuration;
using ClientUpdate;

namespace Physics {
    public class BodyPairConstraint {
        private readonly PhysicsBody first;

        private readonly PhysicsBody second;

        private readonly Vector3D firstAnchor;

        private readonly Vector3D secondAnchor;

        /// <summary>Joins the bodies at the world anchor point; the axis is the one the joint turns about.</summary>
        public BodyPairConstraint(PhysicsWorld world, PhysicsBody first, PhysicsBody second, MotorPreset anchor, MotorPreset axis) {
            this.first = first;
            this.second = second;
            firstAnchor = first.Frame.Rotation.Inverse() * (anchor.Value - first.Frame.Position);
            secondAnchor = second.Frame.Rotation.Inverse() * (anchor.Value - second.Frame.Position);
        }

        /// <summary>Moves the free body so both anchor points meet again.</summary>
        public void Update() {
            Vector3D a = first.Frame.Position + first.Frame.Rotation * firstAnchor;
            Vector3D b = second.Frame.Position + second.Frame.Rotation * secondAnchor;
            if (!second.IsStatic) {
                second.Frame.Position += a - b;
            } else if (!first.IsStatic) {
                first.Frame.Position += b - a;
            }
        }
    }
}
