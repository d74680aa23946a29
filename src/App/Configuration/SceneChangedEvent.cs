namespace App.Configuration {
	/// <summary>
	/// Raised at the root once a scene the loader was asked for is loaded.
	/// </summary>
	public class SceneChangedEvent {
	}
}
