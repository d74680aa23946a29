/*
 * A menu-walk step that reads a Button field of the active state by name and calls its click
 * handler directly, without simulated input.
 */
using System;
using Magic.Gui.Unity.Controls;
using Startup;

namespace K
{
    /// <summary>
    /// Taps the named button of the state once it is bound, visible, enabled and has a handler.
    /// </summary>
    public class ButtonEntry : MenuEntry
    {
        public readonly string ButtonName;

        public ButtonEntry(Type stateType, string buttonName) : this(stateType, buttonName, string.Empty)
        {
        }

        public ButtonEntry(Type stateType, string buttonName, string label) : base(stateType, label)
        {
            ButtonName = buttonName;
        }

        /// <summary>
        /// Naming the field lets the walk skip this step with an error when the state type has no
        /// such field.
        /// </summary>
        public override string ControlName
        {
            get { return ButtonName; }
        }

        public override bool Run(SceneState state)
        {
            Button button = GetControl<Button>(state, ButtonName);
            // Returning false makes the walk retry each frame until the timeout, so a button bound
            // or enabled later is still tapped.
            if (button == null || !button.IsVisibleInHierarchy() || !button.IsEnabled() || button.OnClick == null)
            {
                return false;
            }
            Core.Logger.Log("runcheck: tap " + StateType.Name + "." + ButtonName);
            button.OnClick(button);
            return true;
        }
    }
}
