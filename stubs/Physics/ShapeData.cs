// Stands in for the physics engine's stored shape record (a shape with its pose, mass and material).
using ClientUpdate;

namespace Physics {
    public class ShapeData {
        public CollisionShape Shape;

        public Vector3D Position;

        public CameraPose Orientation;

        /// <summary>Zero for a static shape.</summary>
        public float Mass;

        /// <summary>Index into the feature materials, -1 for none.</summary>
        public int MaterialIndex = -1;

        /// <summary>Id of the FrameScheduler that moves the shape, -1 for none.</summary>
        public int SchedulerId = -1;

        /// <summary>Missing position and orientation mean the origin and no rotation.</summary>
        public ShapeData(CollisionShape shape, Vector3D? position, CameraPose? orientation, Vector3D? inertia, float mass) {
            Shape = shape;
            Position = position ?? Vector3D.Zero;
            Orientation = orientation ?? default(CameraPose);
            Mass = mass;
        }
    }
}
