using System;
using System.Linq;
using System.Xml;
using Magic.Gui.Unity.Reader;
using Startup;
using UnityEngine;

namespace Magic.Gui.Unity.Controls
{
	/// <summary>
	/// A text field. Typed text passes the InputFilter ("digits": digits only) and MaxLength; the
	/// input is valid when its length is at least MinLength.
	/// </summary>
	public class TextInput : TextControl
	{
		public bool InvisibleInput;
		public string InputFilter;
		public int MaxLength;
		public int MinLength;

		public TextInput(SceneState _state, XmlNode _node) : base(_state, _node)
		{
			GuiReader.ReadValue(_node, "password", out InvisibleInput, false);
			GuiReader.ReadValue(_node, "filter", out InputFilter, string.Empty);
			GuiReader.ReadValue(_node, "maxLength", out MaxLength, int.MaxValue);
			GuiReader.ReadValue(_node, "minLength", out MinLength, 0);
		}

		public TextInput(Control _source) : base(_source)
		{
		}

		public void ApplyText(string text)
		{
			SetText(text);
		}

		public bool IsInputValid()
		{
			return GetText().Length >= MinLength && GetText().Length <= MaxLength;
		}

		public bool IsCorrectlyFilled()
		{
			return IsInputValid();
		}

		/// <summary>
		/// Checks the entered text
		/// </summary>
		public bool AcceptChanges()
		{
			return IsInputValid();
		}

		protected override void DrawText()
		{
			string text = GetText();
			// a hidden input shows one star per character; what is typed is appended to the text
			string shown = InvisibleInput ? new string('*', text.Length) : text;

			GUI.SetNextControlName(GetFullId());
			string edited = GUI.TextField(Bounds, shown, GetStyleForState(Style));

			if (edited == shown)
			{
				return;
			}

			if (InvisibleInput)
			{
				edited = edited.Length < shown.Length ? text.Substring(0, edited.Length) : text + edited.Substring(shown.Length);
			}

			if (InputFilter == "digits")
			{
				edited = new string(edited.Where(char.IsDigit).ToArray());
			}

			if (edited.Length > MaxLength)
			{
				edited = edited.Substring(0, MaxLength);
			}

			SetText(edited);
		}
	}
}
