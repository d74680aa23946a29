/*
 * Flips a toggle when a mobile player taps a corner, but only with the TouchToggle debug flag or
 * in the editor. The corner spans 60/800 of the screen width at low x and 60/500 of the screen
 * height at high y, so an 800x500 screen needs x up to 60 and y from 440.
 */
using UnityEngine;

namespace Startup
{
	public class TouchToggleState : SceneState
	{
		protected bool toggled;

		public TouchToggleState()
		{
		}

		public override void Tick()
		{
			base.Tick();

			if (!(Core.Logger.IsFlagSet(App2.DebugFlags.TouchToggle) || UnityEngine.Application.isEditor))
			{
				return;
			}

			if (Core.Logger.GetPlatform() == MagicPlatform.MOBILE && Input.GetMouseButtonDown(0) &&
				App2.GameRoot.MousePosition().x <= 60f * Screen.width / 800f &&
				App2.GameRoot.MousePosition().y >= Screen.height - 60f * Screen.height / 500f)
			{
				this.HandleCornerTap();
			}
		}

		public virtual void HandleCornerTap()
		{
			this.ToggleTouch();
		}

		public virtual void SetToggled(bool value = true)
		{
			toggled = value;
		}

		public void ToggleTouch()
		{
			this.SetToggled(!toggled);
		}
	}
}
