/*
 * A delegate that takes no arguments and returns a bool.
 */
namespace Callbacks {
	public delegate bool Callback();
}
