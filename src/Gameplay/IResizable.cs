/*
 * Implemented by objects that can be resized to a given width and height.
 */
namespace Gameplay
{
	public interface IResizable
	{
		void Resize( float width, float height );
	}
}
