/*
 * A menu-walk step that reads a TextInput field of the active state by name and applies a fixed
 * text to it once it is visible.
 */
using System;
using Magic.Gui.Unity.Controls;
using Startup;

namespace K
{
    /// <summary>
    /// Puts a text into the named text input of the state.
    /// </summary>
    public class TextInputEntry : MenuEntry
    {
        public readonly string InputName;
        private readonly string text;

        public TextInputEntry(Type stateType, string inputName, string text) : base(stateType, string.Empty)
        {
            InputName = inputName;
            this.text = text;
        }

        public override string ControlName
        {
            get { return InputName; }
        }

        public override bool Run(SceneState state)
        {
            TextInput input = GetControl<TextInput>(state, InputName);
            // Unlike ButtonEntry there is no enabled check; false makes the walk retry each frame
            // until the input is bound and visible or the timeout passes.
            if (input == null || !input.IsVisibleInHierarchy())
            {
                return false;
            }
            Core.Logger.Log("runcheck: type into " + StateType.Name + "." + InputName);
            input.ApplyText(text);
            return true;
        }
    }
}
