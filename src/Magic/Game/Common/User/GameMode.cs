/*
 * Game modes numbered from 1 upward. Values count up implicitly, so CLASS_OPEN is 2 and BEACON is
 * 15.
 */
namespace Magic.Game.Common.User {
	public enum GameMode {
		DEFAULT = 1,

		CLASS_OPEN,
		CLASS_PIMPED,

		MINIMODE_ROWDY,
		MINIMODE_EXTREMEICE,
		MINIMODE_TIMEATTACK,
		MINIMODE_LASTDOWNSWING,
		MINIMODE_ARCADE,
		MINIMODE_EXTREME,
		MINIMODE_TARGETJUMP,

		CIRCUITRACE,
		POINTRACE,
		TIMELIMIT,
		POINTLIMIT,
		BEACON,
	}

}
