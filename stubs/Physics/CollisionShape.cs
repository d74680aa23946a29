// Stands in for the physics engine's collision shapes: boxes, shapes placed inside a body, and triangle meshes.
using System.Collections.Generic;
using ClientUpdate;

namespace Physics {
    /// <summary>
    /// A shape in its own (body) space. Ray casts and contacts work on its triangles.
    /// </summary>
    public class CollisionShape {
        /// <summary>Casts the segment from..to; fraction is where along it the first hit lies.</summary>
        internal virtual bool Raycast(Vector3D from, Vector3D to, out float fraction, out Vector3D normal) {
            fraction = 0f;
            normal = Vector3D.Up;
            return false;
        }

        /// <summary>Adds the triangles (three corners each) that may touch the box min..max.</summary>
        internal virtual void CollectTriangles(Vector3D min, Vector3D max, List<Vector3D> corners) {
        }

        /// <summary>The shape as a box in body space, for shapes that are boxes.</summary>
        internal virtual bool GetBox(out Vector3D center, out CameraPose rotation, out Vector3D halfSize) {
            center = Vector3D.Zero;
            rotation = default(CameraPose);
            halfSize = Vector3D.Zero;
            return false;
        }

        internal virtual int TriangleCount { get { return 0; } }

        /// <summary>Ray against one triangle (both faces); the normal faces the ray's start.</summary>
        internal static bool RayTriangle(Vector3D from, Vector3D to, Vector3D a, Vector3D b, Vector3D c, out float fraction, out Vector3D normal) {
            fraction = 0f;
            normal = Vector3D.Up;
            Vector3D dir = to - from;
            Vector3D e1 = b - a;
            Vector3D e2 = c - a;
            Vector3D p = Vector3D.Cross(dir, e2);
            float det = e1.Dot(p);
            if (det > -1e-9f && det < 1e-9f) {
                return false;
            }
            float inv = 1f / det;
            Vector3D s = from - a;
            float u = s.Dot(p) * inv;
            if (u < 0f || u > 1f) {
                return false;
            }
            Vector3D q = Vector3D.Cross(s, e1);
            float v = dir.Dot(q) * inv;
            if (v < 0f || u + v > 1f) {
                return false;
            }
            float t = e2.Dot(q) * inv;
            if (t < 0f || t > 1f) {
                return false;
            }
            fraction = t;
            normal = Vector3D.Cross(e1, e2);
            normal.Normalize();
            if (normal.Dot(dir) > 0f) {
                normal = -normal;
            }
            return true;
        }
    }

    /// <summary>A box centred on the body, size being its full extent on each axis.</summary>
    public class BoxShape : CollisionShape {
        internal readonly Vector3D HalfSize;

        private readonly List<Vector3D> triangles = new List<Vector3D>();

        public BoxShape(Vector3D size) {
            HalfSize = size * 0.5f;
            Vector3D h = HalfSize;
            Vector3D[] p = new Vector3D[8];
            for (int i = 0; i < 8; i++) {
                p[i] = new Vector3D((i & 1) == 0 ? -h.X : h.X, (i & 2) == 0 ? -h.Y : h.Y, (i & 4) == 0 ? -h.Z : h.Z);
            }
            int[] faces = { 0, 2, 6, 4, 1, 5, 7, 3, 0, 4, 5, 1, 2, 3, 7, 6, 0, 1, 3, 2, 4, 6, 7, 5 };
            for (int f = 0; f < 6; f++) {
                triangles.Add(p[faces[f * 4]]);
                triangles.Add(p[faces[f * 4 + 1]]);
                triangles.Add(p[faces[f * 4 + 2]]);
                triangles.Add(p[faces[f * 4]]);
                triangles.Add(p[faces[f * 4 + 2]]);
                triangles.Add(p[faces[f * 4 + 3]]);
            }
        }

        internal override bool Raycast(Vector3D from, Vector3D to, out float fraction, out Vector3D normal) {
            fraction = 0f;
            normal = Vector3D.Up;
            bool hit = false;
            float t;
            Vector3D n;
            for (int i = 0; i < triangles.Count; i += 3) {
                if (RayTriangle(from, to, triangles[i], triangles[i + 1], triangles[i + 2], out t, out n) && (!hit || t < fraction)) {
                    hit = true;
                    fraction = t;
                    normal = n;
                }
            }
            return hit;
        }

