/*
 * Implemented by objects that can be moved to an x, y position.
 */
namespace Gameplay
{
	public interface IPositionable
	{
		void SetPosition( float x, float y );
	}
}
