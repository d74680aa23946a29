// The game's own scroll settings of the GUI widgets (missing from the first commit, written from its callers).
namespace i
{
	public static class ScrollPresets
	{
		/// <summary>
		/// Scroll direction: apW vertical, apv horizontal
		/// </summary>
		public enum ik
		{
			apW,
			apv
		}

		public static class Direction
		{
			public const ik Vertical = ik.apW;
			public const ik Horizontal = ik.apv;
		}

		public static class Preset
		{
			public const ik Vertical = ik.apW;
			public const ik Horizontal = ik.apv;
		}

		public static class Instance
		{
			/// <summary>
			/// Text scrolled up and down
			/// </summary>
			public const ik ScrollSpeedKey = ik.apW;
		}
	}
}
