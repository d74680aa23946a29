/*
 * Sorts scene objects into a grid of square cells on the XZ plane, merges each cell's meshes by
 * LOD level and material, and chooses which LOD each cell shows from distance and facing.
 * ScanChildren puts this object's children under a "single" root and a "merged" root. It then
 * fills the grid either by parsing the names of existing merged objects or by passing each single
 * child to RegisterItem. CombineCells turns the registered items into merged mesh objects and
 * hides the sources. Every index conversion uses mxpos and mypos, which shift world cell indices
 * so the grid starts at 0.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LodGrid : MonoBehaviour
{
	/// <summary>
	/// Side length of a square cell in world units; positions are divided by it to get cell
	/// indices, and CellCenter multiplies by it to go back.
	/// </summary>
	public float CellSize = 100.0f;
	/// <summary>
	/// Distance thresholds for UpdateSingleReferences; each is padded by half a cell and squared
	/// before comparison.
	/// </summary>
	public float HighRadius = 300.0f;
	public float LowRadius = 800.0f;

	public static Transform CameraTransform;
	/// <summary>
	/// Holds the source items registered in one cell and, once combined or rebuilt from names, the
	/// merged objects for each LOD; LodState is the LOD last applied by UpdateSingleReferences.
	/// </summary>
	public class GridCell
	{
		public LodLevel[] LodLevels = null;
		public List<GridItem2> Items = new List<GridItem2>();
		public int LodState = 0;
	}
	/// <summary>
	/// Resizable 2D store indexed as grid[x][y], one inner list per column, so every column must
	/// keep exactly ySize entries.
	/// </summary>
	public class CellMatrix
	{
		private List<List<object>> grid;
		private int xSize;
		private int ySize;

		public CellMatrix()
		{
			grid = new List<List<object>>();
			xSize = 0;
			ySize = 0;
		}

		public object GetCell(int x, int y)
		{
			// Out-of-range reads call Logger.a and return null, which callers treat the same as an
			// empty cell.
			if(x < 0 || y < 0 || x >= xSize || y >= ySize)
			{
				Core.Logger.a("Grid.Get() coordinates "+x+"/"+y+"out of bounds ("+xSize+"/"+ySize+")", null);
				return null;
			}
			return grid[x][y];
		}

		public int GetWidth()
		{
			return xSize;
		}

		public int GetHeight()
		{
			return ySize;
		}

		/// <summary>
		/// Positive offsets move cells toward higher indices and null the freed low slots. For
		/// example, width 5 and offsetx 2 copies columns 2, 1, 0 into 4, 3, 2 and clears 0 and 1.
		/// RegisterItem only passes positive offsets, right after growing the grid by the same
		/// amount.
		/// </summary>
		public void ShiftCells(int offsetx, int offsety)
		{
			// swap rows
			for(int j = 0; j < ySize; j++)
			{
				if(offsetx > 0)
				{
					// Goes from the top down so each source column is read before the copy
					// overwrites it.
					for(int i = xSize - 1; i >= offsetx; i--)
					{
						grid[i][j] = grid[i-offsetx][j];
					}
					for(int i = 0; i < offsetx && i < xSize; i++)
					{
						grid[i][j] = null;
					}
				}
				else if(offsetx < 0)
				{
					// Goes upward for negative offsets for the same reason: the source lies above
					// the target.
					for(int i = 0; i < xSize + offsetx; i++)
					{
						grid[i][j] = grid[i-offsetx][j];
					}	
				}	
			}

			// swap columns
			for(int i = 0; i < xSize; i++)
			{
				if(offsety > 0)
				{
					for(int j = ySize - 1; j >= offsety; j--)
					{
						grid[i][j] = grid[i][j - offsety];
					}
					for(int j = 0; j < offsety && j < ySize; j++)
					{
						grid[i][j] = null;
					}
				}
				else if(offsety < 0)
				{
					for(int j = 0; j < ySize + offsety; j++)
					{
						grid[i][j] = grid[i][j - offsety];
					}
				}
			}
		}

		/// <summary>
		/// Growing appends columns that already hold ySize nulls, which keeps the grid rectangular.
		/// Shrinking drops the highest columns. Negative sizes are ignored.
		/// </summary>
		public void SetWidth(int nsize)
		{
			if(nsize < 0)
			{
				return;
			}
			if(nsize > xSize)
			{
				grid.Capacity = nsize;
				for(int i = xSize; i < nsize; i++)
				{
					grid.Add(new List<object>());
					grid[i].Capacity = ySize;
					for(int j = 0; j < ySize; j++)
					{
						grid[i].Add(null);
					}
				}
			}
			else if(nsize < xSize)
			{
				grid.RemoveRange(nsize, xSize - nsize);
			}
			xSize = nsize;
		}

		/// <summary>
		/// Pads or trims every existing column to the new height; if width is still 0, only ySize
		/// changes, and later SetWidth calls fill new columns to that height.
		/// </summary>
		public void SetHeight(int nsize)
		{
			if(nsize < 0)
			{
				return;
			}
			if(nsize > ySize)
			{
				for(int i = 0; i < xSize; i++)
				{
					grid[i].Capacity = nsize;
					for(int j = ySize; j < nsize; j++)
					{
						grid[i].Add(null);
					}
				}
			}
			else if(nsize < ySize)
			{
				for(int i = 0; i < xSize; i++)
				{
					grid[i].RemoveRange(nsize, ySize - nsize);
				}
			}
			ySize = nsize;
		}

		public void SetCell(int x, int y, object cell)
		{
			// Out-of-range writes are dropped after calling Logger.a.
			if(x < 0 || y < 0 || x >= xSize || y >= ySize)
			{
				Core.Logger.a("Grid.Set coordinates out of bounds", null);
			}
			else
			{
				grid[x][y] = cell;
			}
		}
	}
	/// <summary>
	/// Merged objects built for one LOD of a cell, one object per material part.
	/// </summary>
	public struct LodLevel
	{
		public List<GameObject> CombinedObjects;
	}

	/// <summary>
	/// One registered source object with its XZ position and its LOD children, indexed by LOD
	/// number.
	/// </summary>
	public struct GridItem2
	{
		public GameObject SourceObject;
		public Vector2 Position;
		public GameObject[] LodObjects;
	}

	/// <summary>
	/// Roots found or created by ScanChildren; single holds the original objects and merged holds
	/// the combined ones.
	/// </summary>
	Transform merged;
	Transform single;
	CellMatrix grid = new CellMatrix();
	/// <summary>
	/// Set when ScanChildren runs outside play mode with editor false; selects DestroyImmediate
	/// over Destroy in CombineCells.
	/// </summary>
	bool iseditor = false;
	/// <summary>
	/// Added to a world cell index to get the grid index, and subtracted again in CellCenter.
	/// </summary>
	int mxpos;
	int mypos;
	public Transform GetMergedRoot()
	{
		return merged;
	}

	/// <summary>
	/// The LOD slot of each child comes from the last character of its name, so a child ending in
	/// "1" goes to slot 1. Children whose last character is not a digit are skipped.
	/// </summary>
	public void RegisterItem(Transform lod)
	{
		GridItem2 lgo = new GridItem2();
		lgo.Position = new Vector2(lod.position.x, lod.position.z);
		lgo.LodObjects = new GameObject[lod.childCount];
		
		lgo.SourceObject = lod.gameObject;
		List<GameObject> renderers = new List<GameObject>();
		 
		// explicit gameobject name convention naming
		for(int i = 0; i < lod.childCount; i++)
		{
			int res;
			Transform child = lod.GetChild(i);
			string str = child.name.Substring(lod.GetChild(i).name.Length - 1, 1);
			if(int.TryParse(str, out res))
			{
				// The array starts with one slot per child, so a digit at or beyond childCount is
				// recorded only in renderers.
				if(res < lgo.LodObjects.Length)
				{
					lgo.LodObjects[res] = child.gameObject;
				}

				// Pads with nulls so index res exists; children ending in 0 and 2 give [obj0,
				// null, obj2].
				while(renderers.Count < res+1)
				{
					renderers.Add(null);
				}
				renderers[res] = child.gameObject;
			}
		}
		// Resizes the array when the slots used differ from the child count, e.g. 3 children
		// with indices 0 and 1 give a length of 2.
		if(renderers.Count != lod.childCount)
		{
			lgo.LodObjects = renderers.ToArray();
		}

		// An object with no children counts as its own LOD 0.
		if(lod.childCount == 0 && renderers.Count == 0)
		{
			renderers.Add(lod.gameObject);
			lgo.LodObjects = renderers.ToArray();
		}

		int xpos = GetCellXpos(lgo.Position.x);
		int ypos = GetCellYpos(lgo.Position.y);
		// A negative index grows the grid by that many cells, shifts existing cells by the same
		// amount, and raises the offset to match. Existing cells keep their world mapping, and
		// xpos -2 becomes 0 when recomputed.
		if(xpos < 0 || ypos < 0)
		{
			if(xpos < 0)
			{
				grid.SetWidth(grid.GetWidth() - xpos); 
				grid.ShiftCells(-xpos, 0);
				mxpos = mxpos -xpos;
			}
			if(ypos < 0)
			{
				grid.SetHeight(grid.GetHeight() - ypos); 
				grid.ShiftCells(0, -ypos);
				mypos = mypos - ypos;
			}
			xpos = GetCellXpos(lgo.Position.x);
			ypos = GetCellYpos(lgo.Position.y);
		}
		// Indices past the far edge only widen the grid; no shift is needed.
		if(xpos >= grid.GetWidth())
		{
			grid.SetWidth(xpos+1); 
		}
		if(ypos >= grid.GetHeight())
		{
			grid.SetHeight(ypos+1); 
		}
		GridCell cell = grid.GetCell(xpos, ypos) as GridCell;
		if(cell == null)
		{
			cell = new GridCell();
			cell.LodState = 0;
			grid.SetCell(xpos, ypos, cell);
		}
		cell.Items.Add(lgo);
	}

	/// <summary>
	/// Needs the single and merged roots, so it scans first if either is missing. Previous merged
	/// children are destroyed before every non-empty cell is rebuilt.
	/// </summary>
	public void CombineCells()
	{
		CombineInstance ci;
		if(merged == null || single == null)
		{
			ScanChildren(false);
		}
		DestroyMergedChildren();
		
		List<Transform> lodRoots = new List<Transform>();
		int combinecount = 0;
		for(int x = 0; x < grid.GetWidth(); x++)
		{	
			for(int y = 0; y < grid.GetHeight(); y++)
			{
				GridCell cell = grid.GetCell(x, y) as GridCell;
				if(cell == null)
				{
					continue;
				}
				if(cell.Items.Count == 0)
				{
					continue;
				}

				// The longest LodObjects array in the cell sets the number of levels; items with
				// fewer levels are skipped at the higher ones.
				int lodcount = 0;
				for(int i = 0; i < cell.Items.Count; i++)
				{
					// every item holds one object per lod level so we use this to count the amount of lod levels
					lodcount = Math.Max(lodcount, cell.Items[i].LodObjects.Length);
				}
				Core.Logger.e("lodcount = "+lodcount);
				cell.LodLevels = new LodLevel[lodcount];
				
				lodRoots.Clear();
				// Temporary container; its children are moved to merged and it is destroyed at the
				// end of the cell.
				GameObject grid_mergedroot = new GameObject("grid("+x+"-"+y+")");
				grid_mergedroot.transform.parent = merged;
				grid_mergedroot.isStatic = true;
				Lod grid_lodscript = grid_mergedroot.AddComponent<Lod>();
				
				// go through all Lods levels
				for(int l = 0; l < lodcount; l++)
				{
					Core.Logger.e("combining "+cell.Items.Count+" meshes in lod "+l+" at grid position "+x+"/"+y);
					// Keyed by material name, so two materials that share a name are merged under
					// the first one seen.
					Dictionary<string, int> lookup = new Dictionary<string, int>();
					List<Material> materials = new List<Material>();
					int counter = 0;
						
					// create a lookup dictionary to combine the meshes by material
					for(int i = 0; i < cell.Items.Count; i++)
					{
						if(cell.Items[i].LodObjects.Length <= l ||  cell.Items[i].LodObjects[l] == null)
						{
							continue;
						}
						// get the material of this lod level
						Material mat = cell.Items[i].LodObjects[l].renderer.sharedMaterial;
						if(!lookup.ContainsKey(mat.name))
						{
							lookup.Add(mat.name, counter++);
							materials.Add(mat);
						}
						
						// collect the lod root transforms
						if(l == 0)
					{
						lodRoots.Add(cell.Items[i].LodObjects[0].transform.parent);
					}
					}
					cell.LodLevels[l] = new LodLevel();
					cell.LodLevels[l].CombinedObjects = new List<GameObject>(lookup.Count);
					
					// create an array of lists of CombineInstances, the index matches the above material lookup
					List<CombineInstance>[] geo = new List<CombineInstance>[lookup.Count];
					for(int i = 0; i < lookup.Count; i++)
					{
						geo[i] = new List<CombineInstance>();
					}
					
					// fill the combine instance lists
					for(int i = 0; i < cell.Items.Count; i++)
					{	
						if(cell.Items[i].LodObjects.Length <= l || cell.Items[i].LodObjects[l] == null)
						{
							continue;
						}
						ci = new CombineInstance();
						
						int matidx = -1;
						// A failed lookup skips the item without disabling its renderer here; the
						// later hide pass covers it.
						if(!lookup.TryGetValue(cell.Items[i].LodObjects[l].renderer.sharedMaterial.name, out matidx))
						{
							Core.Logger.a("material not found", null);
							continue;
						}
						
						MeshFilter mf = cell.Items[i].LodObjects[l].GetComponent<MeshFilter>();
						if(mf != null && matidx > -1)
						{
							ci.mesh = mf.sharedMesh;
							// Vertices are baked in world space through localToWorldMatrix, and
							// the new objects are created at the origin.
							ci.transform = mf.transform.localToWorldMatrix;
							geo[matidx].Add(ci);
						}
						else
						{
							Core.Logger.a("error, meshfilter/material not found", null);	
						}
						
						// after we processed mesh and material hide this lod level, lodgameobject will take care of showing the merged mesh
						cell.Items[i].LodObjects[l].renderer.enabled = false;
					}
					
					GameObject lodroot = new GameObject("grid("+x+"-"+y+")_LOD"+l);
					lodroot.transform.parent = grid_mergedroot.transform;
					lodroot.isStatic = true;
					
					// for every unique material create a gameobject (holding the combined meshes)
					for(int marray = 0; marray < lookup.Count; marray++)
					{
						if(geo[marray] == null)
						{
							Core.Logger.a("combinelist is null", null);
							continue;
						}
						
						// Splits a material's meshes into parts under the 65000 cap. partsum
						// always already includes the next mesh, so a mesh is added only if the
						// total stays under the cap. A single larger mesh still gets its own part.
						// For example, 30000, 30000 and 10000 give parts of 60000 and 10000.
						int j = 0;
						int part = 0;
						while(j < geo[marray].Count)
						{
							List<CombineInstance> partcis = new List<CombineInstance>();
							int partsum = geo[marray][j].mesh.vertexCount;
							while(j < geo[marray].Count && (partcis.Count == 0 || partsum < 65000))
							{
								partcis.Add(geo[marray][j]);
								j++;
								partsum += geo[marray][Math.Min(j, geo[marray].Count - 1)].mesh.vertexCount;
							}
							CombineInstance[] parts = partcis.ToArray();
							
							GameObject go = new GameObject();
							go.name = "grid("+x+"-"+y+")_mat"+marray+"_part"+part+"_LOD"+l;
							go.AddComponent(typeof(MeshFilter));
							go.AddComponent(typeof(MeshRenderer));
							go.GetComponent<MeshFilter>().sharedMesh = new Mesh();
							// The second argument merges all parts into one submesh, which matches
							// the single sharedMaterial set next.
							go.GetComponent<MeshFilter>().sharedMesh.CombineMeshes(parts, true);
							go.GetComponent<MeshRenderer>().sharedMaterial = materials[marray];
							go.SetActive(true);
							
							go.transform.parent = lodroot.transform;
							
							go.isStatic = true;
							
							// Only LOD 0 starts visible and casting shadows; no merged object
							// receives shadows.
							bool iscurlod = l == 0;
							go.renderer.receiveShadows = false;
							go.renderer.castShadows = iscurlod;
							go.renderer.enabled = iscurlod;
							
							cell.LodLevels[l].CombinedObjects.Add(go);
							combinecount++;
							part++;
						}
					}
					
					// A level with a single part skips its container: the part moves up to
					// grid_mergedroot, the empty container is destroyed, and the part itself goes
					// to A.
					if(lodroot.transform.childCount == 1)
					{
						Transform onlyChild = lodroot.transform.GetChild(0);
						onlyChild.parent = lodroot.transform.parent;
						lodroot.transform.parent = null;
						grid_lodscript.A(onlyChild);
						if(iseditor)
						{
							DestroyImmediate(lodroot);
						}
						else
						{
							Destroy(lodroot);
						}
					}
					else
					{
						grid_lodscript.A(lodroot.transform);
					}
					
					
					// hide the original renderers
					for(int i = 0; i < cell.Items.Count; i++)
					{
						if(cell.Items[i].LodObjects.Length > l)
						{
							if(cell.Items[i].LodObjects[l] != null)
							{
								cell.Items[i].LodObjects[l].renderer.enabled = false;
							}
						}
					}
				}

				//clean up unused merged gameobjects in scene hierarchy
				for(int i = grid_mergedroot.transform.childCount - 1; i >= 0; i--)
				{
					Transform child = grid_mergedroot.transform.GetChild(i);
					child.parent = grid_mergedroot.transform.parent;
					
					if(i == 0)
					{
						// Add a Lod component after we put the gameObjects to prevent Lod from destroying the meshes
						Lod lod = child.gameObject.AddComponent<Lod>();
						foreach(Transform lodroot in grid_lodscript.LodRoot)
						{
							lod.A(lodroot);
						}
					}
				}
				// Only the now-empty container and its own Lod component are destroyed, because
				// the children were already moved out.
				if(iseditor)
				{
					DestroyImmediate(grid_mergedroot);
				}
				else
				{
					Destroy(grid_mergedroot);
				}
			}
		}
		
		Core.Logger.e("created "+combinecount+" meshes");
		
		if(merged != null)
		{
			merged.gameObject.isStatic = true;
		}
	}

	/// <summary>
	/// Inverse of GetCellXpos/GetCellYpos at the cell middle: with CellSize 100 and mxpos 3, cell x
	/// 5 gives (5 - 3) * 100 + 50 = 250.
	/// </summary>
	public Vector2 CellCenter(int x, int y)
	{
		return new Vector2((x - mxpos) * CellSize + (CellSize * 0.5f), (y - mypos) * CellSize + (CellSize * 0.5f));
	}

	public float GetCellSize()
	{
		return CellSize;
	}
	/// <summary>
	/// Scans the cells covering the square around center, then keeps items strictly inside the
	/// radius. Indices outside the grid are skipped because GetCell returns null.
	/// </summary>
	public List<GameObject> FindObjectsInRadius(Vector2 center, float radius)
	{
		List<GameObject> res = new List<GameObject>();
		int xmin = GetCellXpos(center.x - radius), xmax = GetCellXpos(center.x + radius);
		int ymin = GetCellYpos(center.y - radius), ymax = GetCellYpos(center.y + radius);
		float radiussq = radius * radius;
		for(int x = xmin; x <= xmax; x++)
		{
			for(int y = ymin; y <= ymax; y++)
			{
				GridCell cell = grid.GetCell(x, y) as GridCell;
				if(cell != null)
				{
					foreach(GridItem2 i in cell.Items)
					{
						if((center - i.Position).SqrMagnitude() < radiussq)
						{
							res.Add(i.SourceObject);
						}
					}
				}
			}
		}
		
		return res;
	}

	/// <summary>
	/// Fields read from merged object names of the form grid(x-y)_matM_partP_LODL, as CombineCells
	/// names them.
	/// </summary>
	public class CellInfo
	{
		public GameObject Root;
		public int LodLevel;
		public int MaterialIndex;
		public int PartIndex;
		public int CellX;
		public int CellZ;
	}
	
	/// <summary>
	/// "grid(3-7)_mat1_part0_LOD2" splits into four parts. Substring(5, 9 - 6) gives "3-7", and
	/// removing the prefixes leaves "1", "0" and "2". Names with any other part count, such as
	/// "grid(3-7)_LOD2", return null.
	/// </summary>
	public CellInfo ParseCellName(GameObject go)
	{
		CellInfo res = new CellInfo();
		string[] nameparts = go.name.Split('_');
		if(nameparts.Length != 4)
		{
			Core.Logger.a("naming does not match convention", null);
			return null;
		}
		string strpos = nameparts[0].Substring(5, nameparts[0].Length-6);
		string[] pos = strpos.Split('-');
		string strmat = nameparts[1].Remove(0, 3);
		string strpart = nameparts[2].Remove(0, 4);
		string strlod = nameparts[3].Remove(0, 3);
		
		if(!int.TryParse(pos[0], out res.CellX))
		{
			return null;
		}
		if(!int.TryParse(pos[1], out res.CellZ))
		{
			return null;
		}
		if(!int.TryParse(strmat, out res.MaterialIndex))
		{
			return null;
		}
		if(!int.TryParse(strpart, out res.PartIndex))
		{
			return null;
		}
		if(!int.TryParse(strlod, out res.LodLevel))
		{
			return null;
		}
		
		res.Root = go;
		return res;
	}
	
	public void ScanChildren(bool editor = false)
	{
		// Replaces the grid, but a single or merged reference set earlier is kept if no child by
		// that name is found.
		grid = new CellMatrix();
		List<Transform> todelete = new List<Transform>();
		for(int i = 0; i < this.gameObject.transform.childCount; i++)
		{
			Transform child = this.gameObject.transform.GetChild(i);
			bool isrootChild = false;
			if(child.name.Equals("single"))
			{
				single = child;
				isrootChild = true;
			}
			if(child.name.Equals("merged"))
			{
				merged = child;
				isrootChild = true;
			}
			if(!isrootChild)
			{
				todelete.Add(child);
			}
			// Lod and LODGroup components are removed from every direct child, including the two
			// roots.
			Lod childlod = child.gameObject.GetComponent<Lod>();
			if(childlod != null)
			{
				DestroyImmediate(childlod);
			}
			LODGroup lodgroup = child.gameObject.GetComponent<LODGroup>();
			if(lodgroup != null)
			{
				DestroyImmediate(lodgroup);
			}
		}
		if(single == null)
		{
			GameObject go = new GameObject("single");
			go.transform.parent = this.gameObject.transform;
			single = go.transform;
		}
		if(merged == null)
		{
			GameObject go = new GameObject("merged");
			go.transform.parent = this.gameObject.transform;
			merged = go.transform;
		}
		foreach(Transform child in todelete)
		{
			// Other children whose names start with "grid" are treated as merged output;
			// everything else is a source object.
			if(child.name.StartsWith("grid"))
			{
				child.parent = merged;
			}
			else
			{
				child.parent = single;
			}
		}
		
		// Outside play mode with editor false, the grid is always rebuilt from the source objects.
		// Otherwise existing merged output is reused when present.
		if(!Application.isPlaying && !editor)
		{
			iseditor = true;
			PopulateSingle();
		}
		else
		{
			// if we have an exisiting hierarchy from the last place skip this, this is an optimization so we dont have to redo the merge after each save
			if(merged.childCount > 0)
			{
				PopulateMergedInCell();
			}
			else
			{
				PopulateSingle();
			}
		}
	}
	
	public void DestroyMergedChildren()
	{
		// DestroyImmediate detaches the child at once, so childCount drops on each pass; a
		// deferred Destroy would leave the count unchanged.
		while(merged.childCount > 0)
		{
			DestroyImmediate(merged.GetChild(0).gameObject);
		}
	}
	
	/// <summary>
	/// Shows only LOD 0 of each source when state is true and hides all of them when false.
	/// LodState is reset to 0 so the next UpdateSingleReferences compares against that.
	/// </summary>
	public void SetItemsVisible(bool state)
	{
		for(int x = 0; x < grid.GetWidth(); x++)
		{	
			for(int y = 0; y < grid.GetHeight(); y++)
			{
				GridCell cell = grid.GetCell(x, y) as GridCell;
				if(cell == null)
				{
						continue;
				}
				if(cell.Items == null)
				{
					continue;
				}
				cell.LodState = 0;
				foreach(GridItem2 lodi in cell.Items)
				{
						for(int l = 0; l < lodi.LodObjects.Length; l++)
						{
							if(lodi.LodObjects[l] != null)
							{
								lodi.LodObjects[l].renderer.enabled = l == 0 && state;
							}
						}
				}
			}
		}
	}
	void PopulateMergedInCell()
	{
		List<CellInfo> names = new List<CellInfo>();
		Vector2 min = new Vector2(float.MaxValue, float.MaxValue);
		Vector2 max = new Vector2(float.MinValue, float.MinValue);
		int lodlevels = 0;
		// LOD roots holding several parts are searched one level down.
		List<GameObject> mergedObjects = new List<GameObject>();
		// Collects direct children of merged that have no children, plus the children of those
		// that do.
		for(int i = merged.childCount-1; i >= 0; i--)
		{
			Transform mchild = merged.GetChild(i);
			if(mchild.childCount == 0)
			{
				mergedObjects.Add(mchild.gameObject);
			}
			for(int k = 0; k < mchild.childCount; k++)
			{
				mergedObjects.Add(mchild.GetChild(k).gameObject);
			}
		}
		for(int i = 0; i < mergedObjects.Count; i++)
		{
			CellInfo gp = ParseCellName(mergedObjects[i]);
			if(gp == null)
			{
				Core.Logger.a("error, could not parse merged cell name "+mergedObjects[i].name, null);
			}
			else
			{
				// Extents come from render bounds centers on XZ, padded by half a cell on each
				// side.
				min.x = Mathf.Min(min.x, gp.Root.renderer.bounds.center.x - CellSize * 0.5f);
				min.y = Mathf.Min(min.y, gp.Root.renderer.bounds.center.z - CellSize * 0.5f);
				max.x = Mathf.Max(max.x, gp.Root.renderer.bounds.center.x + CellSize * 0.5f);
				max.y = Mathf.Max(max.y, gp.Root.renderer.bounds.center.z + CellSize * 0.5f);
				lodlevels = Math.Max(lodlevels, gp.LodLevel + 1);
				names.Add(gp);
			}
		}
		mxpos = (int)(-min.x / CellSize);
		mypos = (int)(-min.y / CellSize);
		int xsize = (int)((max.x - min.x)/CellSize) + 1;
		int ysize = (int)((max.y - min.y)/CellSize) + 1;
		grid.SetWidth(xsize);
		grid.SetHeight(ysize);
		// Cell indices come from the parsed names, not from positions; the bounds only size the
		// grid and set the offsets.
		foreach(CellInfo gp in names)
		{
			int xpos = gp.CellX;
			int ypos = gp.CellZ;
			GridCell cell = grid.GetCell(xpos, ypos) as GridCell;
			if(cell == null)
			{
				cell = new GridCell();
				// Every new cell gets one list for each level seen across all merged objects, so a
				// missing level is an empty list.
				cell.LodLevels = new LodLevel[lodlevels];
				for(int i = 0; i < lodlevels; i++)
				{
					cell.LodLevels[i] = new LodLevel();
					cell.LodLevels[i].CombinedObjects = new List<GameObject>();
				}
				cell.LodState = 0;
			}
			cell.LodLevels[gp.LodLevel].CombinedObjects.Add(gp.Root);
			grid.SetCell(xpos, ypos, cell);
		}
	}
	/// <summary>
	/// A first pass finds the extent of child positions and sizes the grid; a second pass registers
	/// each child. With CellSize 100 and min.x -250, mxpos is 2, so an item at -250 gets
	/// (int)(-2.5) + 2 = 0. With max.x 320, the width is (int)(5.7) + 1 = 6 and that item lands in
	/// cell 5.
	/// </summary>
	void PopulateSingle()
	{
		Vector2 min = new Vector2(float.MaxValue, float.MaxValue);
		Vector2 max = new Vector2(float.MinValue, float.MinValue);
		
		for(int i = single.childCount-1; i >= 0; i--)
		{
			Transform c = single.GetChild(i);
			min.x = Mathf.Min(min.x, c.position.x);
			min.y = Mathf.Min(min.y, c.position.z);
			max.x = Mathf.Max(max.x, c.position.x);
			max.y = Mathf.Max(max.y, c.position.z);
		}
		mxpos = (int)(-min.x / CellSize);
		mypos = (int)(-min.y / CellSize);
		int xsize = (int)((max.x - min.x)/CellSize) + 1;
		int ysize = (int)((max.y - min.y)/CellSize) + 1;
		grid.SetWidth(xsize);
		grid.SetHeight(ysize);
		for(int i = single.childCount-1; i >= 0; i--)
		{
			Transform c = single.GetChild(i);
			RegisterItem(c);
		}
	}
	/// <summary>
	/// Destroys the children of single's first child one at a time with DestroyImmediate.
	/// </summary>
	void DestroySingle()
	{
		while(single.childCount > 0)
		{
			while(single.GetChild(0).childCount > 0)
			{
				DestroyImmediate(single.GetChild(0).GetChild(0).gameObject);
			}
		}
	}
	/// <summary>
	/// Enables only the objects of the given level, so a cell without that level shows nothing.
	/// Merged objects cast shadows only at level 0. Cells without merged levels fall back to their
	/// source items.
	/// </summary>
	void RemoveCellFromScene(GridCell cell, int lod)
	{
		if(cell.LodLevels != null && cell.LodLevels.Length > 0)
		{
			for(int j = 0; j < cell.LodLevels.Length; j++)
			{
				for(int k = 0; k < cell.LodLevels[j].CombinedObjects.Count; k++)
				{
					cell.LodLevels[j].CombinedObjects[k].renderer.enabled = j == lod;
					cell.LodLevels[j].CombinedObjects[k].renderer.castShadows = j == 0;
					cell.LodLevels[j].CombinedObjects[k].renderer.receiveShadows = false;
				}
			}
		}
		else if(cell.Items != null)
		{
			foreach(GridItem2 lodi in cell.Items)
			{
				for(int j = 0; j < lodi.LodObjects.Length; j++)
				{
					if(lodi.LodObjects[j] != null)
					{
						lodi.LodObjects[j].renderer.enabled = j == lod;
					}
				}
			}
		}
		else
		{
			Core.Logger.e("cell contains no single or merged items");
		}
	}
	
	/// <summary>
	/// Distances are squared: with HighRadius 300, LowRadius 800 and CellSize 100, the limits are
	/// 350² = 122500 and 850² = 722500, so a cell 500 away gets LOD 1.
	/// </summary>
	void UpdateSingleReferences(Vector2 center, Vector2 forward, bool updateAll = false)
	{
		float krad = HighRadius + (GetCellSize() * 0.5f);
		float krad_far = LowRadius + (GetCellSize() * 0.5f);
		
		krad *= krad;
		krad_far *= krad_far;
		
		int high = 0;
		for(int x = 0; x < grid.GetWidth(); x++)
		{	
			for(int y = 0; y < grid.GetHeight(); y++)
			{
				GridCell cell = grid.GetCell(x, y) as GridCell;
				if(cell == null)
				{
						continue;
				}
				Vector2 gridCellCenter = CellCenter(x, y);
				float dist = (center - gridCellCenter).SqrMagnitude();
				int lod = 0;
				if(dist > krad)
				{
					lod = dist > krad_far ? 2 : 1;
				}
				// Cells with one merged level show it up to the far limit and use LOD 1 beyond it,
				// which RemoveCellFromScene renders as nothing.
				if(cell.LodLevels != null && cell.LodLevels.Length == 1)
				{
					lod = dist > krad_far ? 1 : 0;
				}
				
				// calculate cell behind camera
				float cellDirDot = Vector2.Dot(forward, gridCellCenter - center);
				if(cellDirDot < -CellSize * 1.5)
				{
					lod = 2;
				}
				
				if(lod < 2)
				{
					high++;
				}
				
				// Visibility is touched only when the level changes, unless updateAll forces it.
				if(cell.LodState != lod || updateAll)
				{
					cell.LodState = lod;
					RemoveCellFromScene(cell, lod);
				}
			}
		}
	}
	int GetCellXpos(float x)
	{
		// The cast truncates toward zero: with CellSize 100 and mxpos 3, x = 250 gives 5 and x =
		// -50 gives 3.
		return (int)(x / CellSize) + mxpos;
	}
	int GetCellYpos(float y)
	{
		return (int)(y / CellSize) + mypos;
	}
}
