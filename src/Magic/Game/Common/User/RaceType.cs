namespace Magic.Game.Common.User {
	/// <summary>
	/// Possible types of race.
	/// </summary>
	public enum RaceType {
		/// <summary>
		/// UNDEFINED is -1, so the default enum value, zero, means TRAINING.
		/// </summary>
		UNDEFINED = -1,
		TRAINING = 0,
		FRIENDMATCH = 1,
		QUALIFYING = 2,
		TOURNAMENT = 3,
		TOURNAMENT_CLOSED = 4,
		VIDEO = 5,
		CASH = 6,
		TVMODE = 7,
		PRIVATETOURNAMENT = 8,
		DUEL_PUBLIC = 9,
		DUEL_FRIEND = 10,
		/// <summary>
		/// Track editing, where the user's ghost settings are not applied.
		/// </summary>
		TRACK_EDIT = 11
	}

}
