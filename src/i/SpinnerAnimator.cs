using Magic.Gui.Unity.Controls;
using UnityEngine;

namespace i
{
	/// <summary>
	/// Shows an image and turns it around its center while started. Call Update once per frame.
	/// </summary>
	public class SpinnerAnimator
	{
		public const float DegreesPerSecond = 360f;

		public Image Image;

		private bool mf_running;
		private float mf_angle;

		public SpinnerAnimator(Image image)
		{
			Image = image;
		}

		public void Start()
		{
			mf_running = true;

			if (Image != null)
			{
				Image.IsVisible = true;
			}
		}

		/// <summary>
		/// Stops and hides the image
		/// </summary>
		public void a()
		{
			mf_running = false;

			if (Image != null)
			{
				Image.IsVisible = false;
			}
		}

		public void Update()
		{
			if (!mf_running || Image == null)
			{
				return;
			}

			mf_angle = (mf_angle + DegreesPerSecond * Time.deltaTime) % 360f;
			Image.SetRotation(mf_angle, true);
		}
	}
}
