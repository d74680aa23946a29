/*
 * Places a mesh using a transform and reports success as a bool.
 */
namespace Gameplay {
	public interface IMeshPlacer
	{
		bool  Place( UnityEngine.Mesh mesh, UnityEngine.Transform transform );
	}
}
