// Stand-in for the Unity engine's physics components: Collider (ray cast against its bounds), BoxCollider, MeshCollider, Rigidbody, PhysicMaterial (state only, no simulation).
using System;

namespace UnityEngine {
    public class PhysicMaterial : Object {
        public float staticFriction { get; set; }
        public float dynamicFriction { get; set; }
        public float bounciness { get; set; }

        public PhysicMaterial() {
            staticFriction = 0.6f;
            dynamicFriction = 0.6f;
        }

        public PhysicMaterial(string name) : this() {
            this.name = name;
        }
    }

    public class Collider : Component {
        public bool enabled { get; set; }
        public PhysicMaterial sharedMaterial { get; set; }

        public Collider() {
            enabled = true;
        }

        /// The collider's box in its own space; a bare collider is a point.
        internal virtual void GetLocalBox(out Vector3 min, out Vector3 max) {
            min = Vector3.zero;
            max = Vector3.zero;
        }

        /// Casts the ray against the collider's world bounds.
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float distance) {
            // The test uses the axis-aligned world box around the local box, so a rotated box or a
            // mesh collider is hit anywhere inside that enclosing box, while Unity tests the
            // collider's real shape.
            hitInfo = new RaycastHit();
            if (!enabled) {
                return false;
            }
            Vector3 localMin;
            Vector3 localMax;
            GetLocalBox(out localMin, out localMax);
            Vector3 min;
            Vector3 max;
            WorldBoundsHelper.WorldBox(transform, localMin, localMax, out min, out max);
            float[] o = { ray.origin.x, ray.origin.y, ray.origin.z };
            float[] d = { ray.direction.x, ray.direction.y, ray.direction.z };
            float[] lo = { min.x, min.y, min.z };
            float[] hi = { max.x, max.y, max.z };
            float tNear = 0f;
            float tFar = distance;
            for (int axis = 0; axis < 3; axis++) {
                if (Math.Abs(d[axis]) < 1e-8f) {
                    if (o[axis] < lo[axis] || o[axis] > hi[axis]) {
                        return false;
                    }
                    continue;
                }
                float t1 = (lo[axis] - o[axis]) / d[axis];
                float t2 = (hi[axis] - o[axis]) / d[axis];
                tNear = Math.Max(tNear, Math.Min(t1, t2));
                tFar = Math.Min(tFar, Math.Max(t1, t2));
                if (tNear > tFar) {
                    return false;
                }
            }
            // Only point and distance are filled in here, while Unity also sets normal, collider
            // and transform.
            hitInfo.point = ray.origin + ray.direction * tNear;
            hitInfo.distance = tNear;
            return true;
        }
    }

    public class BoxCollider : Collider {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; }

        public BoxCollider() {
            size = Vector3.one;
        }

        internal override void GetLocalBox(out Vector3 min, out Vector3 max) {
            min = center - size * 0.5f;
            max = center + size * 0.5f;
        }
    }

    public class MeshCollider : Collider {
        public Mesh sharedMesh { get; set; }

        internal override void GetLocalBox(out Vector3 min, out Vector3 max) {
            if (sharedMesh == null) {
                base.GetLocalBox(out min, out max);
                return;
            }
            sharedMesh.GetLocalBounds(out min, out max);
        }
    }

    public class Rigidbody : Component {
        public Vector3 velocity { get; set; }
        public float mass { get; set; }
        public bool useGravity { get; set; }
        public bool isKinematic { get; set; }
        public bool detectCollisions { get; set; }
        public bool freezeRotation { get; set; }

        public Rigidbody() {
            mass = 1f;
            useGravity = true;
            detectCollisions = true;
        }
    }
}
