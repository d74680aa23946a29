/*
 * Colour accessors that read or write the TextControl style's normal text colour, so a change
 * shows on the next draw.
 */
using System.Xml;
using Startup;
using UnityEngine;

namespace Magic.Gui.Unity.Controls
{
	/// <summary>
	/// A line of text
	/// </summary>
	public class Label : TextControl
	{
		public Label(SceneState _state, XmlNode _node) : base(_state, _node)
		{
		}

		public Label(Control _source) : base(_source)
		{
		}

		public Color h()
		{
			return GetTextColor();
		}

		public Color GetColor()
		{
			return GetTextColor();
		}

		public void A(Color color)
		{
			SetTextColor(color);
		}
	}
}
