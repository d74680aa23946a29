/*
 * Key binding in the Core namespace for a key chosen by the caller, created inactive.
 */
using UnityEngine;

namespace Core
{
	public class KeyBinding : KeyBindingBase
	{
		public KeyBinding(KeyCode l)
		{
			this.Key = l;
			this.IsActive = false;
		}
	}
}
