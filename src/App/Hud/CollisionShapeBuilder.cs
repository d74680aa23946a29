/*
 * Turns the level's Unity colliders into bodies in the custom physics world, with one body list
 * per collision layer. LoadCollisionData runs LoadLayer for the ground, the world obstacles and
 * the current track's obstacles. Each layer is read from a protobuf file under the track's Physic
 * resources, or rebuilt from the scene colliders in the editor or when the file can't be used; the
 * editor then writes the rebuilt data back to Assets. AddShapes turns shape data into bodies kept
 * in Shapes, and AddShapesToWorld must run afterwards to hand those bodies to the world.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using App.Configuration;
using App2;
using ClientUpdate;
using Physics;
using UnityEngine;
using Logger = Core.Logger;

namespace App.Hud
{
	public class CollisionShapeBuilder
	{
		private const string ObstaclesFile = "obstacles.bytes";

		private const string TerrainFile = "terrain.bytes";

		private const string Extension = ".bytes";

		/// <summary>
		/// Indexed by (int)CollisionLayer. The constructor allocates three slots, and a slot stays
		/// null until AddShapes fills that layer.
		/// </summary>
		public List<PhysicsBody>[] Shapes;

		private string trackName;

		private LevelSetup levelSetup;

		private PhysicsWorld world;

		private string trackObstaclesName;

		private FeatureMaterialList featureMaterials;

		protected ContactInfo heavyStyle = new ContactInfo(2, 0.85f);

		/// <summary>
		/// Default contact materials chosen by layer in AddShapes: ground bodies get groundStyle
		/// and both obstacle layers get obstacleStyle. A feature material found for the shape's
		/// MaterialIndex overrides either default.
		/// </summary>
		protected ContactInfo obstacleStyle = new ContactInfo(1, 0.85f);

		protected ContactInfo groundStyle = new ContactInfo(0, 0.85f);

		/// <summary>
		/// Groups mesh colliders by PhysicMaterial during BuildShapes, so each material ends up as
		/// one merged mesh shape.
		/// </summary>
		private MaterialShapeCache shapeCache = new MaterialShapeCache();

		public CollisionShapeBuilder(PhysicsWorld world, string trackName, string trackObstaclesName, LevelSetup levelSetup, FeatureMaterialList featureMaterials)
		{
			this.world = world;
			this.trackObstaclesName = trackObstaclesName;
			this.trackName = trackName;
			this.levelSetup = levelSetup;
			Shapes = new List<PhysicsBody>[3];
			this.featureMaterials = featureMaterials;
		}

		/// <summary>
		/// Only bodies already created by LoadCollisionData are added. Layers that loaded nothing
		/// still have null slots and are skipped.
		/// </summary>
		public void AddShapesToWorld()
		{
			foreach (List<PhysicsBody> bodies in Shapes)
			{
				if (bodies != null)
				{
					foreach (PhysicsBody body in bodies)
					{
						world.AddBody(body);
					}
				}
			}
		}

		/// <summary>
		/// Each LoadLayer call sits before '&amp;&amp; loaded', so a failing layer doesn't stop the
		/// later layers from loading. The statistics are logged once, after all three layers.
		/// </summary>
		public bool LoadCollisionData()
		{
			bool loaded = true;
			loaded = LoadLayer(CollisionLayer.Ground, TerrainFile, levelSetup.GroundCollision) && loaded;
			loaded = LoadLayer(CollisionLayer.WorldObstacles, ObstaclesFile, levelSetup.WorldObstacles) && loaded;
			// The track obstacles file is named after trackObstaclesName instead of a fixed
			// constant, and its single root is the current track's Obstacles object.
			loaded = LoadLayer(CollisionLayer.Obstacles, trackObstaclesName + Extension, new List<GameObject> { levelSetup.GetCurrentTrack().Obstacles }) && loaded;
			Logger.Info(LogCat.PHYSICS, world.ShapeFactory.GetStatistics());
			return loaded;
		}

		/// <summary>
		/// A layer with no scene roots loads nothing and counts as success. In a player build the
		/// serialized file is used if it yields a non-empty list; otherwise an error is logged and
		/// the shapes are rebuilt from the roots. In the editor the file is read but always
		/// replaced by a fresh build, which is then saved, so changes to scene colliders are picked
		/// up.
		/// </summary>
		private bool LoadLayer(CollisionLayer layer, string fileName, List<GameObject> roots)
		{
			if (roots == null || roots.Count == 0)
			{
				return true;
			}
			List<ShapeData> shapes = LoadShapes(fileName);
			if (shapes == null && !Application.isEditor)
			{
				Logger.Error("Could not deserialize " + fileName, null);
			}
			if (Application.isEditor || shapes == null)
			{
				shapes = new List<ShapeData>();
				BuildShapes(roots, shapes);
				if (Application.isEditor)
				{
					SaveShapes(fileName, shapes);
				}
			}
			AddShapes(layer, shapes);
			return true;
		}

		/// <summary>
		/// Toggles the physics bodies of one layer, unlike SetCollisionEnabled, which toggles Unity
		/// colliders. A layer that was never loaded is ignored.
		/// </summary>
		public void SetShapesEnabled(CollisionLayer layer, bool enabled)
		{
			if (Shapes[(int)layer] == null)
			{
				return;
			}
			for (int i = 0; i < Shapes[(int)layer].Count; i++)
			{
				Shapes[(int)layer][i].SetEnabled(enabled);
			}
		}

		/// <summary>
		/// Switches the Unity colliders of all three layers on or off. The physics bodies built
		/// from those colliders are left as they are.
		/// </summary>
		public void SetCollisionEnabled(bool enabled)
		{
			SetCollidersEnabled(levelSetup.GroundCollision, enabled);
			SetCollidersEnabled(levelSetup.WorldObstacles, enabled);
			SetCollidersEnabled(new List<GameObject> { levelSetup.GetCurrentTrack().Obstacles }, enabled);
		}

		/// <summary>
		/// Creates one body per shape and appends it to the layer's existing list, so loading a
		/// layer twice keeps the earlier bodies too. Bodies are not added to the world here;
		/// AddShapesToWorld does that.
		/// </summary>
		private void AddShapes(CollisionLayer layer, IEnumerable<ShapeData> shapes)
		{
			if (Shapes == null || Shapes.Length == 0)
			{
				Logger.Info(LogCat.PHYSICS, "collision objects list not initialized");
				return;
			}
			if (shapes == null)
			{
				return;
			}
			List<PhysicsBody> bodies = Shapes[(int)layer];
			if (bodies == null)
			{
				bodies = new List<PhysicsBody>();
			}
			foreach (ShapeData data in shapes)
			{
				// The flag passed here is true exactly when the mass is zero, and only a nonzero
				// mass is applied with SetMass below. Merged mesh shapes from BuildShapes always
				// carry mass 0.
				PhysicsBody body = world.CreateBody(data.Shape, data.Mass == 0f, false);
				body.Transform.SetPosition(data.Position);
				body.Transform.SetOrientation(data.Orientation);
				body.UpdateTransform();
				if (data.Mass != 0f)
				{
					body.SetMass(data.Mass);
				}
				switch (layer)
				{
				case CollisionLayer.Ground:
					body.SetMaterial(groundStyle);
					break;
				case CollisionLayer.WorldObstacles:
				case CollisionLayer.Obstacles:
					body.SetMaterial(obstacleStyle);
					body.CollisionMask = 15L;
					break;
				}
				// The per-shape material wins over the layer default whenever MaterialIndex
				// resolves to a non-null entry.
				if (featureMaterials != null)
				{
					ContactInfo material = featureMaterials.GetKeyForIndex(data.MaterialIndex);
					if (material != null)
					{
						body.SetMaterial(material);
					}
				}
				// A shape tagged with a scheduler id is registered with the scene FrameScheduler
				// that has the same id. If several shapes share an id, that scheduler's ShapeData
				// ends up holding the last one.
				FrameScheduler scheduler = FindScheduler(data.SchedulerId);
				if (scheduler != null)
				{
					scheduler.Register(body);
					scheduler.ShapeData = data;
				}
				bodies.Add(body);
			}
			Shapes[(int)layer] = bodies;
		}

		/// <summary>
		/// Negative ids mean no scheduler. Each call scans every FrameScheduler in the scene and
		/// returns the first one with a matching Id, or null.
		/// </summary>
		private FrameScheduler FindScheduler(int id)
		{
			if (id < 0)
			{
				return null;
			}
			FrameScheduler[] schedulers = UnityEngine.Object.FindObjectsOfType<FrameScheduler>();
			if (schedulers == null)
			{
				return null;
			}
			return schedulers.FirstOrDefault(scheduler => id == scheduler.Id);
		}

		/// <summary>
		/// Primitive colliders become one shape each, tagged with their scheduler id and material
		/// index. Mesh colliders are merged into one mesh per PhysicMaterial, and null materials
		/// share their own mesh. The merged meshes are appended after all primitives.
		/// </summary>
		private void BuildShapes(List<GameObject> roots, List<ShapeData> shapes)
		{
			// Clearing the cache first keeps meshes from a previously built layer out of this
			// layer's merge.
			shapeCache.Clear();
			List<Collider> colliders = new List<Collider>();
			foreach (GameObject root in roots)
			{
				if (root == null)
				{
					continue;
				}
				colliders.AddRange(root.GetComponentsInChildren<Collider>());
			}
			foreach (Collider collider in colliders)
			{
				if (collider == null)
				{
					continue;
				}
				// An enabled collider would also be simulated by Unity's own physics, so it is
				// switched off once its data is taken.
				if (collider.enabled)
				{
					Logger.Warning(LogCat.PHYSICS, "Collider on '" + collider.gameObject.name + "' is enabled, thus part of PhysX.", collider.gameObject);
					collider.enabled = false;
				}
				MeshCollider meshCollider = collider as MeshCollider;
				if (meshCollider == null)
				{
					ShapeData shape = world.ShapeFactory.CreateShape(collider);
					FrameScheduler scheduler = collider.gameObject.GetComponent<FrameScheduler>();
					if (shape == null)
					{
						Logger.Warning(LogCat.PHYSICS, "could not create physics shape for " + collider.gameObject.name, null);
						continue;
					}
					if (scheduler != null)
					{
						shape.SchedulerId = scheduler.Id;
					}
					if (collider.sharedMaterial != null && featureMaterials != null)
					{
						shape.MaterialIndex = featureMaterials.IndexOfPhysicMaterial(collider.sharedMaterial);
					}
					shapes.Add(shape);
				}
				else
				{
					if (meshCollider.GetComponent<Rigidbody>() != null)
					{
						Logger.Warning(LogCat.PHYSICS, "Mesh collider on '" + meshCollider.gameObject.name + "' is dynamic (i.e. has a Rigidbody), will be treated as static!", meshCollider.gameObject);
					}
					// The first mesh for a material creates the shape, and later meshes with that
					// material are appended with their own transform. Because a Rigidbody is
					// ignored, moving mesh colliders are baked in place.
					MeshShape meshShape = shapeCache.GetShape(meshCollider.sharedMaterial);
					if (meshShape == null)
					{
						meshShape = world.ShapeFactory.CreateMeshShape(meshCollider.sharedMesh, meshCollider.transform) as MeshShape;
						shapeCache.AddShape(meshCollider.sharedMaterial, meshShape);
					}
					else
					{
						meshShape.Append(meshCollider.sharedMesh, meshCollider.transform);
					}
				}
			}
			List<PhysicMaterial> materials = shapeCache.GetMaterials();
			foreach (PhysicMaterial material in materials)
			{
				MeshShape meshShape = shapeCache.GetShape(material);
				// Each merged mesh is built with a grid box size of 4. It is then wrapped in a
				// fresh MeshShape that carries only the built Mesh, with null for the three
				// optional values and mass 0, so AddShapes skips SetMass for it.
				meshShape.GridBoxSize = 4f;
				meshShape.Build();
				MeshShape copy = new MeshShape();
				copy.Mesh = meshShape.Mesh;
				ShapeData data = new ShapeData(copy, (Vector3D?)null, (CameraPose?)null, (Vector3D?)null, 0f);
				if (material != null && featureMaterials != null)
				{
					data.MaterialIndex = featureMaterials.IndexOfPhysicMaterial(material);
				}
				shapes.Add(data);
			}
		}

		/// <summary>
		/// Reads Physic/&lt;trackName&gt;/&lt;fileName&gt; through ResourceLoader and deserializes
		/// it with protobuf. Returns null for a missing asset, a deserialization exception or an
		/// empty list, and LoadLayer treats all three cases the same way.
		/// </summary>
		private List<ShapeData> LoadShapes(string fileName)
		{
			string path = "Physic/" + trackName + "/" + fileName;
			TextAsset asset = ResourceLoader.Load((ScreenContext)null, path) as TextAsset;
			if (asset == null)
			{
				Logger.Error("PhysicTrack.Load: could not open file " + path, null);
				return null;
			}
			List<ShapeData> shapes;
			using (MemoryStream stream = new MemoryStream(asset.bytes))
			{
				try
				{
					shapes = ProtoBuf.Serializer.Deserialize<List<ShapeData>>(stream);
				}
				catch (System.Exception ex)
				{
					Logger.Error("Could not deserialize '" + path + "'\n" + ex.Message + ", " + ex.StackTrace, null);
					return null;
				}
			}
			if (shapes == null || shapes.Count == 0)
			{
				Logger.Error("PhysicTrack.Load: loaded shapes for " + path + " are empty", null);
				return null;
			}
			return shapes;
		}

		/// <summary>
		/// Writes to the project's Assets/Physic/&lt;trackName&gt; folder, creating it when needed;
		/// FileMode.Create overwrites any older file. A serialization exception is logged and not
		/// rethrown.
		/// </summary>
		private void SaveShapes(string fileName, List<ShapeData> shapes)
		{
			Logger.Info(LogCat.PHYSICS, "serializing physics to " + fileName);
			if (!Directory.Exists("Assets/Physic/" + trackName))
			{
				Directory.CreateDirectory("Assets/Physic/" + trackName);
			}
			using (FileStream stream = new FileStream("Assets/Physic/" + trackName + "/" + fileName, FileMode.Create, FileAccess.Write, FileShare.None))
			{
				try
				{
					ProtoBuf.Serializer.Serialize(stream, shapes);
					Logger.Info(LogCat.PHYSICS, "serialized terrain");
				}
				catch (System.Exception ex)
				{
					Logger.Error(ex.Message, null);
				}
				stream.Close();
			}
		}

		/// <summary>
		/// Sets enabled on every collider under the roots, skipping null roots and colliders
		/// already in the wanted state. It also empties the mesh cache.
		/// </summary>
		private void SetCollidersEnabled(List<GameObject> roots, bool enabled)
		{
			shapeCache.Clear();
			List<Collider> colliders = new List<Collider>();
			foreach (GameObject root in roots)
			{
				if (root == null)
				{
					continue;
				}
				colliders.AddRange(root.GetComponentsInChildren<Collider>());
			}
			foreach (Collider collider in colliders)
			{
				if (collider != null && collider.enabled != enabled)
				{
					collider.enabled = enabled;
				}
			}
		}

		/// <summary>
		/// Maps each PhysicMaterial to the merged MeshShape being built for it. Dictionary keys
		/// can't be null, so the mesh for the null material is kept in its own field.
		/// </summary>
		private class MaterialShapeCache
		{
			private MeshShape nullMaterialShape;

			private Dictionary<PhysicMaterial, MeshShape> shapes;

			public MaterialShapeCache()
			{
				shapes = new Dictionary<PhysicMaterial, MeshShape>();
			}

			public void Clear()
			{
				shapes.Clear();
				nullMaterialShape = null;
			}

			public MeshShape GetShape(PhysicMaterial material)
			{
				if (material == null)
				{
					return nullMaterialShape;
				}
				MeshShape shape;
				if (!shapes.TryGetValue(material, out shape))
				{
					return null;
				}
				return shape;
			}

			/// <summary>
			/// BuildShapes adds a material only after GetShape has returned null for it. A second
			/// non-null add would make Dictionary.Add throw, and a second null add is logged and
			/// dropped.
			/// </summary>
			public void AddShape(PhysicMaterial material, MeshShape shape)
			{
				if (material == null)
				{
					if (nullMaterialShape != null)
					{
						Logger.Error("Null PhysicMaterial already as JitterTriangleMesh assigned", null);
						return;
					}
					nullMaterialShape = shape;
				}
				else
				{
					shapes.Add(material, shape);
				}
			}

			/// <summary>
			/// Dictionary materials come first; null is appended last, and only when a
			/// null-material mesh exists.
			/// </summary>
			public List<PhysicMaterial> GetMaterials()
			{
				List<PhysicMaterial> materials = new List<PhysicMaterial>();
				materials.AddRange(shapes.Keys);
				if (nullMaterialShape != null)
				{
					materials.Add(null);
				}
				return materials;
			}
		}

		public enum CollisionLayer
		{
			Ground = 0,
			WorldObstacles = 1,
			Obstacles = 2,
			Extra = 3,
		}
	}
}
