using System.Xml;
using Magic.Gui.Unity.Reader;
using Startup;

namespace Magic.Gui.Unity.Controls
{
	/// <summary>
	/// Cell of a grid: its children sit at its top left corner and are aligned inside it
	/// ("align": left, center, right; "valign": top, middle, bottom).
	/// </summary>
	public class GridItem : Control
	{
		public string align;
		public string valign;

		public GridItem(SceneState _state, XmlNode _node) : base(_state, _node)
		{
			GuiReader.ReadValue(_node, "align", out align, "left");
			GuiReader.ReadValue(_node, "valign", out valign, "top");
		}

		public GridItem(Control _source) : base(_source)
		{
		}
	}
}
