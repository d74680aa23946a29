// Stands in for the physics engine's body pose (reached as PhysicsBody.Frame, Transform, shapeOffset and aUH).
using ClientUpdate;

namespace Physics {
    /// <summary>
    /// Where a body is and how it is turned, plus the pose before the last world step for
    /// blending drawn poses between steps.
    /// </summary>
    public class BodyTransform {
        internal Vector3D Position;

        internal CameraPose Rotation = new CameraPose(0f, 0f, 0f, 1f);

        internal Vector3D PreviousPosition;

        internal CameraPose PreviousRotation = new CameraPose(0f, 0f, 0f, 1f);

        public void SetPose(Vector3D position, CameraPose rotation) {
            Position = position;
            Rotation = rotation.Normalized();
        }

        public void a(Vector3D position, CameraPose rotation) {
            SetPose(position, rotation);
        }

        public void set(Vector3D position, CameraPose rotation) {
            SetPose(position, rotation);
        }

        public void SetPosition(Vector3D position) {
            Position = position;
        }

        public void SetOrientation(CameraPose rotation) {
            Rotation = rotation.Normalized();
        }

        public void addPosition(Vector3D offset) {
            Position += offset;
        }

        public Vector3D GetPosition() {
            return Position;
        }

        public Vector3D b() {
            return Position;
        }

        public Vector3D getPosition() {
            return Position;
        }

        public CameraPose GetRotation() {
            return Rotation;
        }

        public CameraPose C() {
            return Rotation;
        }

        public CameraPose getRotation() {
            return Rotation;
        }

        /// <summary>The pose blended from before the last step (t = 0) to now (t = 1).</summary>
        public void getInterpolated(out Vector3D position, out CameraPose rotation, float t) {
            position = Vector3D.Lerp(PreviousPosition, Position, t);
            rotation = CameraPose.Slerp(PreviousRotation, Rotation, t);
        }

        internal void Remember() {
            PreviousPosition = Position;
            PreviousRotation = Rotation;
        }
    }
}
