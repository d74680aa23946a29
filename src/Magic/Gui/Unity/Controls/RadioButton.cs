/*
 * A toggle that shows the TextControl text. Clicking it checks it and clears every other radio
 * button among its parent's children.
 */
using System.Xml;
using Magic.Gui.Unity.Reader;
using Startup;
using UnityEngine;

namespace Magic.Gui.Unity.Controls
{
	/// <summary>
	/// A choice among the radio buttons of the same parent: checking one unchecks the others
	/// </summary>
	public class RadioButton : TextControl
	{
		private bool mf_checked;

		public RadioButton(SceneState _state, XmlNode _node) : base(_state, _node)
		{
			GuiReader.ReadValue(_node, "checked", out mf_checked, false);
		}

		public RadioButton(Control _source) : base(_source)
		{
		}

		public bool IsChecked()
		{
			return mf_checked;
		}

		public void SetChecked(bool value)
		{
			mf_checked = value;

			// Unchecking clears only this button. A button without a parent has no siblings to
			// clear.
			if (value && GetParent() != null)
			{
				foreach (Control sibling in GetParent().GetChildren())
				{
					RadioButton other = sibling as RadioButton;

					if (other != null && other != this)
					{
						other.mf_checked = false;
					}
				}
			}
		}

		protected override void DrawText()
		{
			// GUI.Toggle returns the flipped state when clicked, so a click on a checked button
			// also calls SetChecked(true) and the mouse never unchecks it.
			if (GUI.Toggle(Bounds, mf_checked, new GUIContent(GetText(), TooltipText), GetStyleForState(Style)) != mf_checked)
			{
				SetChecked(true);
			}
		}
	}
}
