/*
 * Implemented by objects that can be scaled by a single factor.
 */
namespace Gameplay
{
	public interface IScalable
	{
		void Scale( float factor );
	}
}
