using System.Xml;
using Startup;

namespace Magic.Gui.Unity.Controls
{
	/// <summary>
	/// An animated image; drawn like an Image
	/// </summary>
	public class ImageSequence : Image
	{
		public ImageSequence(SceneState _state, XmlNode _node) : base(_state, _node)
		{
		}

		public ImageSequence(Control _source) : base(_source)
		{
		}
	}
}