        internal override void CollectTriangles(Vector3D min, Vector3D max, List<Vector3D> corners) {
            corners.AddRange(triangles);
        }

        internal override bool GetBox(out Vector3D center, out CameraPose rotation, out Vector3D halfSize) {
            center = Vector3D.Zero;
            rotation = default(CameraPose);
            halfSize = HalfSize;
            return true;
        }

        internal override int TriangleCount { get { return triangles.Count / 3; } }
    }

    /// <summary>Another shape moved and turned inside the body.</summary>
    public class OffsetShape : CollisionShape {
        internal readonly CollisionShape Inner;

        internal readonly Vector3D Offset;

        internal readonly CameraPose Rotation;

        public OffsetShape(CollisionShape inner, Vector3D offset, CameraPose rotation) {
            Inner = inner;
            Offset = offset;
            Rotation = rotation;
        }

        internal override bool Raycast(Vector3D from, Vector3D to, out float fraction, out Vector3D normal) {
            CameraPose inverse = Rotation.Inverse();
            bool hit = Inner.Raycast(inverse * (from - Offset), inverse * (to - Offset), out fraction, out normal);
            normal = Rotation * normal;
            return hit;
        }

        internal override void CollectTriangles(Vector3D min, Vector3D max, List<Vector3D> corners) {
            List<Vector3D> inner = new List<Vector3D>();
            Inner.CollectTriangles(new Vector3D(-1e9f, -1e9f, -1e9f), new Vector3D(1e9f, 1e9f, 1e9f), inner);
            foreach (Vector3D corner in inner) {
                corners.Add(Rotation * corner + Offset);
            }
        }

        internal override bool GetBox(out Vector3D center, out CameraPose rotation, out Vector3D halfSize) {
            Vector3D innerCenter;
            CameraPose innerRotation;
            if (!Inner.GetBox(out innerCenter, out innerRotation, out halfSize)) {
                center = Vector3D.Zero;
                rotation = default(CameraPose);
                return false;
            }
            center = Rotation * innerCenter + Offset;
            rotation = Rotation * innerRotation;
            return true;
        }

        internal override int TriangleCount { get { return Inner.TriangleCount; } }
    }

    /// <summary>Triangles (three corner indices each) and a grid over x/z to find them fast.</summary>
    public class TriangleMesh {
        public List<Vector3D> Vertices = new List<Vector3D>();

        public List<int> Indices = new List<int>();

        private float cellSize;

        private Dictionary<long, List<int>> grid;

        private int[] stamps;

        private int stamp;

        internal void BuildGrid(float size) {
            cellSize = size > 0f ? size : 4f;
            grid = new Dictionary<long, List<int>>();
            stamps = new int[Indices.Count / 3];
            stamp = 0;
            for (int tri = 0; tri < Indices.Count / 3; tri++) {
                Vector3D min, max;
                Bounds(tri, out min, out max);
                int x0 = Cell(min.X), x1 = Cell(max.X), z0 = Cell(min.Z), z1 = Cell(max.Z);
                for (int x = x0; x <= x1; x++) {
                    for (int z = z0; z <= z1; z++) {
                        List<int> list;
                        long key = Key(x, z);
                        if (!grid.TryGetValue(key, out list)) {
                            list = new List<int>();
                            grid.Add(key, list);
                        }
                        list.Add(tri);
                    }
                }
            }
        }

        /// <summary>The triangles whose x/z bounds may overlap min..max.</summary>
        internal List<int> Query(Vector3D min, Vector3D max) {
            List<int> result = new List<int>();
            int count = Indices.Count / 3;
            if (grid == null || stamps == null || stamps.Length != count) {
                for (int tri = 0; tri < count; tri++) {
                    result.Add(tri);
                }
                return result;
            }
            stamp++;
            int x0 = Cell(min.X), x1 = Cell(max.X), z0 = Cell(min.Z), z1 = Cell(max.Z);
            for (int x = x0; x <= x1; x++) {
                for (int z = z0; z <= z1; z++) {
                    List<int> list;
                    if (grid.TryGetValue(Key(x, z), out list)) {
                        foreach (int tri in list) {
                            if (stamps[tri] != stamp) {
                                stamps[tri] = stamp;
                                result.Add(tri);
                            }
                        }
                    }
                }
            }
            return result;
        }

