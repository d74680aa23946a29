// Stands in for the physics engine's surface material (what a contact or ray hit reports about the surface).
namespace Physics {
    public class ContactInfo {
        /// <summary>The material's number, as given to the constructor.</summary>
        public int aUe;

        public float Friction;

        public float Restitution;

        public ContactInfo(int id, float friction) {
            aUe = id;
            Friction = friction;
        }
    }
}
