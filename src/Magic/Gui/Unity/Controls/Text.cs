using System.Xml;
using Startup;

namespace Magic.Gui.Unity.Controls
{
	/// <summary>
	/// A block of text, wrapped to the control's width
	/// </summary>
	public class Text : TextControl
	{
		public Text(SceneState _state, XmlNode _node) : base(_state, _node)
		{
			Style.wordWrap = true;
		}

		public Text(Control _source) : base(_source)
		{
		}
	}
}
