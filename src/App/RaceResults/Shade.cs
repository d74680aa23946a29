/*
 * Four shade values numbered zero through three, starting at Dark.
 */
namespace App.RaceResults
{
	public enum Shade
	{
		Dark = 0,
		Light = 1,
		Bright = 2,
		Dim = 3,
	}
}
