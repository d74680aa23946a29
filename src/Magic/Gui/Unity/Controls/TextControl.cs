/*
 * Base of the text controls. It reads the text, text colour and font size from the layout into one
 * GUIStyle, and draws the text as a label after the base background; subclasses replace DrawText.
 * Once the control joins a parent, its layout text is swapped for the string table entry of its
 * full id, unless code has set the text already.
 */
using System.Xml;
using App2;
using Magic.Gui.Unity.Reader;
using Startup;
using UnityEngine;

namespace Magic.Gui.Unity.Controls
{
	/// <summary>
	/// A control showing a text. The text is the string table entry of its full id
	/// ("Layout.Id"); the "text" attribute is used where the table has none.
	/// </summary>
	public abstract class TextControl : Control
	{
		protected GUIStyle Style;
		private string mf_text;
		/// <summary>
		/// Set by SetText so that text given by code is not overwritten by the string table lookup
		/// in OnAddedToParent.
		/// </summary>
		private bool mf_textSetByCode;

		protected TextControl(SceneState _state, XmlNode _node) : base(_state, _node)
		{
			GuiReader.ReadValue(_node, "text", out mf_text, string.Empty);

			Color textColor;
			GuiReader.ReadValue(_node, "textColor", out textColor, Color.white);
			int fontSize;
			GuiReader.ReadValue(_node, "fontSize", out fontSize, 0);

			Style = new GUIStyle();
			Style.normal.textColor = textColor;
			// A font size of 0 keeps the font's own size.
			Style.fontSize = fontSize;
		}

		protected TextControl(Control _source) : base(_source)
		{
		}

		public string GetText()
		{
			return mf_text;
		}

		public string G()
		{
			return GetText();
		}

		public virtual void SetText(string text)
		{
			// Null becomes empty, so GetText keeps returning a string.
			mf_text = text ?? string.Empty;
			mf_textSetByCode = true;
		}

		public void A(string text)
		{
			SetText(text);
		}

		public Color GetTextColor()
		{
			return Style.normal.textColor;
		}

		public void SetTextColor(Color color)
		{
			Style.normal.textColor = color;
		}

		public GUIStyle GetGuiStyle()
		{
			return Style;
		}

		public override void OnAddedToParent(Control parent)
		{
			base.OnAddedToParent(parent);

			if (!mf_textSetByCode)
			{
				// The layout text is the fallback when the string table has no entry for the full
				// id.
				mf_text = StringTable.TranslateOrDefault(GetFullId(), mf_text);
			}
		}

		public override void DrawBackground()
		{
			base.DrawBackground();
			DrawText();
		}

		protected virtual void DrawText()
		{
			GUI.Label(Bounds, new GUIContent(GetText(), TooltipText), GetStyleForState(Style));
		}
	}
}
