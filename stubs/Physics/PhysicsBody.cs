// Stands in for the physics engine's rigid body: a shape with a pose, mass, velocity and the forces applied to it.
using System.Collections.Generic;
using ClientUpdate;

namespace Physics {
    public class PhysicsBody {
        internal readonly CollisionShape Shape;

        internal readonly bool IsStatic;

        /// <summary>A probe is only tested on demand (PhysicsWorld.Collide); rays and other bodies pass through it.</summary>
        internal readonly bool IsProbe;

        internal bool Enabled = true;

        internal ContactInfo Material;

        internal float Mass = 1f;

        internal Vector3D Inertia = new Vector3D(1f, 1f, 1f);

        internal Vector3D Velocity;

        internal Vector3D AngularVelocity;

        internal Vector3D Force;

        internal Vector3D Torque;

        internal float LinearDamping;

        internal float AngularDamping;

        internal bool UsesGravity = true;

        internal float Bounce;

        internal bool ApplyingForces;

        private readonly BodyTransform frame = new BodyTransform();

        private readonly List<BodyContact> contacts = new List<BodyContact>();

        public long CollisionMask = -1L;

        public object Tag;

        internal PhysicsBody(CollisionShape shape, bool isStatic, bool isProbe) {
            Shape = shape;
            IsStatic = isStatic;
            IsProbe = isProbe;
            Vector3D center;
            CameraPose rotation;
            Vector3D half;
            if (shape != null && shape.GetBox(out center, out rotation, out half)) {
                SetMassProperties(1f, BoxInertia(half * 2f, 1f));
            }
        }

        public BodyTransform Frame { get { return frame; } }

        public BodyTransform Transform { get { return frame; } }

        public BodyTransform shapeOffset { get { return frame; } }

        public BodyTransform aUH { get { return frame; } }

        /// <summary>The contacts found by the last PhysicsWorld.Collide of this body.</summary>
        public List<BodyContact> Contacts { get { return contacts; } }

        public bool HasContacts { get { return contacts.Count > 0; } }

        /// <summary>Call after moving the body; the world reads the pose as it is, so nothing is cached.</summary>
        public void Refresh() {
        }

        public void UpdateTransform() {
            Refresh();
        }

        public void SetEnabled(bool enabled) {
            Enabled = enabled;
        }

        public void SetMaterial(ContactInfo material) {
            Material = material;
        }

        public void SetMass(float mass) {
            Vector3D center;
            CameraPose rotation;
            Vector3D half;
            if (Shape != null && Shape.GetBox(out center, out rotation, out half)) {
                SetMassProperties(mass, BoxInertia(half * 2f, mass));
            } else {
                SetMassProperties(mass, new Vector3D(mass, mass, mass));
            }
        }

        /// <summary>Mass and the inertia about the body's own x, y and z axes.</summary>
        public void A(float mass, Vector3D inertia) {
            SetMassProperties(mass, inertia);
        }

        public float GetMass() {
            return Mass;
        }

        public float b() {
            return Mass;
        }

        /// <summary>Linear and angular damping, the fraction of speed lost per second.</summary>
        public void A(float linear, float angular) {
            LinearDamping = linear;
            AngularDamping = angular;
        }

        /// <summary>Whether gravity pulls the body.</summary>
        public void A(bool gravity) {
            UsesGravity = gravity;
        }

        /// <summary>How much of the speed into a surface bounces back, 0..1.</summary>
        public void A(float restitution) {
            Bounce = restitution;
        }

        /// <summary>Marks the start (true) and end (false) of a pass that applies forces.</summary>
        public void a(bool applying) {
            ApplyingForces = applying;
        }

        public void A(Vector3D force) {
            Force += force;
        }

        public void addForce(Vector3D force) {
            A(force);
        }

        public void AddForceAtPoint(Vector3D point, Vector3D force) {
            Force += force;
            Torque += Vector3D.Cross(point - frame.Position, force);
        }

        public Vector3D D() {
            return Velocity;
        }

        public Vector3D getVelocity() {
            return Velocity;
        }

        public void c(Vector3D velocity) {
            Velocity = velocity;
        }

        public void setVelocity(Vector3D velocity) {
            Velocity = velocity;
        }

        public Vector3D B() {
            return AngularVelocity;
        }

        public Vector3D getAngularVelocity() {
            return AngularVelocity;
        }

        public void B(Vector3D angularVelocity) {
            AngularVelocity = angularVelocity;
        }

        public void setAngularVelocity(Vector3D angularVelocity) {
            AngularVelocity = angularVelocity;
        }

        public Vector3D GetVelocityAtPoint(Vector3D point) {
            return Velocity + Vector3D.Cross(AngularVelocity, point - frame.Position);
        }

        private void SetMassProperties(float mass, Vector3D inertia) {
            Mass = mass > 0f ? mass : 1f;
            Inertia = inertia;
        }

        private static Vector3D BoxInertia(Vector3D size, float mass) {
            float x = size.X * size.X, y = size.Y * size.Y, z = size.Z * size.Z;
            return new Vector3D((y + z) * mass / 12f, (x + z) * mass / 12f, (x + y) * mass / 12f);
        }

        /// <summary>Spin change per unit of torque about a world axis (unit length).</summary>
        internal float InverseInertiaAbout(Vector3D axis) {
            Vector3D local = frame.Rotation.Inverse() * axis;
            float inverse = 0f;
            if (Inertia.X > 0f) inverse += local.X * local.X / Inertia.X;
            if (Inertia.Y > 0f) inverse += local.Y * local.Y / Inertia.Y;
            if (Inertia.Z > 0f) inverse += local.Z * local.Z / Inertia.Z;
            return inverse;
        }

        /// <summary>Spin change from a world torque.</summary>
        internal Vector3D AngularAcceleration(Vector3D torque) {
            CameraPose rotation = frame.Rotation;
            Vector3D local = rotation.Inverse() * torque;
            local = new Vector3D(Inertia.X > 0f ? local.X / Inertia.X : 0f, Inertia.Y > 0f ? local.Y / Inertia.Y : 0f, Inertia.Z > 0f ? local.Z / Inertia.Z : 0f);
            return rotation * local;
        }
    }

    public class DynamicBody : PhysicsBody {
        internal int SleepTime;

        /// <summary>The engine's body kind number, stored for the caller.</summary>
        public int bodyType;

        internal DynamicBody(CollisionShape shape, bool isStatic, bool isProbe) : base(shape, isStatic, isProbe) {
        }

        /// <summary>This body, as joints and motors take it.</summary>
        public PhysicsBody bodyFrame { get { return this; } }

        public PhysicsBody aty { get { return this; } }

        public void setMaterial(ContactInfo material) {
            SetMaterial(material);
        }

        /// <summary>Takes the current pose as the start of blending, after the body was placed.</summary>
        public void rebound() {
            Frame.Remember();
        }

        public void setSleepTime(int steps) {
            SleepTime = steps;
        }
    }
}
