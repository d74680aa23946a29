/*
 * Turns keys, mouse clicks and touches into one-shot faster or slower requests during replays.
 * Each UpdateMouse clears both flags and then sets one from the Plus or Minus keys, with faster
 * checked first. Touch moves go to both touch buttons, and a left click inside a button's bounds
 * sets that button's flag, with slower checked first. RaceHudController reads the flags in
 * GetInputAction.
 */
using UnityEngine;
using App.Achievements;

namespace App
{	
	public class ReplaySpeedControl : TouchInputBase
	{
		
        public TouchButton fasterButton;
        public bool fasterRequested;
        public TouchButton slowerButton;
        public bool slowerRequested;

        public ReplaySpeedControl(string l) : base(l)
        {
			// Both bounds start as a 1 by 1 rect at the origin until ReplayControlPanel.OnTick
			// copies in the laid-out rectangles.
			slowerButton = new TouchButton("Slower", new Rect(0, 0, 1, 1));
			fasterButton = new TouchButton("Faster", new Rect(0, 0, 1, 1));
		}

		protected override void OnTouchReleased(int l)
		{
			base.OnTouchReleased(l);
			slowerButton.ReleaseFinger(l);
			fasterButton.ReleaseFinger(l);
			// A lifted finger ends the tap's one-frame request, as the next poll does for keys.
			slowerRequested = fasterRequested = false;
		}

		protected override void UpdateMouse()
		{
			base.UpdateMouse();
			fasterRequested = false;
			slowerRequested = false;
			if (Input.GetKeyDown(KeyCode.Plus) || Input.GetKeyDown(KeyCode.KeypadPlus)) {
				fasterRequested = true;
			} else if (Input.GetKeyDown(KeyCode.Minus) || Input.GetKeyDown(KeyCode.KeypadMinus)) {
				slowerRequested = true;
			}
		}
		
		protected override void OnTouchMoved(Touch l)
		{
			base.OnTouchMoved(l);
			slowerButton.HandleTouch(l);
			fasterButton.HandleTouch(l);
			// Both flags are cleared on every move, so a request lasts only until the next input
			// event.
			slowerRequested = fasterRequested = false;
			if (Input.GetMouseButtonDown(0)) {
				if (slowerButton.Bounds.Contains(App2.GameRoot.MousePosition())) {
					slowerRequested = true;
				} else if (fasterButton.Bounds.Contains(App2.GameRoot.MousePosition())) {
					fasterRequested = true;
				}
			}
		}
	}

	
}
