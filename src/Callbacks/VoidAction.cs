/*
 * A delegate with no parameters and no return value.
 */
using UnityEngine;

namespace Callbacks {
	public delegate void VoidAction();
}
