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
