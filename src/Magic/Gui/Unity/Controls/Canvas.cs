using System;
using System.Xml;
using Magic.Gui.Unity.Reader;
using Startup;
using UnityEngine;

namespace Magic.Gui.Unity.Controls
{
	/// <summary>
	/// Container of controls, with an optional background texture. Its children can be scrolled
	/// by an offset (Position), which a new layout resets.
	/// </summary>
	public class Canvas : Control
	{
		protected Texture2D Texture;
		private Vector2 mf_position;

		public Canvas(SceneState _state, XmlNode _node) : base(_state, _node)
		{
			string texture;
			GuiReader.ReadValue(_node, "texture", out texture, null);
			Texture = GuiHelper.LoadTexture(_state, texture);
		}

		public Canvas(Control _source) : base(_source)
		{
		}

		public bool Visible
		{
			get { return IsVisible; }
			set { IsVisible = value; }
		}

		/// <summary>
		/// Scroll offset of the children
		/// </summary>
		public Vector2 Position
		{
			get { return mf_position; }
			set { A(value); }
		}

		public Vector2 aQr
		{
			get { return mf_position; }
		}

		/// <summary>
		/// Scrolls the children to the given offset (none: back to the start)
		/// </summary>
		public void A(Nullable<Vector2> position)
		{
			Vector2 target = position ?? Vector2.zero;

			foreach (Control child in Children)
			{
				child.MoveHorizontally(target.x - mf_position.x);
				child.MoveVertically(target.y - mf_position.y);
			}

			mf_position = target;
		}

		protected override void ComputeBounds(float dx, float dy)
		{
			base.ComputeBounds(dx, dy);

			// the children are placed again from the unscrolled bounds
			mf_position = Vector2.zero;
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
