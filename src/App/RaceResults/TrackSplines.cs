/*
 * Runs a small fixed-step physics simulation inside Unity components and copies its results onto
 * scene objects. SplineVehicleRig's OnEnable builds a world from the mesh lists in a
 * RigCollisionSources on the same object, adds a box body posed like Carriage, and binds a
 * PathRunner to the spline and the world. Its Update turns keyboard or tilt-and-button input into
 * runner and vehicle inputs, steps the world enough times to catch up with frame time, then writes
 * interpolated poses to Carriage and CameraMount. SplinePairRig steps the same way for two boxes
 * joined by a BodyPairConstraint over a ground box.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Linq;
using UnityEngine;
using Physics;
using Core;
using App2;
using ClientUpdate;
using Dynamics;
using App.Configuration;
using App.Hud;
using Startup;




namespace App.RaceResults
{
    public class SplineVehicleRig : MonoBehaviour
    {
        public GameObject Carriage;
        public GameObject CameraMount;
        public DSplineController Spline;
        public GameObject PathMarker;
        public GameObject SecondaryMarker;

        private PhysicsBody terr;
        private PhysicsWorld world;
        /// <summary>
        /// Seconds of frame time accumulated since OnEnable, compared with the world's own clock to
        /// decide how many fixed steps are owed.
        /// </summary>
        private float time = 0f;
        private VehicleController Character;
        /// <summary>
        /// Created with no sampler or transform; OnEnable fills in TrackSampler and PlayerTransform
        /// only once both spline checks pass.
        /// </summary>
        private PathRunner lltrack = new PathRunner(null, null);
        private PhysicsBody chara;

        public void OnEnable()
        {
            Logger.LogDebug("OnEnable");

            // A fresh world is built on every enable, and the accumulated time restarts at zero
            // with it.
            world = new ConstraintHost(50f);
            world.Initialize();
            time = 0f;

            // Requires a RigCollisionSources on the same GameObject, because sources is
            // dereferenced on the next line without a null check.
            RigCollisionSources sources = GetComponent<RigCollisionSources>();

            // Each list is merged into a single collision shape. A null result, already logged, is
            // skipped, so a category with no meshes does not stop setup.
            List<CollisionShape> shapes1 = ConvertFromUnity(sources.FloorMeshes);
            if (shapes1 != null)
                CreateBodies(shapes1);


            List<CollisionShape> shapes2 = ConvertFromUnity(sources.ObstacleMeshes);
            if (shapes2 != null)
                CreateBodies(shapes2);

            List<CollisionShape> shapes3 = ConvertFromUnity(sources.BlockMeshes);
            if (shapes3 != null)
                CreateBodies(shapes3);


            ContactInfo matd = new ContactInfo(1, 0.85f);
            CollisionShape terrainShape = world.createFactory.createBox(new Vector3D(100, 1, 100));
            PhysicsBody terrainBody = world.createRigidBody(terrainShape, true, false);
            terrainBody.shapeOffset.addPosition(new Vector3D(0, -.5f, 0));
            // The carriage box is sized from Carriage's local scale and placed at its world
            // position and rotation, so the body starts where the scene object stands.
            CollisionShape carriageShape = world.createFactory.createBox(new Vector3D(Carriage.transform.localScale));
            DynamicBody carriageBody = world.createRigidBody(carriageShape, false, false) as DynamicBody;
            terr = carriageBody;
            carriageBody.shapeOffset.set(new Vector3D(Carriage.transform.position), new CameraPose(Carriage.transform.rotation));
            carriageBody.rebound();
            carriageBody.bodyType = 2;
            carriageBody.setMaterial(matd);
            carriageBody.setSleepTime(10);
            world.addRigidBody(carriageBody);


            // Without a spline, or if its interpolator is still null after Start, setup stops here
            // and the runner gets no sampler, although the world and the carriage already exist.
            if (Spline == null)
            {
                Logger.LogError("Sline == null", null);
                return;
            }
            Spline.Start();
            if (Spline.SplineInterp == null)
            {
                Logger.LogError("Spline.SplineInterp == null", null);
                return;
            }
            lltrack.TrackSampler = new SplineFollower(Spline, 1f, false, false);


            lltrack.PlayerTransform = CameraMount.transform;
            lltrack.LaneOffset = 30;
            lltrack.AttachPhysics(world);

        }

        /// <summary>
        /// Tilt-and-button input. Sideways acceleration is clamped to [-1, 1], so 1.7 becomes 1 and
        /// -0.4 stays -0.4. Holding the first mouse button sets PendingDrop to 0 and
        /// SpeedMultiplier to 1, and releasing it gives 1 and 0. This path does not write
        /// slowInput, tiltInput or hopInput.
        /// </summary>
        private void physicsi()
        {
            float tilt = Input.acceleration.x * 1;
            tilt = Math.Min(tilt, 1);
            tilt = Math.Max(tilt, -1);

            bool button = Input.GetMouseButton(0);

            if (Character != null)
            {
                Character.PendingJumpBoost = tilt;
                Character.PendingDrop = button ? 0 : 1;
                Character.SpeedMultiplier = button ? 1 : 0;
            }

        }
        /// <summary>
        /// Keyboard input. Up, Down and Space give 1 while held. Left gives -1 and takes precedence
        /// over Right, which is read only when Left is up. The values go to the vehicle and into
        /// the fields below for Update.
        /// </summary>
        private void physics()
        {
            float slow = Input.GetKey(KeyCode.UpArrow) ? 1.0f : 0.0f;
            float jump = Input.GetKey(KeyCode.DownArrow) ? 1.0f : 0.0f;
            float tilt = Input.GetKey(KeyCode.LeftArrow) ? -1.0f : 0.0f;
            if (tilt == 0) tilt = Input.GetKey(KeyCode.RightArrow) ? 1.0f : 0.0f;
            float autohop = Input.GetKey(KeyCode.Space) ? 1.0f : 0.0f;

            if (Character != null)
            {
                Character.PendingDrop = slow;
                Character.SpeedMultiplier = jump;
                Character.PendingJumpBoost = tilt;
            }
            slowInput = slow;
            tiltInput = tilt;
            hopInput = autohop;
        }
        /// <summary>
        /// Only physics() writes these, so on the touch path they keep their previous values, which
        /// start at zero.
        /// </summary>
        float slowInput, tiltInput, hopInput;


        public void Update()
        {
            float delta = Time.deltaTime;
            if (delta <= 0) return;

            // The touch path is used on iPhone and Android, or on any platform when the
            // UnitySimulation debug flag is on; otherwise the keys are read.
            if (Logger.IsEnabled(DebugFlags.UnitySimulation)
                || Application.platform == RuntimePlatform.IPhonePlayer
                || Application.platform == RuntimePlatform.Android)
            {
                physicsi();
            }
            else
            {
                physics();
            }
            if(lltrack!=null)
            {
                lltrack.PendingBonus = hopInput;
                lltrack.PendingJumpBoost = tiltInput;
            }


            // Fixed-step catch-up: time is the frame clock and world.getTime() the simulated
            // clock. n is how many whole steps fit in the gap, and nextsync is the leftover
            // fraction of one step. For example, with a delay of 0.02 and a gap of 0.05, n is 2
            // and nextsync is 0.5, assuming each step advances world time by one delay.
            time += delta;
            float diff = time - world.getTime();
            int n = (int)(diff / world.getDelay());
            float nextsync = diff / world.getDelay() - n;


            for (int i = 0; i < n; i++)
            {
                if (Character != null)
                {
                    Character.Physics2.Update(world.getDelay());
                }
                if (chara != null)
                {
                    FrameBasis rotmat = FrameBasis.FromPose(chara.shapeOffset.getRotation());
                    if (slowInput > 0)
                    {
                        chara.addForce(rotmat.GetAxis(2) * 1000f);
                    }

                    if (tiltInput != 0)
                    {
                        Vector3D av = chara.getAngularVelocity();
                        av.x = 0;
                        chara.setAngularVelocity(av + Vector3D.Right * 2 * tiltInput);
                    }

                    Vector3D vel = chara.getVelocity();
                    Vector3D tt = FrameBasis.Transpose(rotmat) * vel;
                    tt.y = 0;
                    vel = rotmat * tt;
                    chara.setVelocity(vel);

                }


                // The runner advances by exactly one step's delay before each world step, so it
                // stays in lockstep with the simulation.
                lltrack.Advance(world.getDelay());
                world.step();
                if (Character != null)
                {
                    Character.Physics2.RefreshBody();
                }
            }

            // All poses shown this frame are interpolated by nextsync within the current step,
            // which keeps motion smooth when the frame rate and the step rate differ.
            lltrack.UpdateView(nextsync);

            Vector3D outp;
            CameraPose outq;

            terr.shapeOffset.getInterpolated(out outp, out outq, nextsync);
            Carriage.transform.position = outp.ToUVector3();
            Carriage.transform.rotation = outq.ToUQuaternion();
            if (Character != null)
            {
                Character.PhysicsBody.shapeOffset.getInterpolated(out outp, out outq, nextsync);

                CameraMount.transform.position = outp.ToUVector3();
                CameraMount.transform.rotation = outq.ToUQuaternion();
            }
            else if (chara != null)
            {
                chara.shapeOffset.getInterpolated(out outp, out outq, nextsync);

                CameraMount.transform.position = outp.ToUVector3();
                CameraMount.transform.rotation = outq.ToUQuaternion();
            }


        }


        /// <summary>
        /// Gathers every MeshFilter on the non-null source objects and all their descendants, then
        /// merges them into one shape, so the returned list holds a single entry. After logging, it
        /// returns null when no MeshFilter is found or the merge fails.
        /// </summary>
        private List<CollisionShape> ConvertFromUnity(List<GameObject> sources)
        {
            var shapes = new List<CollisionShape>();
            var mfs = new List<MeshFilter>();
            foreach (GameObject source in sources)
            {
                if (source != null)
                    mfs.AddRange(source.GetComponentsInChildren<MeshFilter>());
            }

            if (mfs.Count <= 0)
            {
                Logger.LogError("CollisionMesh not found!", null);
                return null;
            }

            CollisionShape shape = ConvertFromUnity(mfs);

            if (shape == null)
            {
                Logger.LogError("shape not found!", null);
                return null;
            }


            shapes.Add(shape);
            return shapes;
        }

        /// <summary>
        /// Each shape must be a ShapeSource; otherwise the as-cast yields null and reading meshData
        /// throws. A new MeshShape sharing that mesh data is wrapped in a body and added to the
        /// world.
        /// </summary>
        private void CreateBodies(List<CollisionShape> shapes)
        {

            var bodies = new List<PhysicsBody>();
            foreach (var shape in shapes)
            {
                var box = new MeshShape() { meshData = (shape as ShapeSource).meshData };
                PhysicsBody body = world.createRigidBody(box, true, false);
                bodies.Add(body);
                world.addRigidBody(body);
            }
        }

        /// <summary>
        /// Needs at least one filter. The first one seeds the mesh through the factory, and the
        /// rest are appended with their own transforms. GridBoxSize is set before preProcess runs,
        /// and null is returned when the factory result is not a MeshShape.
        /// </summary>
        private CollisionShape ConvertFromUnity(List<MeshFilter> meshFilters)
        {
            var mesh = world.createFactory.createStaticBoxMesh(meshFilters[0].sharedMesh, meshFilters[0].transform) as MeshShape;

            if (mesh != null)
            {
                for (int i = 1; i < meshFilters.Count; i++)
                {
                    mesh.addShape(meshFilters[i].sharedMesh, meshFilters[i].transform);
                }
                mesh.GridBoxSize = 4;
                mesh.preProcess();
                return mesh;

            }
            return null;
        }
    }
    /// <summary>
    /// Two boxes joined by a constraint, stepped and displayed with the same catch-up scheme as
    /// SplineVehicleRig. FirstObject and SecondObject must be assigned before the component is
    /// enabled.
    /// </summary>
    public class SplinePairRig : MonoBehaviour
    {
        public GameObject FirstObject;
        public GameObject SecondObject;

        private ConstraintHost world;
        private DynamicBody firstBody;
        private DynamicBody secondBody;

        private float time = 0f;

        public void OnEnable()
        {
            Logger.LogDebug("OnEnable");

            world = new ConstraintHost(50f);
            world.Initialize();
            time = 0f;

            ContactInfo matd = new ContactInfo(1, 0.85f);
            CollisionShape terrainShape = world.createFactory.createBox(new Vector3D(100, 1, 100));
            PhysicsBody terrainBody = world.createRigidBody(terrainShape, true, false);
            world.addRigidBody(terrainBody);

            // This one shape instance is shared by both bodies.
            CollisionShape meshshape = world.createFactory.createBox(new Vector3D(1, 0.1f, .1f));
            firstBody = world.createRigidBody(meshshape, true, false) as DynamicBody;
            firstBody.shapeOffset.set(new Vector3D(FirstObject.transform.position), new CameraPose(FirstObject.transform.rotation));
            firstBody.rebound();
            firstBody.bodyType = 2;
            firstBody.setMaterial(matd);
            world.addRigidBody(firstBody);

            secondBody = world.createRigidBody(meshshape, false, false) as DynamicBody;
            secondBody.shapeOffset.set(new Vector3D(SecondObject.transform.position), new CameraPose(SecondObject.transform.rotation));
            secondBody.rebound();
            secondBody.bodyType = 2;
            secondBody.setMaterial(matd);
            world.addRigidBody(secondBody);

            // The constraint frame sits 0.5 units along x from the first body's starting position.
            // The constraint is held only in this local variable and is updated once here.
            BodyPairConstraint camctrl = new BodyPairConstraint(world.getNativeWorld(), firstBody.bodyFrame, secondBody.bodyFrame, BodyFactory.createTransform(firstBody.shapeOffset.getPosition() + new Vector3D(0.5f, 0, 0)), new MotorPreset(0, 0, 1));
            camctrl.Update();


        }

        public void Update()
        {
            float delta = Time.deltaTime;

            if (delta <= 0) return;

            time += Time.deltaTime;
            float diff = time - world.getTime();
            // Whole steps are taken now, and the fraction is kept to interpolate both displayed
            // poses.
            int n = (int)(diff / world.getDelay());
            float nextsync = diff / world.getDelay() - n;

            for (int i = 0; i < n; i++)
            {
                world.step();
            }



            Vector3D outp;
            CameraPose outq;

            firstBody.shapeOffset.getInterpolated(out outp, out outq, nextsync);
            FirstObject.transform.position = outp.ToUVector3();
            FirstObject.transform.rotation = outq.ToUQuaternion();

            secondBody.shapeOffset.getInterpolated(out outp, out outq, nextsync);
            SecondObject.transform.position = outp.ToUVector3();
            SecondObject.transform.rotation = outq.ToUQuaternion();


        }
    }

    /// <summary>
    /// Inspector lists of scene objects whose meshes become collision geometry. SplineVehicleRig
    /// merges each list into one body and skips null entries.
    /// </summary>
    public class RigCollisionSources : MonoBehaviour
    {
        public List<GameObject> BlockMeshes;
        public List<GameObject> ObstacleMeshes;
        public List<GameObject> FloorMeshes;
    }
}
