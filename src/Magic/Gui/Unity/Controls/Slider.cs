/*
 * Draws a box showing the value. While the left mouse button is held over the slider, the
 * pointer's x is mapped onto the MinValue to MaxValue range, clamped, and reported through
 * ValueChanged.
 */
using System;
using System.Globalization;
using System.Xml;
using Magic.Gui.Unity.Reader;
using Startup;
using UnityEngine;

namespace Magic.Gui.Unity.Controls
{
	/// <summary>
	/// A horizontal slider between MinValue and MaxValue; dragging inside it sets the value and
	/// calls ValueChanged.
	/// </summary>
	public class Slider : Control
	{
		public float MinValue;
		public float MaxValue = 1f;
		public Action<Slider> ValueChanged;

		private float mf_value;

		public Slider(SceneState _state, XmlNode _node) : base(_state, _node)
		{
			GuiReader.ReadValue(_node, "min", out MinValue, 0f);
			GuiReader.ReadValue(_node, "max", out MaxValue, 1f);
			// The default is the MinValue read just above.
			GuiReader.ReadValue(_node, "value", out mf_value, MinValue);
		}

		public Slider(Control _source) : base(_source)
		{
		}

		public float Value
		{
			get { return mf_value; }
			set { mf_value = Mathf.Clamp(value, MinValue, MaxValue); }
		}

		public override void DrawBackground()
		{
			base.DrawBackground();

			// "0.##" shows at most two decimals: 2.5 shows as "2.5" and 3 as "3". The invariant
			// culture keeps the decimal point a dot.
			GUI.Box(Bounds, mf_value.ToString("0.##", CultureInfo.InvariantCulture));

			if (GUI.enabled && Input.GetMouseButton(0) && IsMouseOver() && Bounds.width > 0)
			{
				// With min 0, max 10, bounds x 100 and width 200, a pointer at x 150 gives 0 + 10
				// * 50 / 200 = 2.5.
				float value = MinValue + (MaxValue - MinValue) * (GetPointerPosition().x - Bounds.x) / Bounds.width;

				if (value != mf_value)
				{
					Value = value;

					if (ValueChanged != null)
					{
						ValueChanged(this);
					}
				}
			}
		}
	}
}
