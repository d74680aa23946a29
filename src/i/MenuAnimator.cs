using System;
using Magic.Gui.Unity.Controls;
using Startup;
using UnityEngine;

namespace i
{
	/// <summary>
	/// The button opens and closes the canvas. While it moves, the canvas slides down from above
	/// its place, the toggle image turns by up to 180 degrees and animationProgress gets the
	/// progress (0 shut .. 1 open). Call Update once per frame.
	/// </summary>
	public class MenuAnimator
	{
		public const float Duration = 0.25f;

		private readonly Button mf_button;
		private readonly Canvas mf_canvas;
		private readonly Control mf_imageUp;
		private readonly Action mf_preShowAction;
		private readonly Action<float> mf_animationProgress;

		private Action mf_afterClose;
		private bool mf_open;
		private float mf_progress;
		private float mf_shownY;

		public MenuAnimator(Button button, Canvas canvas, Control imgUp, Action preShowAction, Action<float> animationProgress)
		{
			mf_button = button;
			mf_canvas = canvas;
			mf_imageUp = imgUp;
			mf_preShowAction = preShowAction;
			mf_animationProgress = animationProgress;

			mf_button.aQm = OnButtonClicked;
			mf_canvas.IsVisible = false;
			mf_shownY = mf_canvas.GetBounds().y;
		}

		/// <summary>
		/// Shuts the menu of the owner state and then calls the action (at once when it is shut)
		/// </summary>
		public void A(SceneState owner, Action afterClose)
		{
			mf_open = false;
			mf_afterClose = afterClose;
			Update(false);
		}

		/// <summary>
		/// Moves the animation on; relayout: the screen was laid out again, so the canvas's place
		/// is read again.
		/// </summary>
		public void Update(bool relayout)
		{
			if (relayout)
			{
				mf_shownY = mf_canvas.GetBounds().y;
				Apply();
				return;
			}

			float target = mf_open ? 1f : 0f;

			if (mf_progress != target)
			{
				mf_progress = Mathf.MoveTowards(mf_progress, target, Time.deltaTime / Duration);
				Apply();
			}

			if (mf_progress == 0f && mf_afterClose != null)
			{
				Action action = mf_afterClose;
				mf_afterClose = null;
				action();
			}
		}

		private void OnButtonClicked(Button button)
		{
			mf_open = !mf_open;

			if (mf_open && mf_preShowAction != null)
			{
				mf_preShowAction();
			}
		}

		private void Apply()
		{
			mf_canvas.IsVisible = mf_progress > 0f;
			mf_canvas.SetY(mf_shownY - (1f - mf_progress) * mf_canvas.GetBounds().height);

			if (mf_imageUp != null)
			{
				mf_imageUp.SetRotation(180f * mf_progress, true);
			}

			if (mf_animationProgress != null)
			{
				mf_animationProgress(mf_progress);
			}
		}
	}
}
