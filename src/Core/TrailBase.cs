using UnityEngine;

namespace Core {

	/// <summary>
	/// A fixed-size vertex and triangle buffer for one decal (a shadow blob or a stripe of tyre
	/// marks) that a DecalMesh merges into its mesh. Vertices and triangle indices are appended
	/// up to the capacity given at construction; iVertexCount and iTriangleCount (the number of
	/// indices, three per triangle) say how much of the arrays is in use. Normals, colours, UVs
	/// and tangents are only kept when asked for.
	/// </summary>
	public class TrailBase {

		public Vector3[] vertices;

		public Vector3[] normals;

		public Color32[] colors;

		public Vector2[] uvs;

		public Vector4[] tangents;

		public int[] triangles;

		public int iVertexCount;

		public int iTriangleCount;

		/// <summary>Kept registered when its owner resets only unlocked decals.</summary>
		public bool locked;

		public TrailBase(int maxVertices, int maxTriangles, bool withNormals, bool withColors, bool withUVs, bool withTangents) {
			vertices = new Vector3[maxVertices];
			triangles = new int[maxTriangles * 3];
			if (withNormals) {
				normals = new Vector3[maxVertices];
			}
			if (withColors) {
				colors = new Color32[maxVertices];
			}
			if (withUVs) {
				uvs = new Vector2[maxVertices];
			}
			if (withTangents) {
				tangents = new Vector4[maxVertices];
			}
		}

		/// <summary>Number of vertices in use.</summary>
		protected int YS {
			get { return iVertexCount; }
		}

		/// <summary>Number of triangle indices in use.</summary>
		protected int Ys {
			get { return iTriangleCount; }
		}

		public Vector3[] A() {
			return vertices;
		}

		public int[] a() {
			return triangles;
		}

		/// <summary>The tangents, or null when the buffer keeps none.</summary>
		public Vector4[] b() {
			return tangents;
		}

		/// <summary>Appends a vertex; channels the buffer does not keep are ignored.</summary>
		public void setVertex(Vector3 position, Vector3? normal, Color32 color, Vector2 uv, Vector4? tangent) {
			int index = iVertexCount;
			vertices[index] = position;
			if (normals != null && normal.HasValue) {
				normals[index] = normal.Value;
			}
			if (colors != null) {
				colors[index] = color;
			}
			if (uvs != null) {
				uvs[index] = uv;
			}
			if (tangents != null && tangent.HasValue) {
				tangents[index] = tangent.Value;
			}
			iVertexCount++;
		}

		public void A(Vector3 position, Vector3 normal, Color32 color, Vector2 uv) {
			setVertex(position, normal, color, uv, null);
		}

		/// <summary>Moves vertex index and sets its colour.</summary>
		public void setVertex(int index, Vector3 position, Color32 color) {
			vertices[index] = position;
			setVertexColor(index, color);
		}

		/// <summary>Moves vertex index and sets its colour and UV.</summary>
		public void A(int index, Vector3 position, Color32 color, Vector2 uv) {
			setVertex(index, position, color);
			if (uvs != null) {
				uvs[index] = uv;
			}
		}

		public void setVertexColor(int index, Color32 color) {
			if (colors != null) {
				colors[index] = color;
			}
		}

		public void a(int index, Vector3 normal) {
			if (normals != null) {
				normals[index] = normal;
			}
		}

		public void A(int index, Vector4 tangent) {
			if (tangents != null) {
				tangents[index] = tangent;
			}
		}

		/// <summary>Appends the triangle (i0, i1, i2).</summary>
		public void setQuad(int i0, int i1, int i2) {
			triangles[iTriangleCount] = i0;
			triangles[iTriangleCount + 1] = i1;
			triangles[iTriangleCount + 2] = i2;
			iTriangleCount += 3;
		}

		public void A(int i0, int i1, int i2) {
			setQuad(i0, i1, i2);
		}

		/// <summary>Appends a copy of vertex index of other, so a new decal joins the last one.</summary>
		public void combine(TrailBase other, int index) {
			Vector3? normal = null;
			if (other.normals != null) {
				normal = other.normals[index];
			}
			Vector4? tangent = null;
			if (other.tangents != null) {
				tangent = other.tangents[index];
			}
			Color32 color = other.colors != null ? other.colors[index] : new Color32(255, 255, 255, 255);
			Vector2 uv = other.uvs != null ? other.uvs[index] : Vector2.zero;
			setVertex(other.vertices[index], normal, color, uv, tangent);
		}
	}
}
