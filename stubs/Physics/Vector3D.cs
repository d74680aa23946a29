// Stands in for the physics engine's vector type (namespace ClientUpdate as its callers name it).
using ProtoBuf;
using UnityEngine;

namespace ClientUpdate {
    /// <summary>
    /// A 3D vector of the physics engine. X, Y, Z are also reachable as agl, agM, agm and x, y, z.
    /// </summary>
    [ProtoContract]
    public struct Vector3D {
        [ProtoMember(1)]
        public float X;
        [ProtoMember(2)]
        public float Y;
        [ProtoMember(3)]
        public float Z;

        public Vector3D(float x, float y, float z) {
            X = x;
            Y = y;
            Z = z;
        }

        public Vector3D(Vector3 v) {
            X = v.x;
            Y = v.y;
            Z = v.z;
        }

        public static Vector3D Zero { get { return new Vector3D(0f, 0f, 0f); } }
        public static Vector3D zero { get { return Zero; } }
        public static Vector3D agr { get { return Zero; } }
        public static Vector3D One { get { return new Vector3D(1f, 1f, 1f); } }
        public static Vector3D Up { get { return new Vector3D(0f, 1f, 0f); } }
        public static Vector3D agR { get { return Up; } }
        public static Vector3D Down { get { return new Vector3D(0f, -1f, 0f); } }
        public static Vector3D agn { get { return Down; } }
        public static Vector3D Right { get { return new Vector3D(1f, 0f, 0f); } }
        public static Vector3D agq { get { return Right; } }
        /// <summary>Forward (0, 0, 1).</summary>
        public static Vector3D agO { get { return new Vector3D(0f, 0f, 1f); } }

        public float x { get { return X; } set { X = value; } }
        public float y { get { return Y; } set { Y = value; } }
        public float z { get { return Z; } set { Z = value; } }
        public float agl { get { return X; } set { X = value; } }
        public float agM { get { return Y; } set { Y = value; } }
        public float agm { get { return Z; } set { Z = value; } }

        /// <summary>Component by index: 0 = X, 1 = Y, 2 = Z.</summary>
        public float A(int index) {
            return index == 0 ? X : (index == 1 ? Y : Z);
        }

        public float Dot(Vector3D v) {
            return X * v.X + Y * v.Y + Z * v.Z;
        }

        public float a(Vector3D v) {
            return Dot(v);
        }

        public static float a(Vector3D l, Vector3D r) {
            return l.Dot(r);
        }

        public static Vector3D Cross(Vector3D l, Vector3D r) {
            return new Vector3D(l.Y * r.Z - l.Z * r.Y, l.Z * r.X - l.X * r.Z, l.X * r.Y - l.Y * r.X);
        }

        public static Vector3D A(Vector3D l, Vector3D r) {
            return Cross(l, r);
        }

        public Vector3D A(Vector3D v) {
            return Cross(this, v);
        }

        public float LengthSquared() {
            return X * X + Y * Y + Z * Z;
        }

        public float b() {
            return LengthSquared();
        }

        public float Length() {
            return (float)System.Math.Sqrt(LengthSquared());
        }

        public float C() {
            return Length();
        }

        public float mag() {
            return Length();
        }

        public float Magnitude() {
            return Length();
        }

        /// <summary>Scales this vector to unit length (a zero vector stays zero).</summary>
        public void Normalize() {
            B();
        }

        /// <summary>Scales this vector to unit length and returns the length it had.</summary>
        public float B() {
            float length = Length();
            if (length > 0f) {
                X /= length;
                Y /= length;
                Z /= length;
            }
            return length;
        }

        public static Vector3D Lerp(Vector3D from, Vector3D to, float t) {
            return from + (to - from) * t;
        }

        public static Vector3D A(Vector3D from, Vector3D to, float t) {
            return Lerp(from, to, t);
        }

        /// <summary>This vector turned about axis by angle radians (right-handed).</summary>
        public Vector3D RotateAround(Vector3D axis, float angle) {
            Vector3D k = axis;
            k.B();
            float c = (float)System.Math.Cos(angle);
            float s = (float)System.Math.Sin(angle);
            return this * c + Cross(k, this) * s + k * (k.Dot(this) * (1f - c));
        }

        public Vector3D A(Vector3D axis, float angle) {
            return RotateAround(axis, angle);
        }

        public Vector3 ToUnity() {
            return new Vector3(X, Y, Z);
        }

        public Vector3 ToUVector3() {
            return ToUnity();
        }

        public Vector3 ToVector3() {
            return ToUnity();
        }

        public Vector3 Get() {
            return ToUnity();
        }

        public Vector3 A() {
            return ToUnity();
        }

        public Vector3 asVector3 { get { return ToUnity(); } }

        public static Vector3D operator +(Vector3D l, Vector3D r) {
            return new Vector3D(l.X + r.X, l.Y + r.Y, l.Z + r.Z);
        }

        public static Vector3D operator -(Vector3D l, Vector3D r) {
            return new Vector3D(l.X - r.X, l.Y - r.Y, l.Z - r.Z);
        }

        public static Vector3D operator -(Vector3D v) {
            return new Vector3D(-v.X, -v.Y, -v.Z);
        }

        public static Vector3D operator *(Vector3D v, float f) {
            return new Vector3D(v.X * f, v.Y * f, v.Z * f);
        }

        public static Vector3D operator *(float f, Vector3D v) {
            return v * f;
        }

        public static Vector3D operator /(Vector3D v, float f) {
            return new Vector3D(v.X / f, v.Y / f, v.Z / f);
        }

        public static bool operator ==(Vector3D l, Vector3D r) {
            return l.X == r.X && l.Y == r.Y && l.Z == r.Z;
        }

        public static bool operator !=(Vector3D l, Vector3D r) {
            return !(l == r);
        }

        public override bool Equals(object obj) {
            return obj is Vector3D && this == (Vector3D)obj;
        }

        public override int GetHashCode() {
            return X.GetHashCode() ^ (Y.GetHashCode() << 2) ^ (Z.GetHashCode() >> 2);
        }

        public override string ToString() {
            return "(" + X + ", " + Y + ", " + Z + ")";
        }
    }
}
