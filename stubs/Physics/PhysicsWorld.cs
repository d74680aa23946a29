// Stands in for the physics engine's world: its bodies, a fixed step clock, ray casts, contact tests and the step that moves bodies.
using System.Collections.Generic;
using ClientUpdate;

namespace Physics {
    public class PhysicsWorld {
        private static readonly Vector3D Gravity = new Vector3D(0f, -9.81f, 0f);

        private readonly float ticksPerSecond;

        private readonly ShapeFactory factory = new ShapeFactory();

        private readonly List<PhysicsBody> bodies = new List<PhysicsBody>();

        /// <summary>Steps taken since the clock was reset.</summary>
        public int WorldTimeCounter;

        protected PhysicsWorld(float ticksPerSecond) {
            this.ticksPerSecond = ticksPerSecond;
        }

        public int Tick { get { return WorldTimeCounter; } }

        public int aUW { get { return WorldTimeCounter; } }

        public ShapeFactory ShapeFactory { get { return factory; } }

        public ShapeFactory Shapes { get { return factory; } }

        public ShapeFactory createFactory { get { return factory; } }

        public ShapeFactory aUv { get { return factory; } }

        public void Init() {
            bodies.Clear();
            WorldTimeCounter = 0;
        }

        public void Initialize() {
            Init();
        }

        /// <summary>Removes every body and rewinds the clock.</summary>
        public void Reset() {
            Init();
        }

        public void Restart() {
            WorldTimeCounter = 0;
        }

        public float TicksPerSecond() {
            return ticksPerSecond;
        }

        public float FixedDeltaTime() {
            return 1f / ticksPerSecond;
        }

        public float getDelay() {
            return FixedDeltaTime();
        }

        public float DeltaTime() {
            return FixedDeltaTime();
        }

        public float GetDeltaTime() {
            return FixedDeltaTime();
        }

        public float c() {
            return FixedDeltaTime();
        }

        public float SimulatedTime() {
            return WorldTimeCounter * FixedDeltaTime();
        }

        public float getTime() {
            return SimulatedTime();
        }

        public float GetTime() {
            return SimulatedTime();
        }

        public float C() {
            return SimulatedTime();
        }

        public PhysicsWorld getNativeWorld() {
            return this;
        }

        /// <summary>A body for the shape, not yet in the world. A probe is only tested through Collide.</summary>
        public PhysicsBody CreateBody(CollisionShape shape, bool isStatic, bool isProbe) {
            return new DynamicBody(shape, isStatic, isProbe);
        }

        public PhysicsBody createRigidBody(CollisionShape shape, bool isStatic, bool isProbe) {
            return CreateBody(shape, isStatic, isProbe);
        }

        public PhysicsBody A(CollisionShape shape, bool isStatic, bool isProbe) {
            return CreateBody(shape, isStatic, isProbe);
        }

        public void AddBody(PhysicsBody body) {
            if (!bodies.Contains(body)) {
                body.Frame.Remember();
                bodies.Add(body);
            }
        }

        public void addRigidBody(PhysicsBody body) {
            AddBody(body);
        }

        public void A(PhysicsBody body) {
            AddBody(body);
        }

        /// <summary>
        /// The first body the segment from..to meets (probes excluded). A disabled body only
        /// leaves the contact tests and the step, rays still meet it (the rider's ground probes
        /// cast against the ground layer it keeps switched off between its body tests). The last
        /// argument is kept for the callers; the nearest hit is always returned.
        /// </summary>
        public bool Raycast(out RayHit hit, Vector3D from, Vector3D to, bool nearest) {
            hit = default(RayHit);
            bool found = false;
            foreach (PhysicsBody body in bodies) {
                if (body.IsProbe || body.Shape == null) {
                    continue;
                }
                CameraPose rotation = body.Frame.Rotation;
                CameraPose inverse = rotation.Inverse();
                Vector3D origin = body.Frame.Position;
                float fraction;
                Vector3D normal;
                if (body.Shape.Raycast(inverse * (from - origin), inverse * (to - origin), out fraction, out normal) && (!found || fraction < hit.Fraction)) {
                    found = true;
                    hit.Fraction = fraction;
                    hit.Point = from + (to - from) * fraction;
                    hit.Normal = rotation * normal;
                    hit.Body = body;
                    hit.Info = body.Material;
                }
            }
            return found;
        }

