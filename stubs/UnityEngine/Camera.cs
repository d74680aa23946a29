// Stand-in for the Unity engine's UnityEngine.Camera: projection settings and the viewport/screen maths (nothing is rendered).
using System;

namespace UnityEngine {
    public class Camera : Behaviour {
        float m_Aspect = -1f;

        public float fieldOfView { get; set; }
        public float nearClipPlane { get; set; }
        public float farClipPlane { get; set; }
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; }

        public Camera() {
            fieldOfView = 60f;
            nearClipPlane = 0.3f;
            farClipPlane = 1000f;
            orthographicSize = 5f;
        }

        /// Width over height; the screen's unless set.
        public float aspect {
            get { return m_Aspect > 0f ? m_Aspect : (float)Screen.width / Screen.height; }
            set { m_Aspect = value; }
        }

        /// The first enabled camera tagged "MainCamera", else the first enabled camera.
        public static Camera main {
            get {
                Camera first = null;
                foreach (Camera camera in FindObjectsOfType<Camera>()) {
                    if (!camera.enabled || !camera.gameObject.activeInHierarchy) {
                        continue;
                    }
                    if (camera.tag == "MainCamera") {
                        return camera;
                    }
                    if (first == null) {
                        first = camera;
                    }
                }
                return first;
            }
        }

        /// Half the view's height at distance 1 (perspective) or in world units (orthographic).
        float HalfHeight(float depth) {
            if (orthographic) {
                return orthographicSize;
            }
            return depth * (float)Math.Tan(fieldOfView * 0.5f * Math.PI / 180.0);
        }

        /// Viewport coordinates (0..1 from the bottom-left) of a world point; z is its distance in front of the camera.
        public Vector3 WorldToViewportPoint(Vector3 position) {
            Vector3 local = IoMath.InverseRotate(transform.rotation, position - transform.position);
            float halfHeight = HalfHeight(local.z);
            float halfWidth = halfHeight * aspect;
            if (halfHeight == 0f) {
                return new Vector3(0.5f, 0.5f, local.z);
            }
            return new Vector3(0.5f + local.x / (2f * halfWidth), 0.5f + local.y / (2f * halfHeight), local.z);
        }

        /// The ray from the camera through a screen point (pixels from the bottom-left), starting on the near plane.
        public Ray ScreenPointToRay(Vector3 position) {
            float vx = position.x / Screen.width - 0.5f;
            float vy = position.y / Screen.height - 0.5f;
            Quaternion rotation = transform.rotation;
            if (orthographic) {
                Vector3 offset = new Vector3(vx * 2f * orthographicSize * aspect, vy * 2f * orthographicSize, nearClipPlane);
                return new Ray(transform.position + IoMath.Rotate(rotation, offset), IoMath.Rotate(rotation, new Vector3(0f, 0f, 1f)));
            }
            float halfHeight = HalfHeight(1f);
            Vector3 direction = new Vector3(vx * 2f * halfHeight * aspect, vy * 2f * halfHeight, 1f);
            Vector3 origin = transform.position + IoMath.Rotate(rotation, direction * nearClipPlane);
            return new Ray(origin, IoMath.Rotate(rotation, direction));
        }
    }

    /// Vector maths the stand-in's components share.
    internal static class IoMath {
        /// q * v for a unit quaternion.
        internal static Vector3 Rotate(Quaternion q, Vector3 v) {
            // t = 2 (q.xyz x v); v' = v + w t + q.xyz x t
            float tx = 2f * (q.y * v.z - q.z * v.y);
            float ty = 2f * (q.z * v.x - q.x * v.z);
            float tz = 2f * (q.x * v.y - q.y * v.x);
            return new Vector3(
                v.x + q.w * tx + (q.y * tz - q.z * ty),
                v.y + q.w * ty + (q.z * tx - q.x * tz),
                v.z + q.w * tz + (q.x * ty - q.y * tx));
        }

        internal static Vector3 InverseRotate(Quaternion q, Vector3 v) {
            return Rotate(new Quaternion(-q.x, -q.y, -q.z, q.w), v);
        }

        /// The matrix applied to a point (affine part).
        internal static Vector3 MultiplyPoint(Matrix4x4 m, Vector3 v) {
            return new Vector3(
                m.m00 * v.x + m.m01 * v.y + m.m02 * v.z + m.m03,
                m.m10 * v.x + m.m11 * v.y + m.m12 * v.z + m.m13,
                m.m20 * v.x + m.m21 * v.y + m.m22 * v.z + m.m23);
        }
    }
}
