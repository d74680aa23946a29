// Stands in for the physics engine's contact between a body and another body.
using ClientUpdate;

namespace Physics {
    public class BodyContact {
        /// <summary>Points from the other body towards the tested body.</summary>
        public Vector3D Normal;

        public Vector3D Point;

        /// <summary>How far the bodies overlap along Normal.</summary>
        public float Depth;

        /// <summary>The other body's material.</summary>
        public ContactInfo Info;

        /// <summary>The other body.</summary>
        public PhysicsBody Body;
    }
}
