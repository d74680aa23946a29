/*
 * Twenty-two numbered slots, 0 to 21, each also given a readable name.
 */
namespace App2
{
	public enum DebugFlags
	{
		Slot0 = 0, Slot1 = 1, Slot2 = 2, Slot3 = 3, Slot4 = 4, Slot5 = 5, Slot6 = 6, Slot7 = 7, Slot8 = 8, Slot9 = 9, Slot10 = 10,
		Slot11 = 11, Slot12 = 12, Slot13 = 13, Slot14 = 14, Slot15 = 15, Slot16 = 16, Slot17 = 17, Slot18 = 18, Slot19 = 19, Slot20 = 20, Slot21 = 21,

		// The names the code reads the slots under.
		AdTesting = Slot0, AlwaysCheckAchievements = Slot1, BLACK_TOP_SELECTED = Slot2, Cheats = Slot3, DebugOptions = Slot4, DebugTime = Slot5,
		/// <summary>
		/// Each name is only an alias for its slot's value. Code that checks a name and code that
		/// checks the matching slot therefore test the same flag.
		/// </summary>
		LocalTrackActivation = Slot6, RunCheck = Slot7, ScriptProxy = Slot8, ShowUIInHierarchyBox = Slot9, TouchToggle = Slot10, UnitySimulation = Slot11,
		/// <summary>
		/// These aliases point to slots 12 through 17.
		/// </summary>
		aaR = Slot12, aaT = Slot13, aaY = Slot14, aaZ = Slot15, aap = Slot16, aaq = Slot17,
		/// <summary>
		/// The last four aliases fill slots 18 to 21.
		/// </summary>
		aas = Slot18, aau = Slot19, aav = Slot20, aaz = Slot21,
	}
}
