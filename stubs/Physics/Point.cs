// Stands in for the physics engine's Dynamics.Point (only named by the game's callback signatures).
namespace Dynamics {
    public class Point {
    }
}
