/*
 * Modal help dialog that loads its layout, shows a translated text chosen by the screen it was
 * opened from, and closes itself when OK is clicked.
 */
using App2;
using Client;
using Core;
using Magic.Gui.Unity.Controls;
using Startup;

namespace App.Gameplay {
    public class QuickHelpScreen : SceneState {
        public Magic.Gui.Unity.Controls.Button ButtonOk;
        public Magic.Gui.Unity.Controls.Text Text;

        public override void OnDeactivate() {
            EngineCall<MenuBarManager>().RequestStateChange(this);
            base.OnDeactivate();
        }

        public override void OnActivate() {
            KeepActive = true;
            EngineCall<MenuBarManager>().ChangeToState(this);
            ChangeActiveSubstate((GuiLayout)Magic.Gui.Unity.Reader.GuiReader.Load(this, "StateMenuQuickHelp", null));
            ButtonOk.Click = new System.Action<Button>(ButtonOk_OnClick);
            // The key is the text control's full id plus the parent state's type name, so each
            // opening screen gets its own entry.
            Text.SetText(StringTable.Translate(Text.GetFullId() + "." + ((ControlNode)this).GetParent().GetType().Name));
        }

        private void ButtonOk_OnClick(Button source) {
            RemoveSelf();
        }
    }
}
