// The game's own debug console state shown from the debug menu (missing from the first commit, written from its callers).
using Startup;

namespace i
{
	/// <summary>
	/// A sub screen of the debug menu; the menu shows its content again when it is removed.
	/// </summary>
	public class @is : SceneState
	{
	}
}
