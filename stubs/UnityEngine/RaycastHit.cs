// Stand-in for the Unity engine's UnityEngine.RaycastHit (what a ray cast hit; filled in by whoever casts).
namespace UnityEngine {
    public struct RaycastHit {
        public Vector3 point { get; set; }
        public float distance { get; set; }
        public Vector3 normal { get; set; }
        public Collider collider { get; set; }
        public Transform transform { get; set; }
    }
}
