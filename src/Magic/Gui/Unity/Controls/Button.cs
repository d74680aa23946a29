using System;
using System.Xml;
using Magic.Gui.Unity.Reader;
using Startup;
using UnityEngine;

namespace Magic.Gui.Unity.Controls
{
	/// <summary>
	/// A button with a text and an optional texture. A tap or click released inside it calls
	/// OnClick (also reachable as Click, Clicked, aQm, mOnClick and OnTouchUp).
	/// </summary>
	public class Button : TextControl
	{
		public Action<Button> OnClick;

		protected Texture2D Texture;

		public Button(SceneState _state, XmlNode _node) : base(_state, _node)
		{
			string texture;
			GuiReader.ReadValue(_node, "texture", out texture, null);
			Texture = GuiHelper.LoadTexture(_state, texture);
		}

		public Button(Control _source) : base(_source)
		{
		}

		public Action<Button> Click { get { return OnClick; } set { OnClick = value; } }
		public Action<Button> Clicked { get { return OnClick; } set { OnClick = value; } }
		public Action<Button> aQm { get { return OnClick; } set { OnClick = value; } }
		public Action<Button> mOnClick { get { return OnClick; } set { OnClick = value; } }
		public Action<Button> OnTouchUp { get { return OnClick; } set { OnClick = value; } }

		/// <summary>
		/// Sets the texture Gui/Textures/name.extension
		/// </summary>
		public void A(string name, string extension)
		{
			Texture = GuiHelper.LoadTexture(GetState(), name + "." + extension);
		}

		public void a(bool visible)
		{
			IsVisible = visible;
		}

		public new bool IsLayoutSuspended()
		{
			return base.IsLayoutSuspended();
		}

		public void SetEnabled(bool enabled)
		{
			SetEnabledSelf(enabled);
		}

		protected override void DrawText()
		{
			bool released;

			if (string.IsNullOrEmpty(GetText()) && Texture != null)
			{
				released = GUI.Button(Bounds, Texture, GetStyleForState(Style));
			}
			else
			{
				if (Texture != null)
				{
					GUI.DrawTexture(Bounds, Texture);
				}

				released = GUI.Button(Bounds, new GUIContent(GetText(), TooltipText), GetStyleForState(Style));
			}

			// GUI.enabled is false while the state or the button is disabled, and then
			// GUI.Button does not report the click
			if (released && OnClick != null)
			{
				OnClick(this);
			}
		}
	}
}
