/*
 * Implemented by objects that write out one 3D vector at a time.
 */
namespace Gameplay
{
	public interface IVertexWriter
	{
		void Write( ClientUpdate.Vector3D vector );
	}
}
