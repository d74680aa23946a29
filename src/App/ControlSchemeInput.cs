/*
 * Drives the on-screen buttons for a DrivingControls scheme. OnTick copies each button's laid-out
 * screen rectangle into the matching input area of the scheme. Update activates all four buttons
 * once, then changes the look of the left and right buttons whenever their pressed state flips.
 */
using UnityEngine;
using App.Achievements;

namespace App
{	
	public class ControlSchemeInput : DrivingControlsView { 
		
        private bool leftPressed;
        private bool rightPressed;
        private DrivingControls controls;
        private float elapsed;
        private bool initialized;
        public ControlSchemeInput(TouchDriveInput l) : base(l) { 
			controls = l as DrivingControls; 
		}
		
		/// <summary>
		/// After the base call, leftButton's rectangle goes to the bounds returned by
		/// UpdateMouse(), rightButton's to UpdateTouches(), and the throttle and brake rectangles
		/// to their buttons.
		/// </summary>
		public override void OnTick (float l, float m) {
			base.OnTick(l, m);
			controls.UpdateMouse().Bounds = leftButton.screenRect;
			controls.UpdateTouches().Bounds = rightButton.screenRect;
			controls.GetThrottleButton().Bounds = throttleButton.screenRect;
			controls.GetBrakeButton().Bounds = brakeButton.screenRect;
		}
		
		public override bool Update () {
			if (!base.Update()) {
				return false;
			}
			// Runs on the first Update that the base lets through, so the buttons become active
			// only once.
			if (!initialized) {
				leftButton.SetActive(true);
				rightButton.SetActive(true);
				throttleButton.SetActive(true);
				brakeButton.SetActive(true);
				initialized = true;
			}
			elapsed += frameDelta;
			// The alpha is touched only when the pressed state changes, not on every frame a
			// button is held. A press sets full alpha, and a release calls GetActive.
			if (controls.UpdateTouches().IsPressed()!=rightPressed) {
				rightPressed = controls.UpdateTouches().IsPressed();
				if (rightPressed) {
					rightButton.SetButtonAlpha(1f);
				} else {
					rightButton.GetActive();
				}
			}
			if (controls.UpdateMouse().IsPressed()!=leftPressed) {
				leftPressed = controls.UpdateMouse().IsPressed();
				if (leftPressed) {
					leftButton.SetButtonAlpha(1f);
				} else {
					leftButton.GetActive();
				}
			}
			return true;
		}
	
	}

}
