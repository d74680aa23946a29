/*
 * Draws a texture named in the layout across the control's bounds, on top of the base background.
 * Code can swap that texture, and a static helper builds a greyscale copy of any texture.
 */
using System.Xml;
using Magic.Gui.Unity.Reader;
using Startup;
using UnityEngine;

namespace Magic.Gui.Unity.Controls
{
	/// <summary>
	/// A texture stretched over the control's bounds ("texture": a file in Gui/Textures)
	/// </summary>
	public class Image : Control
	{
		protected Texture2D Texture;
		protected GUIStyle Style = new GUIStyle();

		public Image(SceneState _state, XmlNode _node) : base(_state, _node)
		{
			string texture;
			GuiReader.ReadValue(_node, "texture", out texture, null);
			Texture = GuiHelper.LoadTexture(_state, texture);
			// Style's background is set only here, so the texture passed later to A or SetTexture
			// changes what DrawBackground draws but not Style.
			Style.normal.background = Texture;
		}

		public Image(Control _source) : base(_source)
		{
		}

		public Texture2D f()
		{
			return Texture;
		}

		public void A(Texture2D texture)
		{
			Texture = texture;
		}

		public void SetTexture(Texture2D texture)
		{
			A(texture);
		}

		public GUIStyle GetGuiStyle()
		{
			return Style;
		}

		/// <summary>
		/// A grey copy of the texture, for things not yet unlocked
		/// </summary>
		public static Texture2D a(Texture2D texture)
		{
			if (texture == null)
			{
				return null;
			}

			Color[] pixels = texture.GetPixels();

			for (int i = 0; i < pixels.Length; i++)
			{
				// These weights sum to 1, so white stays white; pure red (1, 0, 0) becomes grey
				// 0.299. Alpha is kept as it was.
				float grey = pixels[i].r * 0.299f + pixels[i].g * 0.587f + pixels[i].b * 0.114f;
				pixels[i] = new Color(grey, grey, grey, pixels[i].a);
			}

			// The grey pixels go into a new texture, which leaves the source unchanged; Apply
			// uploads them so the copy can be drawn.
			Texture2D copy = new Texture2D(texture.width, texture.height);
			copy.name = texture.name;
			copy.SetPixels(pixels);
			copy.Apply();
			return copy;
		}

		public override void DrawBackground()
		{
			base.DrawBackground();

			if (Texture != null)
			{
				GUI.DrawTexture(Bounds, Texture);
			}
		}
	}
}
