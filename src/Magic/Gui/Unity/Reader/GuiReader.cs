using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using App.Configuration;
using Magic.Gui.Unity.Controls;
using Startup;
using UnityEngine;
using Logger = Core.Logger;

namespace Magic.Gui.Unity.Reader
{
	/// <summary>
	/// Reads a layout file (Gui/Layouts/Name.xml: one element per control, the element name is the
	/// control type, the attributes are its values) and builds its controls for a state.
	/// </summary>
	public static class GuiReader
	{
		public const string LayoutFolder = "Gui/Layouts/";

		/// <summary>
		/// Builds the layout of the given name for the state. Controls with a loadCondition are
		/// built only when one of their conditions is among the tags. The root control gets the
		/// layout name as id when it has none, so that its controls' full ids are "Layout.Id".
		/// </summary>
		/// <returns>
		/// the root control, null if the layout can't be read
		/// </returns>
		public static Control A(SceneState owner, string layoutName, List<string> tags = null)
		{
			TextAsset asset = ResourceLoader.A(owner, LayoutFolder + layoutName + ".xml") as TextAsset;

			if (asset == null)
			{
				Logger.LogError(LogCat.GUI, "GuiReader: layout '" + layoutName + "' not found", null);
				return null;
			}

			XmlDocument document = new XmlDocument();
			document.LoadXml(asset.text);

			return Build(owner, document.DocumentElement, null, layoutName, tags);
		}

		public static Control Load(SceneState owner, string layoutName, List<string> tags = null)
		{
			return A(owner, layoutName, tags);
		}

		public static Control Read(SceneState owner, string layoutName, List<string> tags = null)
		{
			return A(owner, layoutName, tags);
		}

		public static Control Process(SceneState owner, string layoutName)
		{
			return A(owner, layoutName);
		}

		private static Control Build(SceneState owner, XmlNode node, Control parent, string layoutName, List<string> tags)
		{
			Type type = typeof(Control).Assembly.GetType(typeof(Control).Namespace + "." + node.Name);

			if (type == null || !typeof(Control).IsAssignableFrom(type) || type.IsAbstract)
			{
				Logger.LogError(LogCat.GUI, "GuiReader: unknown control type '" + node.Name + "' in layout '" + layoutName + "'", null);
				return null;
			}

			Control control = (Control)Activator.CreateInstance(type, owner, node);

			if (control.LoadConditions != null && (tags == null || !control.LoadConditions.Any(tags.Contains)))
			{
				return null;
			}

			if (parent == null)
			{
				if (string.IsNullOrEmpty(control.GetId()))
				{
					control.SetId(layoutName);
				}
			}
			else
			{
				parent.AddChild(control);
			}

			control.InitializeTooltipStyles();

			foreach (XmlNode child in node.ChildNodes)
			{
				if (child.NodeType == XmlNodeType.Element)
				{
					Build(owner, child, control, layoutName, tags);
				}
			}

			return control;
		}

		#region values
		private static string Attribute(XmlNode node, string name)
		{
			XmlAttribute attribute = node.Attributes != null ? node.Attributes[name] : null;
			return attribute != null ? attribute.Value.Trim() : null;
		}

		public static void ReadValue(XmlNode node, string name, out string value, string defaultValue)
		{
			value = Attribute(node, name) ?? defaultValue;
		}

		public static void ReadValue(XmlNode node, string name, out bool value, bool defaultValue)
		{
			string text = Attribute(node, name);
			value = text == null ? defaultValue : text.Equals("true", StringComparison.OrdinalIgnoreCase) || text == "1";
		}

		public static void ReadValue(XmlNode node, string name, out int value, int defaultValue)
		{
			string text = Attribute(node, name);
			if (text == null || !int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
			{
				value = defaultValue;
			}
		}

		public static void ReadValue(XmlNode node, string name, out float value, float defaultValue)
		{
			string text = Attribute(node, name);
			if (text == null || !float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
			{
				value = defaultValue;
			}
		}

		public static void ReadValue(XmlNode node, string name, out Nullable<float> value, Nullable<float> defaultValue)
		{
			bool isPercent;
			ReadValue(node, name, out value, out isPercent, defaultValue);
		}

		/// <summary>
		/// Reads a size: "120" or "50%"
		/// </summary>
		public static void ReadValue(XmlNode node, string name, out Nullable<float> value, out bool isPercent, Nullable<float> defaultValue)
		{
			string text = Attribute(node, name);
			isPercent = text != null && text.EndsWith("%");
			float parsed;

			if (text != null && float.TryParse(text.TrimEnd('%'), NumberStyles.Float, CultureInfo.InvariantCulture, out parsed))
			{
				value = parsed;
			}
			else
			{
				value = defaultValue;
			}
		}

		/// <summary>
		/// Reads a colour: "#RRGGBB" or "#RRGGBBAA"
		/// </summary>
		public static void ReadValue(XmlNode node, string name, out Color value, Color defaultValue)
		{
			string text = Attribute(node, name);
			uint rgba;

			if (text == null || !text.StartsWith("#") || (text.Length != 7 && text.Length != 9)
				|| !uint.TryParse(text.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out rgba))
			{
				value = defaultValue;
				return;
			}

			if (text.Length == 7)
			{
				rgba = (rgba << 8) | 0xFF;
			}

			value = new Color((rgba >> 24) / 255f, ((rgba >> 16) & 0xFF) / 255f, ((rgba >> 8) & 0xFF) / 255f, (rgba & 0xFF) / 255f);
		}
		#endregion
	}
}
