using App.Configuration;
using Startup;
using UnityEngine;
using Logger = Core.Logger;

namespace Magic.Gui.Unity.Controls
{
	/// <summary>
	/// Styles and textures shared by the controls
	/// </summary>
	public static class GuiHelper
	{
		public const string TextureFolder = "Gui/Textures/";

		private static GUIStyle mf_boundsStyle;
		private static GUIStyle mf_occludedBoundsStyle;

		/// <summary>
		/// Whether controls show a hover look and take focus from the mouse: only where there is a
		/// mouse, not on touch devices.
		/// </summary>
		public static bool CheckStyle()
		{
			return Logger.I() != MagicPlatform.MOBILE;
		}

		/// <summary>
		/// Style of the debug frame around a control
		/// </summary>
		public static GUIStyle BoundsStyle()
		{
			if (mf_boundsStyle == null)
			{
				mf_boundsStyle = new GUIStyle();
				mf_boundsStyle.normal.textColor = Color.green;
			}

			return mf_boundsStyle;
		}

		/// <summary>
		/// Style of the debug frame around a control that overlaps another one
		/// </summary>
		public static GUIStyle OccludedBoundsStyle()
		{
			if (mf_occludedBoundsStyle == null)
			{
				mf_occludedBoundsStyle = new GUIStyle();
				mf_occludedBoundsStyle.normal.textColor = Color.red;
			}

			return mf_occludedBoundsStyle;
		}

		/// <summary>
		/// Loads a texture from Gui/Textures; a name without extension is taken as png.
		/// </summary>
		public static Texture2D LoadTexture(SceneState state, string name)
		{
			if (string.IsNullOrEmpty(name))
			{
				return null;
			}

			string file = name.Contains(".") ? name : name + ".png";
			return ResourceLoader.A(state, TextureFolder + file) as Texture2D;
		}
	}
}
