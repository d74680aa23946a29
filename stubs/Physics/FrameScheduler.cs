// Stands in for the physics engine's scene component that moves collision bodies with their GameObject.
using System.Collections.Generic;
using ClientUpdate;
using UnityEngine;

namespace Physics {
    public class FrameScheduler : MonoBehaviour {
        private static readonly List<FrameScheduler> active = new List<FrameScheduler>();

        /// <summary>Matches ShapeData.SchedulerId.</summary>
        public int Id;

        /// <summary>The shape record of the body this component moves.</summary>
        public ShapeData ShapeData;

        private readonly List<PhysicsBody> bodies = new List<PhysicsBody>();

        public void Register(PhysicsBody body) {
            bodies.Add(body);
            if (!active.Contains(this)) {
                active.Add(this);
            }
        }

        /// <summary>Forgets every registered body.</summary>
        public static void Clear() {
            foreach (FrameScheduler scheduler in active) {
                if ((object)scheduler != null) {
                    scheduler.bodies.Clear();
                }
            }
            active.Clear();
        }

        /// <summary>Puts every registered body where its GameObject now is.</summary>
        public static void Interpolate(float t) {
            foreach (FrameScheduler scheduler in active) {
                if (scheduler == null) {
                    continue;
                }
                Vector3D position = new Vector3D(scheduler.transform.position);
                CameraPose rotation = new CameraPose(scheduler.transform.rotation);
                foreach (PhysicsBody body in scheduler.bodies) {
                    body.Frame.SetPose(position, rotation);
                    body.Refresh();
                }
            }
        }
    }
}
