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
