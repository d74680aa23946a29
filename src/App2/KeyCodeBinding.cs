/*
 * Key binding for any key chosen by the caller, created in the inactive state.
 */
using ProtoBuf;
using UnityEngine;

namespace App2
{
	public class KeyCodeBinding : Core.KeyBindingBase
	{
		public KeyCodeBinding(KeyCode l)
		{
			this.Key = l;
			this.IsActive = false;
		}
	}
}
