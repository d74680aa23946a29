/*
 * License screen. It closes itself at once when the license text is empty, or on the standalone
 * platform when Logger.L() is false. Otherwise it shows the text in a scroller that Tick drives.
 * OK sets AcceptedLicense in the user config, saves it, and closes the screen.
 */
using UnityEngine;
using App2;
using i;
using Client;
using Startup;
using Core;
using App.Gameplay;
using Magic.Gui.Unity.Reader;
using Magic.Gui.Unity.Controls;
using Ads;

using Canvas = Magic.Gui.Unity.Controls.Canvas;
using Logger = Core.Logger;

namespace App.FriendDuels
{
    public class LicenseMenu : SceneState
    {
        public Button ButtonOk;
        public Canvas CanvasContent;
        public Canvas CanvasText;

        private CanvasScroller scroller;

        public LicenseMenu()
        {
        }

        public override void OnDeactivate()
        {
            TickGuarded<MenuBarManager>().RequestStateChange(this);

            base.OnDeactivate();
        }

        public override void OnActivate()
        {
            base.OnActivate();

            string text = StringTable.TranslateOrDefault("StateGameMenuLicense.TextLicense", string.Empty);

            if (string.IsNullOrEmpty(text))
            {
                RemoveSelf();
                return;
            }

            // On standalone builds, Logger.L() decides whether the license is shown.
            bool isStandalone = Logger.B() == ApplicationPlatform.STANDALONE;

            if (isStandalone && !Logger.L())
            {
                RemoveSelf();
                return;
            }

            // Only a screen that gets past both early exits is marked to stay active and
            // registered with the menu bar.
            KeepActive = true;

            TickGuarded<MenuBarManager>().ChangeToState(this);
            this.ChangeActiveSubstate(GuiReader.A(this, "StateGameMenuLicense", null));
            // ResetScroll runs whenever layout completes, and it uses the scroller created on the
            // next line.
            GetNextSibling().LayoutCompleted = ResetScroll;

            scroller = new CanvasScroller(CanvasText, ScrollPresets.ik.apW);
            
            ButtonOk.aQm = OnOkClicked;
        }

        public override void Tick()
        {
            base.Tick();

            // The scroller is updated only while the content canvas is visible and the GetParent()
            // check is false.
            if (scroller != null && CanvasContent != null && 
                CanvasContent.IsVisible && !GetParent())
            {
                scroller.Update();
            }
        }

        private void AcceptLicense()
        {
            XmlGameUserConfig conf = (XmlGameUserConfig) TickGuarded<UserConfigStore>().GetConfig();
            // Set in memory first, and the save on the next line makes the acceptance persist.
            conf.AcceptedLicense = true;

            TickGuarded<UserConfigStore>().SaveConfig();

            RemoveSelf();
        }
        protected void ResetScroll()
        {
            scroller.A();
        }
        private void OnOkClicked(Button item)
        {
            AcceptLicense();
        }
    }
}
