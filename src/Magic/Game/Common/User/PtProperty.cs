/*
 * Property keys numbered 1 to 3. No key has the value zero.
 */
namespace Magic.Game.Common.User {
	
	public enum PtProperty {
		MAX_RUNS = 1,
		HARDCORE_MODE = 2,
		SKI_SETTINGS = 3,
	}

}
