/*
 * Writes collision shape data, either one triangle or a whole scene.
 */
namespace Gameplay
{
	public interface IMeshWriter
	{
		void WriteTriangle( Physics.CollisionShape shape, ClientUpdate.Vector3D vector, ClientUpdate.CameraPose pose );

		void WriteScene( Physics.CollisionShape shape );
	}
}
