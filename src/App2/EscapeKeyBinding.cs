/*
 * Preset key binding for the Escape key that starts out inactive.
 */
using UnityEngine;

namespace App2
{
	public class EscapeKeyBinding : Core.KeyBindingBase
	{
		public EscapeKeyBinding()
		{
			this.Key = KeyCode.Escape;
			this.IsActive = false;
		}
	}
}
