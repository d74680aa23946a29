// Stand-in for the Unity engine's rendering types: Material, Shader, Mesh, MeshFilter, Renderer, MeshRenderer, CombineInstance, LODGroup, lightmaps, RenderSettings, TextMesh, Light (state only, nothing is drawn).
using System;
using System.Collections.Generic;

namespace UnityEngine {
    /// <summary>
    /// This shader is empty, so there is no Shader.Find and no lookup by name as in Unity.
    /// </summary>
    public class Shader : Object {
    }

    public class Material : Object {
        readonly Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();
        readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();
        readonly Dictionary<string, Texture> m_Textures = new Dictionary<string, Texture>();

        public Shader shader { get; set; }

        public Material(Shader shader) {
            this.shader = shader;
        }

        /// A copy of the source's shader, name and property values.
        public Material(Material source) {
            shader = source.shader;
            name = source.name;
            foreach (KeyValuePair<string, Color> p in source.m_Colors) {
                m_Colors[p.Key] = p.Value;
            }
            foreach (KeyValuePair<string, float> p in source.m_Floats) {
                m_Floats[p.Key] = p.Value;
            }
            foreach (KeyValuePair<string, Texture> p in source.m_Textures) {
                m_Textures[p.Key] = p.Value;
            }
        }

        public Color color {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public Texture mainTexture {
            get { return GetTexture("_MainTex"); }
            set { SetTexture("_MainTex", value); }
        }

        /// True for a property that has been given a value (the stand-in's shaders declare nothing).
        public bool HasProperty(string propertyName) {
            return m_Colors.ContainsKey(propertyName) || m_Floats.ContainsKey(propertyName) || m_Textures.ContainsKey(propertyName);
        }

        public Color GetColor(string propertyName) {
            Color c;
            return m_Colors.TryGetValue(propertyName, out c) ? c : new Color(0f, 0f, 0f, 0f);
        }

        public void SetColor(string propertyName, Color color) {
            m_Colors[propertyName] = color;
        }

        public float GetFloat(string propertyName) {
            float f;
            return m_Floats.TryGetValue(propertyName, out f) ? f : 0f;
        }

        public void SetFloat(string propertyName, float value) {
            m_Floats[propertyName] = value;
        }

        public Texture GetTexture(string propertyName) {
            Texture t;
            return m_Textures.TryGetValue(propertyName, out t) ? t : null;
        }

        public void SetTexture(string propertyName, Texture texture) {
            m_Textures[propertyName] = texture;
        }
    }

    public struct CombineInstance {
        public Mesh mesh { get; set; }
        public int subMeshIndex { get; set; }
        public Matrix4x4 transform { get; set; }
    }

    public class Mesh : Object {
        Vector3[] m_Vertices = new Vector3[0];
        int[] m_Triangles = new int[0];
        Color[] m_Colors = new Color[0];

        public Mesh() {
        }

        public Vector3[] vertices {
            get { return (Vector3[])m_Vertices.Clone(); }
            set { m_Vertices = value != null ? (Vector3[])value.Clone() : new Vector3[0]; }
        }

        public int[] triangles {
            get { return (int[])m_Triangles.Clone(); }
            // There is no check here. Unity rejects a triangle list whose length is not a multiple
            // of three or whose indices point past the vertex array.
            set { m_Triangles = value != null ? (int[])value.Clone() : new int[0]; }
        }

        /// Per-vertex colours; empty when the mesh has none.
        public Color[] colors {
            get { return (Color[])m_Colors.Clone(); }
            // Any length is stored here, while Unity rejects a colour array whose size differs
            // from the vertex count.
            set { m_Colors = value != null ? (Color[])value.Clone() : new Color[0]; }
        }

        public int vertexCount {
            get { return m_Vertices.Length; }
        }

        /// Axis-aligned bounds of the vertices in mesh space.
        internal void GetLocalBounds(out Vector3 min, out Vector3 max) {
            if (m_Vertices.Length == 0) {
                min = Vector3.zero;
                max = Vector3.zero;
                return;
            }
            min = m_Vertices[0];
            max = m_Vertices[0];
            foreach (Vector3 v in m_Vertices) {
                min = WorldBoundsHelper.Min(min, v);
                max = WorldBoundsHelper.Max(max, v);
            }
        }

        /// Joins the meshes into this one, each transformed by its matrix.
        public void CombineMeshes(CombineInstance[] combine) {
            CombineMeshes(combine, true, true);
        }

        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes) {
            CombineMeshes(combine, mergeSubMeshes, true);
        }

