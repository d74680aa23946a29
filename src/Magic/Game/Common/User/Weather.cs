namespace Magic.Game.Common.User {
	/// <summary>
	/// ICE, SUN and SNOW take 2, 3 and 4 implicitly; RAIN jumps to 6, so no member is 5.
	/// </summary>
	public enum Weather {
		/// <summary>
		/// No weather set, as in a fresh user config; the race then uses DEFAULT.
		/// </summary>
		NONE = 0,
		DEFAULT = 1,
		ICE,
		SUN,
		SNOW,
		RAIN = 6,
	}

}
