// Stands in for the physics engine's rotation type, a unit quaternion (namespace ClientUpdate as its callers name it).
using UnityEngine;

namespace ClientUpdate {
    /// <summary>
    /// A rotation as a quaternion. The all-zero default value counts as no rotation.
    /// </summary>
    public struct CameraPose {
        public float X;
        public float Y;
        public float Z;
        public float W;

        public CameraPose(float x, float y, float z, float w) {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }

        public CameraPose(Quaternion q) : this(q.x, q.y, q.z, q.w) {
        }

        /// <summary>This rotation, with the zero default read as identity.</summary>
        private CameraPose Unit {
            get {
                if (X == 0f && Y == 0f && Z == 0f && W == 0f) {
                    return new CameraPose(0f, 0f, 0f, 1f);
                }
                return this;
            }
        }

        /// <summary>The rotation whose axes are the basis columns.</summary>
        public static CameraPose FromBasis(FrameBasis m) {
            float m00 = m.M11, m01 = m.M12, m02 = m.M13;
            float m10 = m.M21, m11 = m.M22, m12 = m.M23;
            float m20 = m.M31, m21 = m.M32, m22 = m.M33;
            float trace = m00 + m11 + m22;
            CameraPose q;
            if (trace > 0f) {
                float s = (float)System.Math.Sqrt(trace + 1f) * 2f;
                q = new CameraPose((m21 - m12) / s, (m02 - m20) / s, (m10 - m01) / s, 0.25f * s);
            } else if (m00 > m11 && m00 > m22) {
                float s = (float)System.Math.Sqrt(1f + m00 - m11 - m22) * 2f;
                q = new CameraPose(0.25f * s, (m01 + m10) / s, (m02 + m20) / s, (m21 - m12) / s);
            } else if (m11 > m22) {
                float s = (float)System.Math.Sqrt(1f + m11 - m00 - m22) * 2f;
                q = new CameraPose((m01 + m10) / s, 0.25f * s, (m12 + m21) / s, (m02 - m20) / s);
            } else {
                float s = (float)System.Math.Sqrt(1f + m22 - m00 - m11) * 2f;
                q = new CameraPose((m02 + m20) / s, (m12 + m21) / s, 0.25f * s, (m10 - m01) / s);
            }
            return q.Normalized();
        }

        public static CameraPose A(FrameBasis m) {
            return FromBasis(m);
        }

        internal CameraPose Normalized() {
            CameraPose q = Unit;
            float length = (float)System.Math.Sqrt(q.X * q.X + q.Y * q.Y + q.Z * q.Z + q.W * q.W);
            return new CameraPose(q.X / length, q.Y / length, q.Z / length, q.W / length);
        }

        internal CameraPose Inverse() {
            CameraPose q = Unit;
            return new CameraPose(-q.X, -q.Y, -q.Z, q.W);
        }

        /// <summary>Spherical blend from a to b.</summary>
        internal static CameraPose Slerp(CameraPose a, CameraPose b, float t) {
            a = a.Unit;
            b = b.Unit;
            float dot = a.X * b.X + a.Y * b.Y + a.Z * b.Z + a.W * b.W;
            if (dot < 0f) {
                b = new CameraPose(-b.X, -b.Y, -b.Z, -b.W);
                dot = -dot;
            }
            float wa = 1f - t;
            float wb = t;
            if (dot < 0.9995f) {
                float angle = (float)System.Math.Acos(dot);
                float sin = (float)System.Math.Sin(angle);
                wa = (float)System.Math.Sin((1f - t) * angle) / sin;
                wb = (float)System.Math.Sin(t * angle) / sin;
            }
            return new CameraPose(a.X * wa + b.X * wb, a.Y * wa + b.Y * wb, a.Z * wa + b.Z * wb, a.W * wa + b.W * wb).Normalized();
        }

        /// <summary>The forward axis (0, 0, 1) turned by this rotation.</summary>
        public Vector3D a() {
            return this * new Vector3D(0f, 0f, 1f);
        }

        public Quaternion ToUQuaternion() {
            CameraPose q = Unit;
            return new Quaternion(q.X, q.Y, q.Z, q.W);
        }

        public Quaternion Get() {
            return ToUQuaternion();
        }

        public Quaternion asQuaternion { get { return ToUQuaternion(); } }

        public Quaternion A() {
            return ToUQuaternion();
        }

        public static CameraPose operator *(CameraPose l, CameraPose r) {
            l = l.Unit;
            r = r.Unit;
            return new CameraPose(
                l.W * r.X + l.X * r.W + l.Y * r.Z - l.Z * r.Y,
                l.W * r.Y - l.X * r.Z + l.Y * r.W + l.Z * r.X,
                l.W * r.Z + l.X * r.Y - l.Y * r.X + l.Z * r.W,
                l.W * r.W - l.X * r.X - l.Y * r.Y - l.Z * r.Z);
        }

        /// <summary>The vector turned by this rotation.</summary>
        public static Vector3D operator *(CameraPose q, Vector3D v) {
            q = q.Unit;
            Vector3D u = new Vector3D(q.X, q.Y, q.Z);
            Vector3D t = Vector3D.Cross(u, v) * 2f;
            return v + t * q.W + Vector3D.Cross(u, t);
        }
    }
}
