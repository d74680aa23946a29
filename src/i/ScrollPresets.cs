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
		}

		public static class Preset
		{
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
