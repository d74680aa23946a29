// The game's inventory state the avatar screens hold (missing from the first commit, written from its callers).
using Startup;

namespace App.Gameplay
{
	/// <summary>
	/// The inventory as a state of the tree; the avatar screens look it up and keep it.
	/// </summary>
	public class InventoryManager : SceneState
	{
	}
}
