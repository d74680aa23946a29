// Stands in for the physics engine's user tag on a body.
namespace Physics {
    public class BodyTag {
        public object Owner;
    }
}