        public bool A(out RayHit hit, Vector3D from, Vector3D to, bool nearest) {
            return Raycast(out hit, from, to, nearest);
        }

        /// <summary>
        /// Fills body.Contacts with where the body's box overlaps the other enabled bodies (probes
        /// excluded). Each contact normal points towards the body.
        /// </summary>
        public void Collide(PhysicsBody body) {
            body.Contacts.Clear();
            Vector3D localCenter;
            CameraPose localRotation;
            Vector3D half;
            if (body.Shape == null || !body.Shape.GetBox(out localCenter, out localRotation, out half)) {
                return;
            }
            Vector3D center = body.Frame.Position + body.Frame.Rotation * localCenter;
            CameraPose boxRotation = body.Frame.Rotation * localRotation;
            List<Vector3D> corners = new List<Vector3D>();
            foreach (PhysicsBody other in bodies) {
                if (other == body || !other.Enabled || other.IsProbe || other.Shape == null || (other.CollisionMask & body.CollisionMask) == 0L) {
                    continue;
                }
                CameraPose inverse = other.Frame.Rotation.Inverse();
                Vector3D c = inverse * (center - other.Frame.Position);
                CameraPose r = inverse * boxRotation;
                Vector3D[] axes = { r * new Vector3D(1f, 0f, 0f), r * new Vector3D(0f, 1f, 0f), r * new Vector3D(0f, 0f, 1f) };
                Vector3D reach = new Vector3D(
                    System.Math.Abs(axes[0].X) * half.X + System.Math.Abs(axes[1].X) * half.Y + System.Math.Abs(axes[2].X) * half.Z,
                    System.Math.Abs(axes[0].Y) * half.X + System.Math.Abs(axes[1].Y) * half.Y + System.Math.Abs(axes[2].Y) * half.Z,
                    System.Math.Abs(axes[0].Z) * half.X + System.Math.Abs(axes[1].Z) * half.Y + System.Math.Abs(axes[2].Z) * half.Z);
                corners.Clear();
                other.Shape.CollectTriangles(c - reach, c + reach, corners);
                for (int i = 0; i + 2 < corners.Count; i += 3) {
                    BodyContact contact = BoxTriangle(c, axes, half, corners[i], corners[i + 1], corners[i + 2]);
                    if (contact != null) {
                        contact.Normal = other.Frame.Rotation * contact.Normal;
                        contact.Point = other.Frame.Rotation * contact.Point + other.Frame.Position;
                        contact.Info = other.Material;
                        contact.Body = other;
                        body.Contacts.Add(contact);
                    }
                }
            }
        }

        /// <summary>Overlap of a box with a triangle, tested on the triangle's plane and the box axes.</summary>
        private static BodyContact BoxTriangle(Vector3D center, Vector3D[] axes, Vector3D half, Vector3D a, Vector3D b, Vector3D c) {
            Vector3D normal = Vector3D.Cross(b - a, c - a);
            if (normal.B() < 1e-9f) {
                return null;
            }
            float distance = normal.Dot(center - a);
            if (distance < 0f) {
                normal = -normal;
                distance = -distance;
            }
            float radius = half.X * System.Math.Abs(normal.Dot(axes[0])) + half.Y * System.Math.Abs(normal.Dot(axes[1])) + half.Z * System.Math.Abs(normal.Dot(axes[2]));
            float depth = radius - distance;
            if (depth <= 0f) {
                return null;
            }
            for (int i = 0; i < 3; i++) {
                float pa = axes[i].Dot(a - center);
                float pb = axes[i].Dot(b - center);
                float pc = axes[i].Dot(c - center);
                float extent = half.A(i);
                if (System.Math.Min(pa, System.Math.Min(pb, pc)) > extent || System.Math.Max(pa, System.Math.Max(pb, pc)) < -extent) {
                    return null;
                }
            }
            BodyContact contact = new BodyContact();
            contact.Normal = normal;
            contact.Depth = depth;
            contact.Point = ClosestOnTriangle(center, a, b, c);
            return contact;
        }

