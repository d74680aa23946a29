/*
 * Shows a scrollable grid of country buttons for the registration form and reports the picked
 * index back. The caller must set countries before the state is pushed. OnActivate loads the
 * layout, wires the scroller and the close button, then clones the ButtonCountry template once for
 * each extra country. A click parses the index from the button id, passes it to
 * RegisterScreen.OnCountryChanged and closes this state.
 */
using System;
using System.Collections.Generic;
using Client;
using Core;
using i;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using Startup;

namespace App.Gameplay {
    public class CountrySelectScreen : SceneState {
        public Magic.Gui.Unity.Controls.Button ButtonClose;
        public Magic.Gui.Unity.Controls.Button ButtonCountry;
        public Magic.Gui.Unity.Controls.Canvas CanvasScroll;
        public Magic.Gui.Unity.Controls.Canvas CanvasContent;

        /// <summary>
        /// Set by the caller before activation. Entry 0 labels the template button and entry i
        /// labels the clone with id "Button" + i, so the list must hold at least one entry.
        /// </summary>
        public List<KeyValuePair<String, String>> countries;
        private CanvasScroller scrollControl;

        public override void OnDeactivate() {
            EngineCall<MenuBarManager>().RequestStateChange(this);
            base.OnDeactivate();
        }

        public override void OnActivate() {
            KeepActive = true;
            base.ChangeActiveSubstate((GuiLayout)GuiReader.Load(this, "StateMenuSelCountry", null));
            ((Control)(object)GetNextSibling()).LayoutCompleted = new Action(OnLayoutCompleted);
            EngineCall<MenuBarManager>().ChangeToState(this);

            if (CanvasScroll != null) {
                scrollControl = new CanvasScroller(CanvasScroll, ScrollPresets.Direction.Vertical);
            }

            ButtonClose.Click = new Action<Button>(ButtonClose_OnClick);
            createCountryButtons();
        }

        public override void Tick() {
            base.Tick();

            if (scrollControl != null && CanvasContent != null && CanvasContent.IsVisible && !GetParent()) {
                scrollControl.Update();
            }
        }

        private void OnLayoutCompleted() {
            if (scrollControl != null) {
                scrollControl.Refresh();
            }
        }

        #region Private helper methods

        private void countrySelected(Object source) {
            // Button ids have the form "Button" + index, so "Button7" yields 7, which is an index
            // into the same countries list.
            EngineCall<RegisterScreen>().OnCountryChanged(Convert.ToInt32(((Button)source).GetId().Replace("Button", string.Empty)));
            RemoveSelf();
        }

        private void createCountryButtons() {
            ButtonCountry.Click = new System.Action<Magic.Gui.Unity.Controls.Button>(this.countrySelected);

            Single offsetX = 1f;
            Single offsetY = 1f;
            Single? pos = ButtonCountry.GetTopValue();
                        
            // The buttons form two columns: odd i sits right of the template and even i starts a
            // new row. With template top 10 and height 30, clone 1 sits at top 10, clones 2 and 3
            // at 41, and clones 4 and 5 at 72.
            for (Int32 i = 1; i < countries.Count; i++) {
                Magic.Gui.Unity.Controls.Button btn = ButtonCountry.Clone(false) as Magic.Gui.Unity.Controls.Button;
                if (btn != null) {
                    btn.SetId("Button" + i);
                    btn.SetText(countries[i].Value);
                    if (i % 2 != 0) {
                        btn.SetLeftValue(ButtonCountry.GetLeftValue() + ButtonCountry.GetWidthValue() + offsetX);
                    }
                    else {
                        pos += ButtonCountry.GetHeightValue() + offsetY;
                    }
                    btn.SetTopValue(pos);
                    ButtonCountry.GetParent().AddChild(btn);
                }
            }
            // The template is renamed only after cloning, and it becomes entry 0 itself.
            ButtonCountry.SetId("Button" + 0);
            ButtonCountry.SetText(countries[0].Value);
        }

        private void ButtonClose_OnClick(Button source) {
            RemoveSelf();
        }
        #endregion
    }
}