        internal void Bounds(int tri, out Vector3D min, out Vector3D max) {
            Vector3D a = Vertices[Indices[tri * 3]];
            Vector3D b = Vertices[Indices[tri * 3 + 1]];
            Vector3D c = Vertices[Indices[tri * 3 + 2]];
            min = new Vector3D(System.Math.Min(a.X, System.Math.Min(b.X, c.X)), System.Math.Min(a.Y, System.Math.Min(b.Y, c.Y)), System.Math.Min(a.Z, System.Math.Min(b.Z, c.Z)));
            max = new Vector3D(System.Math.Max(a.X, System.Math.Max(b.X, c.X)), System.Math.Max(a.Y, System.Math.Max(b.Y, c.Y)), System.Math.Max(a.Z, System.Math.Max(b.Z, c.Z)));
        }

        private int Cell(float v) {
            return (int)System.Math.Floor(v / cellSize);
        }

        private static long Key(int x, int z) {
            return ((long)x << 32) ^ (uint)z;
        }
    }

    /// <summary>A shape made of a triangle mesh.</summary>
    public class ShapeSource : CollisionShape {
        public TriangleMesh meshData;

        internal override bool Raycast(Vector3D from, Vector3D to, out float fraction, out Vector3D normal) {
            fraction = 0f;
            normal = Vector3D.Up;
            if (meshData == null) {
                return false;
            }
            Vector3D min = new Vector3D(System.Math.Min(from.X, to.X), System.Math.Min(from.Y, to.Y), System.Math.Min(from.Z, to.Z));
            Vector3D max = new Vector3D(System.Math.Max(from.X, to.X), System.Math.Max(from.Y, to.Y), System.Math.Max(from.Z, to.Z));
            bool hit = false;
            float t;
            Vector3D n;
            foreach (int tri in meshData.Query(min, max)) {
                Vector3D a = meshData.Vertices[meshData.Indices[tri * 3]];
                Vector3D b = meshData.Vertices[meshData.Indices[tri * 3 + 1]];
                Vector3D c = meshData.Vertices[meshData.Indices[tri * 3 + 2]];
                if (RayTriangle(from, to, a, b, c, out t, out n) && (!hit || t < fraction)) {
                    hit = true;
                    fraction = t;
                    normal = n;
                }
            }
            return hit;
        }

        internal override void CollectTriangles(Vector3D min, Vector3D max, List<Vector3D> corners) {
            if (meshData == null) {
                return;
            }
            foreach (int tri in meshData.Query(min, max)) {
                Vector3D tmin, tmax;
                meshData.Bounds(tri, out tmin, out tmax);
                if (tmax.X < min.X || tmin.X > max.X || tmax.Y < min.Y || tmin.Y > max.Y || tmax.Z < min.Z || tmin.Z > max.Z) {
                    continue;
                }
                corners.Add(meshData.Vertices[meshData.Indices[tri * 3]]);
                corners.Add(meshData.Vertices[meshData.Indices[tri * 3 + 1]]);
                corners.Add(meshData.Vertices[meshData.Indices[tri * 3 + 2]]);
            }
        }

        internal override int TriangleCount { get { return meshData == null ? 0 : meshData.Indices.Count / 3; } }
    }

    /// <summary>
    /// A static triangle mesh gathered from Unity meshes, baked into world space by their
    /// transforms, then built into a grid of GridBoxSize cells.
    /// </summary>
    public class MeshShape : ShapeSource {
        public float GridBoxSize = 4f;

        public TriangleMesh Mesh {
            get { return meshData; }
            set { meshData = value; }
        }

        public void Append(UnityEngine.Mesh mesh, UnityEngine.Transform transform) {
            if (meshData == null) {
                meshData = new TriangleMesh();
            }
            int first = meshData.Vertices.Count;
            foreach (UnityEngine.Vector3 vertex in mesh.vertices) {
                meshData.Vertices.Add(new Vector3D(transform != null ? transform.TransformPoint(vertex) : vertex));
            }
            foreach (int index in mesh.triangles) {
                meshData.Indices.Add(first + index);
            }
        }

        public void addShape(UnityEngine.Mesh mesh, UnityEngine.Transform transform) {
            Append(mesh, transform);
        }

        public void Build() {
            if (meshData != null) {
                meshData.BuildGrid(GridBoxSize);
            }
        }

        public void preProcess() {
            Build();
        }
    }
}
