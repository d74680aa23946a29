/*
 * Draws all registered TrailBase buffers through one mesh, which LateUpdate rebuilds every frame.
 * Awake makes sure a MeshFilter and a MeshRenderer exist and attaches a fresh mesh. After that,
 * register and unRegister only edit the list. LateUpdate first walks the list from the last
 * registered trail backwards while the running totals still fit the limits, then copies that tail
 * in list order into the vertex, color and index arrays.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Core {

	/// <summary>
	/// One shared mesh that draws every registered decal buffer (shadow blobs, tyre marks). The
	/// mesh is rebuilt each frame from the buffers, newest first, as long as they fit into
	/// MaxVertexCount vertices and MaxTriangles triangles.
	/// </summary>
	public class DecalMesh : MonoBehaviour {

		public int MaxVertexCount = 1000;

		public int MaxTriangles = 1000;

		private readonly List<TrailBase> trails = new List<TrailBase>();

		private Mesh mesh;

		public void Awake() {
			MeshFilter filter = GetComponent<MeshFilter>();
			if (filter == null) {
				filter = gameObject.AddComponent<MeshFilter>();
			}
			if (GetComponent<MeshRenderer>() == null) {
				gameObject.AddComponent<MeshRenderer>();
			}
			mesh = new Mesh();
			filter.sharedMesh = mesh;
		}

		public void register(TrailBase trail) {
			// Registering the same trail twice has no effect.
			if (!trails.Contains(trail)) {
				trails.Add(trail);
			}
		}

		public void unRegister(TrailBase trail) {
			trails.Remove(trail);
		}

		public void LateUpdate() {
			int vertexCount = 0;
			int indexCount = 0;
			int first = trails.Count;
			while (first > 0) {
				TrailBase trail = trails[first - 1];
				// iTriangleCount is used as an index count, so it is divided by 3 before comparing
				// with MaxTriangles. For example, 2990 indices plus 30 gives 3020 / 3 = 1006 >
				// 1000, which stops the walk. The first trail that does not fit drops every trail
				// registered before it, even smaller ones.
				if (vertexCount + trail.iVertexCount > MaxVertexCount || (indexCount + trail.iTriangleCount) / 3 > MaxTriangles) {
					break;
				}
				vertexCount += trail.iVertexCount;
				indexCount += trail.iTriangleCount;
				first--;
			}
			Vector3[] vertices = new Vector3[vertexCount];
			Color[] colors = new Color[vertexCount];
			int[] triangles = new int[indexCount];
			int vertexBase = 0;
			int indexBase = 0;
			for (int t = first; t < trails.Count; t++) {
				TrailBase trail = trails[t];
				for (int i = 0; i < trail.iVertexCount; i++) {
					vertices[vertexBase + i] = trail.vertices[i];
					// A trail without colors is drawn white.
					colors[vertexBase + i] = trail.colors != null ? (Color)trail.colors[i] : Color.white;
				}
				for (int i = 0; i < trail.iTriangleCount; i++) {
					// Each trail's local indices are shifted by the vertices already copied; after
					// a 40-vertex trail, index 0 becomes 40.
					triangles[indexBase + i] = vertexBase + trail.triangles[i];
				}
				vertexBase += trail.iVertexCount;
				indexBase += trail.iTriangleCount;
			}
			// Clearing the indices first keeps the old ones from pointing past a shorter new
			// vertex array when vertices are assigned.
			mesh.triangles = new int[0];
			mesh.vertices = vertices;
			mesh.colors = colors;
			mesh.triangles = triangles;
		}
	}
}
