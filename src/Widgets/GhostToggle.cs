using System;
using Magic.Gui.Unity.Controls;

namespace Widgets
{
	/// <summary>
	/// A switch: a click on a button of the canvas calls the action; the canvas's controls whose
	/// id ends in "On" are shown while the value is on, those ending in "Off" while it is off.
	/// </summary>
	public class GhostToggle
	{
		private readonly Canvas mf_canvas;
		private readonly Action mf_action;
		private bool mf_value;

		public GhostToggle(Canvas canvas, Action action)
		{
			mf_canvas = canvas;
			mf_action = action;

			foreach (Button button in mf_canvas.GetAllControlsByType<Button>())
			{
				button.aQm = OnClicked;
			}

			SetValue(false);
		}

		public void SetValue(bool value)
		{
			mf_value = value;

			foreach (Control control in mf_canvas.GetAllControlsByType<Control>())
			{
				if (control.GetId().EndsWith("On"))
				{
					control.IsVisible = value;
				}
				else if (control.GetId().EndsWith("Off"))
				{
					control.IsVisible = !value;
				}
			}
		}

		public void B(bool value)
		{
			SetValue(value);
		}

		public void SetInteractable(bool interactable)
		{
			mf_canvas.SetEnabledSelf(interactable);
		}

		private void OnClicked(Button button)
		{
			// The switch flips what it shows; the action changes the value it stands for.
			SetValue(!mf_value);
			if (mf_action != null)
			{
				mf_action();
			}
		}
	}
}
