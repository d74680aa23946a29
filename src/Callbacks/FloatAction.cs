/*
 * A delegate that receives one float and returns nothing.
 */
namespace Callbacks {
	public delegate void FloatAction( float value );
}
