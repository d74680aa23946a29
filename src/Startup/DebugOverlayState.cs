/*
 * Draws a full-screen debug overlay. On first use it builds a centred white label style and a 1x1
 * blue texture; each GUI pass then stretches the texture over the screen and shows the header, a
 * blank line and the body.
 */
using UnityEngine;

namespace Startup
{
	internal class DebugOverlayState : SceneState
	{
		private Texture2D background;
		private GUIStyle labelStyle;
		public string bodyText;
		public string headerText;

		public DebugOverlayState()
		{
		}

		public void OnGUI()
		{
			if (labelStyle == null)
			{
				labelStyle = new GUIStyle(GUI.skin.FindStyle("label"))
				{
					alignment = TextAnchor.MiddleCenter,
					normal = { textColor = new Color(1f, 1f, 1f) }
				};
				background = new Texture2D(1, 1);
				background.SetPixel(0, 0, Color.blue);
				background.Apply(false, true);
			}
			var rect = new Rect(0f, 0f, Screen.width, Screen.height);
			GUI.DrawTexture(rect, background);
			GUI.Label(rect, headerText + "\n\n" + bodyText, labelStyle);
		}
	}
}
