/*
 * Shared state for key bindings: the bound key and whether it is currently active.
 */
using UnityEngine;

namespace Core
{
	public class KeyBindingBase
	{
		public bool IsActive;

		public KeyCode Key;

		public KeyBindingBase()
		{
		}
	}
}
