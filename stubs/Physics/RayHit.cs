// Stands in for the physics engine's ray cast result.
using ClientUpdate;

namespace Physics {
    public struct RayHit {
        public Vector3D Point;

        public Vector3D Normal;

        /// <summary>Where along the ray the hit lies, 0 at its start and 1 at its end.</summary>
        public float Fraction;

        public PhysicsBody Body;

        /// <summary>The material of the body hit.</summary>
        public ContactInfo Info;

        public ContactInfo Material { get { return Info; } }

        public ContactInfo aUR { get { return Info; } }

        public Vector3D aUs { get { return Point; } set { Point = value; } }

        public Vector3D aUr { get { return Normal; } set { Normal = value; } }
    }
}
