namespace Core {

	/// <summary>
	/// Deterministic pseudo-random numbers for the physics (xorshift32), so a race replays the
	/// same with the same seed.
	/// </summary>
	public class Sampler {

		private const uint DefaultSeed = 0x9E3779B9u;

		private uint state;

		public Sampler() : this(0) {
		}

		public Sampler(int seed) {
			state = (uint)seed ^ DefaultSeed;
			if (state == 0) {
				state = DefaultSeed;
			}
		}

		/// <summary>Next value in [0, 1).</summary>
		public double a() {
			state ^= state << 13;
			state ^= state >> 17;
			state ^= state << 5;
			return state / 4294967296.0;
		}

		/// <summary>Next value in [0, 1).</summary>
		public float Next() {
			a();
			return (state >> 8) / 16777216f;
		}
	}
}
