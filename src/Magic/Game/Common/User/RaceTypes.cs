namespace Magic.Game.Common.User {
	/// <summary>
	/// Race type values as stored in the user config's integer RaceType.
	/// </summary>
	public static class RaceTypes {
		/// <summary>
		/// A single race against no online opponent: the training race type.
		/// </summary>
		public const int RT_CON_SINGLE = (int)RaceType.TRAINING;
	}
}
