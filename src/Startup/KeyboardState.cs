/*
 * Exists only on mobile and removes itself elsewhere; on mobile, each tick keeps it active exactly
 * while the on-screen keyboard is visible.
 */
using UnityEngine;

namespace Startup
{
	public class KeyboardState : SceneState
	{
		public KeyboardState()
		{
		}

		public override void OnActivate()
		{
			base.OnActivate();

			if (Core.Logger.GetPlatform() != MagicPlatform.MOBILE)
			{
				this.RemoveSelf();
			}
		}

		public override void Tick()
		{
			base.Tick();
			this.KeepActive = TouchScreenKeyboard.visible;
		}
	}

}