        /// <summary>
        /// mergeSubMeshes and each instance's subMeshIndex are ignored: every triangle of every
        /// mesh goes into one list. Unity takes only the chosen submesh of each mesh, and with
        /// mergeSubMeshes false it keeps one submesh per instance.
        /// </summary>
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices) {
            List<Vector3> vertices = new List<Vector3>();
            List<int> triangles = new List<int>();
            List<Color> colors = new List<Color>();
            bool anyColors = false;
            foreach (CombineInstance ci in combine) {
                if (ci.mesh != null && ci.mesh.m_Colors.Length > 0) {
                    anyColors = true;
                }
            }
            foreach (CombineInstance ci in combine) {
                Mesh mesh = ci.mesh;
                if (mesh == null) {
                    continue;
                }
                int offset = vertices.Count;
                Matrix4x4 m = ci.transform;
                foreach (Vector3 v in mesh.m_Vertices) {
                    vertices.Add(useMatrices ? IoMath.MultiplyPoint(m, v) : v);
                }
                foreach (int index in mesh.m_Triangles) {
                    triangles.Add(index + offset);
                }
                if (anyColors) {
                    for (int i = 0; i < mesh.m_Vertices.Length; i++) {
                        colors.Add(i < mesh.m_Colors.Length ? mesh.m_Colors[i] : Color.white);
                    }
                }
            }
            m_Vertices = vertices.ToArray();
            m_Triangles = triangles.ToArray();
            m_Colors = colors.ToArray();
        }
    }

    public class MeshFilter : Component {
        public Mesh sharedMesh { get; set; }
    }

    public class Renderer : Component {
        Material[] m_Materials = new Material[0];
        bool m_InstancedMaterial;

        public bool enabled { get; set; }
        public bool castShadows { get; set; }
        public bool receiveShadows { get; set; }

        public Renderer() {
            enabled = true;
            castShadows = true;
            receiveShadows = true;
        }

        public Material sharedMaterial {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set {
                if (m_Materials.Length == 0) {
                    m_Materials = new Material[1];
                }
                m_Materials[0] = value;
                m_InstancedMaterial = false;
            }
        }

        public Material[] sharedMaterials {
            get { return (Material[])m_Materials.Clone(); }
            set {
                m_Materials = value != null ? (Material[])value.Clone() : new Material[0];
                m_InstancedMaterial = false;
            }
        }

        /// This renderer's own copy of its first material, made the first time it is read.
        public Material material {
            get {
                Material shared = sharedMaterial;
                if (shared != null && !m_InstancedMaterial) {
                    Material instance = new Material(shared);
                    instance.name = shared.name + " (Instance)";
                    m_Materials[0] = instance;
                    m_InstancedMaterial = true;
                    return instance;
                }
                return shared;
            }
            set {
                sharedMaterial = value;
                m_InstancedMaterial = true;
            }
        }

        /// World-space bounds of the mesh on this GameObject, or a point at the transform.
        public Bounds bounds {
            get {
                MeshFilter filter = GetComponent<MeshFilter>();
                if (filter == null || filter.sharedMesh == null) {
                    return new Bounds(transform.position, Vector3.zero);
                }
                Vector3 min;
                Vector3 max;
                filter.sharedMesh.GetLocalBounds(out min, out max);
                return WorldBoundsHelper.WorldBounds(transform, min, max);
            }
        }
    }

    public class MeshRenderer : Renderer {
    }

    public class LODGroup : Component {
    }

    public class TextMesh : Component {
        public string text { get; set; }
    }

    /// <summary>
    /// This has no properties, unlike Unity's Light, which carries type, colour, intensity, range
    /// and more.
    /// </summary>
    public class Light : Behaviour {
    }

    public class LightmapData {
        public Texture2D lightmapFar { get; set; }
        public Texture2D lightmapNear { get; set; }
    }

    public static class LightmapSettings {
        public static LightmapData[] lightmaps { get; set; }
    }

    public static class RenderSettings {
        public static Color ambientLight { get; set; }
    }

    /// World-space axis-aligned box around a local box, shared by Renderer and Collider.
    internal static class WorldBoundsHelper {
        internal static void WorldBox(Transform transform, Vector3 localMin, Vector3 localMax, out Vector3 min, out Vector3 max) {
            min = Vector3.zero;
            max = Vector3.zero;
            for (int i = 0; i < 8; i++) {
                Vector3 corner = new Vector3((i & 1) != 0 ? localMax.x : localMin.x, (i & 2) != 0 ? localMax.y : localMin.y, (i & 4) != 0 ? localMax.z : localMin.z);
                Vector3 w = transform.TransformPoint(corner);
                min = i == 0 ? w : Min(min, w);
                max = i == 0 ? w : Max(max, w);
            }
        }

        internal static Bounds WorldBounds(Transform transform, Vector3 localMin, Vector3 localMax) {
            Vector3 min;
            Vector3 max;
            WorldBox(transform, localMin, localMax, out min, out max);
            return new Bounds((min + max) * 0.5f, max - min);
        }

        internal static Vector3 Min(Vector3 a, Vector3 b) {
            return new Vector3(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z));
        }

        internal static Vector3 Max(Vector3 a, Vector3 b) {
            return new Vector3(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z));
        }
    }
}