        private static Vector3D ClosestOnTriangle(Vector3D p, Vector3D a, Vector3D b, Vector3D c) {
            Vector3D ab = b - a, ac = c - a, ap = p - a;
            float d1 = ab.Dot(ap), d2 = ac.Dot(ap);
            if (d1 <= 0f && d2 <= 0f) return a;
            Vector3D bp = p - b;
            float d3 = ab.Dot(bp), d4 = ac.Dot(bp);
            if (d3 >= 0f && d4 <= d3) return b;
            float vc = d1 * d4 - d3 * d2;
            if (vc <= 0f && d1 >= 0f && d3 <= 0f) return a + ab * (d1 / (d1 - d3));
            Vector3D cp = p - c;
            float d5 = ab.Dot(cp), d6 = ac.Dot(cp);
            if (d6 >= 0f && d5 <= d6) return c;
            float vb = d5 * d2 - d1 * d6;
            if (vb <= 0f && d2 >= 0f && d6 <= 0f) return a + ac * (d2 / (d2 - d6));
            float va = d3 * d6 - d5 * d4;
            if (va <= 0f && (d4 - d3) >= 0f && (d5 - d6) >= 0f) return b + (c - b) * ((d4 - d3) / ((d4 - d3) + (d5 - d6)));
            float denom = 1f / (va + vb + vc);
            return a + ab * (vb * denom) + ac * (vc * denom);
        }

        /// <summary>
        /// One fixed step: motors, then gravity and the applied forces move every dynamic body
        /// (semi-implicit Euler), then each is pushed out of what it overlaps; forces are cleared.
        /// </summary>
        public void step() {
            float dt = FixedDeltaTime();
            ApplyMotors(dt);
            foreach (PhysicsBody body in bodies) {
                body.Frame.Remember();
                if (body.IsStatic || body.IsProbe || !body.Enabled) {
                    body.Force = Vector3D.Zero;
                    body.Torque = Vector3D.Zero;
                    continue;
                }
                Vector3D acceleration = body.Force / body.Mass;
                if (body.UsesGravity) {
                    acceleration += Gravity;
                }
                body.Velocity += acceleration * dt;
                body.AngularVelocity += body.AngularAcceleration(body.Torque) * dt;
                body.Velocity *= System.Math.Max(0f, 1f - body.LinearDamping * dt);
                body.AngularVelocity *= System.Math.Max(0f, 1f - body.AngularDamping * dt);
                body.Frame.Position += body.Velocity * dt;
                body.Frame.Rotation = Spin(body.Frame.Rotation, body.AngularVelocity, dt);
                body.Force = Vector3D.Zero;
                body.Torque = Vector3D.Zero;
                Resolve(body, dt);
            }
            WorldTimeCounter++;
        }

        /// <summary>Called at the start of a step; the constraint host drives its motors here.</summary>
        protected virtual void ApplyMotors(float dt) {
        }

        private static CameraPose Spin(CameraPose q, Vector3D w, float dt) {
            CameraPose spin = new CameraPose(w.X, w.Y, w.Z, 0f) * q;
            q = q.Normalized();
            return new CameraPose(q.X + spin.X * 0.5f * dt, q.Y + spin.Y * 0.5f * dt, q.Z + spin.Z * 0.5f * dt, q.W + spin.W * 0.5f * dt).Normalized();
        }

        /// <summary>Pushes the body out along its deepest contact a few times and stops its speed into that surface.</summary>
        private void Resolve(PhysicsBody body, float dt) {
            for (int pass = 0; pass < 4; pass++) {
                Collide(body);
                BodyContact deepest = null;
                foreach (BodyContact contact in body.Contacts) {
                    if (deepest == null || contact.Depth > deepest.Depth) {
                        deepest = contact;
                    }
                }
                if (deepest == null) {
                    break;
                }
                body.Frame.Position += deepest.Normal * deepest.Depth;
                float into = body.Velocity.Dot(deepest.Normal);
                if (into < 0f) {
                    body.Velocity -= deepest.Normal * (into * (1f + body.Bounce));
                    Vector3D slide = body.Velocity - deepest.Normal * body.Velocity.Dot(deepest.Normal);
                    float speed = slide.Length();
                    float friction = deepest.Info != null ? deepest.Info.Friction : 0.5f;
                    float loss = -into * friction;
                    if (speed > 0f) {
                        body.Velocity -= slide * (System.Math.Min(loss, speed) / speed);
                    }
                }
            }
            body.Contacts.Clear();
        }
    }
}
