// Stands in for the physics engine's shape factory (reached as PhysicsWorld.Shapes, ShapeFactory, createFactory and aUv).
using ClientUpdate;
using UnityEngine;

namespace Physics {
    public class ShapeFactory {
        private int boxCount;

        private int meshCount;

        /// <summary>A box of the given full size.</summary>
        public CollisionShape CreateBox(Vector3D size) {
            boxCount++;
            return new BoxShape(size);
        }

        public CollisionShape createBox(Vector3D size) {
            return CreateBox(size);
        }

        public CollisionShape A(Vector3D size) {
            return CreateBox(size);
        }

        /// <summary>The shape moved by offset and turned by rotation inside its body.</summary>
        public CollisionShape A(CollisionShape shape, Vector3D offset, CameraPose rotation) {
            return new OffsetShape(shape, offset, rotation);
        }

        /// <summary>
        /// A box for a collider that is not a mesh: the transform's scale is the box size (a unit
        /// box collider), placed at the transform. Mass comes from an attached Rigidbody.
        /// </summary>
        public ShapeData CreateShape(Collider collider) {
            if (collider == null) {
                return null;
            }
            Transform transform = collider.transform;
            Rigidbody rigidbody = collider.GetComponent<Rigidbody>();
            float mass = rigidbody != null ? rigidbody.mass : 0f;
            return new ShapeData(CreateBox(new Vector3D(transform.lossyScale)), new Vector3D(transform.position), new CameraPose(transform.rotation), null, mass);
        }

        /// <summary>A mesh shape holding the mesh in world space; more meshes may be appended before Build.</summary>
        public CollisionShape CreateMeshShape(Mesh mesh, Transform transform) {
            meshCount++;
            MeshShape shape = new MeshShape();
            shape.Append(mesh, transform);
            return shape;
        }

        public CollisionShape createStaticBoxMesh(Mesh mesh, Transform transform) {
            return CreateMeshShape(mesh, transform);
        }

        public string GetStatistics() {
            return "shapes: " + boxCount + " boxes, " + meshCount + " meshes";
        }
    }
}
