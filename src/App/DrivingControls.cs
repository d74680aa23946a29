/*
 * Turns touch and mouse input on the left and right buttons into a steer value of -1 or 1, on top
 * of the base touch input. The constructor creates four buttons with unit rectangles. Touch moves,
 * touch releases and mouse clicks go to the left and right buttons, which set the inherited
 * steerInput and pedalInput.
 */
using UnityEngine;
using App.Achievements;

namespace App
{
	public class DrivingControls : TouchDriveInput
	{
		public DrivingControls (string label, bool isAutomatic) : base(label, isAutomatic)
		{
			leftButton = new TouchButton("Left", new Rect(0, 0, 1, 1));
			rightButton = new TouchButton("Right", new Rect(0, 0, 1, 1));
			brakeButton = new TouchButton("Brake", new Rect(0, 0, 1, 1));
			throttleButton = new TouchButton("Throttle", new Rect(0, 0, 1, 1));
		}

		TouchButton leftButton;
		public TouchButton UpdateMouse ()
		{
			return leftButton;
		}

		TouchButton rightButton;
		public TouchButton UpdateTouches ()
		{
			return rightButton;
		}

		protected override void OnTouchReleased (int fingerId)
		{
			base.OnTouchReleased(fingerId);
			
			// The lifted finger is released from both steering buttons, so neither button keeps
			// counting it, whichever one it was on.
			rightButton.ReleaseFinger(fingerId);
			leftButton.ReleaseFinger(fingerId);
		}

		protected override void OnTouchMoved (Touch touch)
		{
			base.OnTouchMoved(touch);
			
			// If a steer value is already set and the touch lands on either button, steering and
			// pedal are zeroed and the checks below are skipped.
			if (steerInput != 0f) {
				if (leftButton.HandleTouch(touch) || rightButton.HandleTouch(touch)) {
					steerInput = 0f;
					pedalInput = 0;
					return;
				}
			}
			
			if (leftButton.HandleTouch(touch)) {
				steerInput = -1f;

			} else if (rightButton.HandleTouch(touch)) {
				steerInput = 1f;
			}
		}

		protected override void HandleMouseInput ()
		{
			base.HandleMouseInput();

			if (Input.GetMouseButtonDown(0)) {
				leftButton.OnMouseDown(App2.GameRoot.MousePosition());
				rightButton.OnMouseDown(App2.GameRoot.MousePosition());
				
			} else if (Input.GetMouseButtonUp(0)) {
				leftButton.OnMouseUp();
				rightButton.OnMouseUp();
			}
			// Left wins when both buttons are pressed. With neither pressed, steerInput keeps its
			// previous value.
			if (leftButton.IsPressed()) {
				steerInput = -1f;

			} else if (rightButton.IsPressed()) {
				steerInput = 1f;
			}
		}
	}
}
