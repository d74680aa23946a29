// Stands in for the physics engine's 3x3 matrix type (namespace ClientUpdate as its callers name it).
using UnityEngine;

namespace ClientUpdate {
    /// <summary>
    /// A 3x3 matrix whose columns are the side (0), up (1) and forward (2) axes of a frame.
    /// Mij is row i, column j.
    /// </summary>
    public struct FrameBasis {
        public float M11, M12, M13;
        public float M21, M22, M23;
        public float M31, M32, M33;

        /// <summary>Builds the matrix from its three columns; transpose puts them in the rows.</summary>
        public FrameBasis(Vector3D column0, Vector3D column1, Vector3D column2, bool transpose) {
            M11 = column0.X; M21 = column0.Y; M31 = column0.Z;
            M12 = column1.X; M22 = column1.Y; M32 = column1.Z;
            M13 = column2.X; M23 = column2.Y; M33 = column2.Z;
            if (transpose) {
                this = Transpose(this);
            }
        }

        public FrameBasis(ref Vector3D column0, ref Vector3D column1, ref Vector3D column2, bool transpose)
            : this(column0, column1, column2, transpose) {
        }

        public static FrameBasis aGw {
            get { return new FrameBasis(new Vector3D(1f, 0f, 0f), new Vector3D(0f, 1f, 0f), new Vector3D(0f, 0f, 1f), false); }
        }

        public static FrameBasis FromPose(CameraPose pose) {
            return new FrameBasis(pose * new Vector3D(1f, 0f, 0f), pose * new Vector3D(0f, 1f, 0f), pose * new Vector3D(0f, 0f, 1f), false);
        }

        public static FrameBasis a(CameraPose pose) {
            return FromPose(pose);
        }

        public static FrameBasis FromRotation(Quaternion rotation) {
            return FromPose(new CameraPose(rotation));
        }

        /// <summary>Rotation of angle radians about axis (right-handed).</summary>
        public static FrameBasis FromAxisAngle(Vector3D axis, float angle) {
            return new FrameBasis(new Vector3D(1f, 0f, 0f).RotateAround(axis, angle), new Vector3D(0f, 1f, 0f).RotateAround(axis, angle), new Vector3D(0f, 0f, 1f).RotateAround(axis, angle), false);
        }

        public static FrameBasis A(Vector3D axis, float angle) {
            return FromAxisAngle(axis, angle);
        }

        public static FrameBasis Transpose(FrameBasis m) {
            FrameBasis t = m;
            t.M12 = m.M21; t.M13 = m.M31;
            t.M21 = m.M12; t.M23 = m.M32;
            t.M31 = m.M13; t.M32 = m.M23;
            return t;
        }

        public Vector3D GetColumn(int index) {
            if (index == 0) {
                return new Vector3D(M11, M21, M31);
            }
            if (index == 1) {
                return new Vector3D(M12, M22, M32);
            }
            return new Vector3D(M13, M23, M33);
        }

        public Vector3D GetAxis(int index) {
            return GetColumn(index);
        }

        public Vector3D A(int index) {
            return GetColumn(index);
        }

        /// <summary>Sets column index to v.</summary>
        public void A(int index, Vector3D v) {
            if (index == 0) {
                M11 = v.X; M21 = v.Y; M31 = v.Z;
            } else if (index == 1) {
                M12 = v.X; M22 = v.Y; M32 = v.Z;
            } else {
                M13 = v.X; M23 = v.Y; M33 = v.Z;
            }
        }

        public static FrameBasis operator *(FrameBasis l, FrameBasis r) {
            return new FrameBasis(l * r.GetColumn(0), l * r.GetColumn(1), l * r.GetColumn(2), false);
        }

        public static Vector3D operator *(FrameBasis m, Vector3D v) {
            return new Vector3D(
                m.M11 * v.X + m.M12 * v.Y + m.M13 * v.Z,
                m.M21 * v.X + m.M22 * v.Y + m.M23 * v.Z,
                m.M31 * v.X + m.M32 * v.Y + m.M33 * v.Z);
        }
    }
}
