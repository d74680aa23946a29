// Stands in for UnityEngine.Time: a fixed step per frame (Engine.FixedDeltaTime), scaled by timeScale;
// real time is the same steps unscaled.
namespace UnityEngine {
    public static class Time {
        public static float time {
            get { return Engine.s_Time; }
        }

        /// Frames times the fixed step, whatever the time scale.
        public static float realtimeSinceStartup {
            get { return Engine.s_RealTime; }
        }

        public static float deltaTime {
            get { return Engine.s_DeltaTime; }
        }

        public static float timeScale {
            get { return Engine.s_TimeScale; }
            set { Engine.s_TimeScale = value < 0f ? 0f : value; }
        }

        public static int frameCount {
            get { return Engine.s_FrameCount; }
        }
    }
}
