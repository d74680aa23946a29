/*
 * Builds the on-screen driving HUD from the scene. It finds the "Input" object and the object
 * named after the input's label, wraps that object's Brake, Throttle, Left and Right children as
 * HUD buttons and registers them with the base. Each tick lays the four buttons out for the screen
 * size. Update mirrors the brake press state onto button alpha, and also the throttle state for
 * manual controls.
 */
using UnityEngine;
using App.Achievements;

namespace App
{
	public class DrivingControlsView : DriveHud
	{
		protected bool brakePressed;
		protected HudLayer.HudButton brakeButton;
		protected HudLayer.HudButton leftButton;
		protected bool throttlePressed;
		protected HudLayer.HudButton reserveButton;
		protected HudLayer.HudButton rightButton;
		protected GameObject inputRoot;
		protected HudLayer.HudButton throttleButton;
		protected GameObject controlsRoot;
		protected Transform inputTransform;
		protected Transform controlsTransform;

		public DrivingControlsView (TouchDriveInput touchInput) : base(touchInput)
		{
			inputRoot = GameObject.Find("Input");
			global::Core.Logger.A(inputRoot, true);
			controlsRoot = GameObject.Find(touchInput.Label);
			// The controls object needs children named exactly Brake, Throttle, Left and Right. A
			// missing one leaves its field null, and the Layout calls in OnTick then throw.
			for (int i = 0; i < controlsRoot.transform.childCount; i++) {
				GameObject child = controlsRoot.transform.GetChild(i).gameObject;
				if (child.name == "Brake") {
					brakeButton = new HudLayer.HudButton(child);
				} else if (child.name == "Throttle") {
					throttleButton = new HudLayer.HudButton(child);
				} else if (child.name == "Left") {
					leftButton = new HudLayer.HudButton(child);
				} else if (child.name == "Right") {
					rightButton = new HudLayer.HudButton(child);
				}
			}
			buttons.Add(brakeButton);
			buttons.Add(throttleButton);
			buttons.Add(leftButton);
			buttons.Add(rightButton);
			global::Core.Logger.A(inputRoot, false);
			inputRoot.SetActive(true);
			controlsRoot.SetActive(true);
		}

		public override void OnTick (float width, float height)
		{
			base.OnTick(width, height);
			
			leftButton.Layout(width, height);
			rightButton.Layout(width, height);
			brakeButton.Layout(width, height);
			throttleButton.Layout(width, height);
		}

		public override void SetVisible (bool visible = true)
		{
			if (inputRoot == null) {
				return;
			}

			if (! visible) {
				global::Core.Logger.A(inputRoot, false);
			} else {
				global::Core.Logger.A(inputRoot, false);
				global::Core.Logger.A(controlsRoot, true);
				// Each button's background is set active from a fresh Logger.F() result.
				brakeButton.background.SetActive(global::Core.Logger.F());
				throttleButton.background.SetActive(global::Core.Logger.F());
				leftButton.background.SetActive(global::Core.Logger.F());
				rightButton.background.SetActive(global::Core.Logger.F());
			}
			
			inputRoot.SetActive(true);
			controlsRoot.SetActive(true);
		}

		public override bool Update ()
		{
			// A false from the base stops this update and is passed on to the caller.
			if (! base.Update()) {
				return false;
			}

			// brakes
			if (input.GetBrakeButton().IsPressed() != brakePressed) {
	
				// Only a change in the brake press state is acted on. Pressing sets full alpha,
				// and releasing calls GetActive on the button.
				brakePressed = input.GetBrakeButton().IsPressed();

				if (brakePressed) {
					brakeButton.SetButtonAlpha(1f);
				} else {
					brakeButton.GetActive();
				}
			}
			
			// isAutomatic comes from the base. Automatic controls skip throttle feedback, so only
			// brake state is mirrored for them.
			if (! isAutomatic) {
			
				if (input.GetThrottleButton().IsPressed() != throttlePressed) {
			
					throttlePressed = input.GetThrottleButton().IsPressed();

					if (throttlePressed) {
						throttleButton.SetButtonAlpha(1f);
					} else {
						throttleButton.GetActive();
					}
				}
			}

			return true;
		}
	}
}
