// Stands in for UnityEngine.Gizmos: editor scene-view drawing, which the player never shows; colour and matrix are kept as state.
namespace UnityEngine {
    public static class Gizmos {
        public static Color color { get; set; } = Color.white;

        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        public static void DrawLine(Vector3 from, Vector3 to) {
        }

        public static void DrawRay(Vector3 from, Vector3 direction) {
        }

        public static void DrawCube(Vector3 center, Vector3 size) {
        }

        public static void DrawSphere(Vector3 center, float radius) {
        }
    }
}
