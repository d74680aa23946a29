// Stands in for the physics engine's base of objects that own a moving body.
using ClientUpdate;

namespace Physics {
    public abstract class DynamicEntity {
        public abstract Vector3D GetPosition();
    }
}
