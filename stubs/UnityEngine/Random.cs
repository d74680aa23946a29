// Stand-in for the Unity engine's UnityEngine.Random (the global random number generator).
namespace UnityEngine {
    public static class Random {
        private static int s_seed = System.Environment.TickCount;
        private static System.Random s_rng = new System.Random(s_seed);

        public static int seed {
            get { return s_seed; }
            set { s_seed = value; s_rng = new System.Random(value); }
        }

        // Uniform in [0, 1], both ends included.
        public static float value {
            get { return s_rng.NextInt64(0, (1L << 24) + 1) / (float)(1 << 24); }
        }

        // Uniform in [min, max], both ends included.
        public static float Range(float min, float max) {
            return min + (max - min) * value;
        }

        // Uniform in [min, max): max is excluded; min is returned when max == min.
        public static int Range(int min, int max) {
            if (max > min) return s_rng.Next(min, max);
            if (max == min) return min;
            return max + 1 + s_rng.Next(0, min - max);
        }
    }
}
