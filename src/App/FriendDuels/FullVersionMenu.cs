/*
 * Offers the full version: the store button opens a store address built from a translated
 * template, and cancel closes the screen. OnActivate loads the layout and attaches both handlers,
 * and OnDeactivate notifies the menu bar before the base teardown.
 */
using App2;
using Startup;
using Ads;
using Client;
using Core;
using App.Configuration;

using UnityEngine;

using Magic.Gui.Unity.Reader;
using Magic.Gui.Unity.Controls;

using Logger = Core.Logger;

namespace App.FriendDuels
{
    public class FullVersionMenu : SceneState
    {
        public Button ButtonCancel;
        public Button ButtonStore;

        public FullVersionMenu()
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

            TickGuarded<MenuBarManager>().ChangeToState(this);
            this.ChangeActiveSubstate(GuiReader.A(this, "StateGameMenuFullVersion", null));

            ButtonCancel.aQm = OnCancelClicked;
            ButtonStore.aQm = OnStoreClicked;
        }

        private void OpenStore()
        {
            string key = "UpdateFullVersionUrl";
            // The address template comes from the string table under the key UpdateFullVersionUrl.
            string url = StringTable.Translate(key);
            url = url.Replace("%bundleId%", TickGuarded<AppConfig>().Ws.ProductIdentifier);
            // Enum.GetName returns null for a value not defined in MagicBuildTarget, and
            // string.Replace with null then removes the %platform% placeholder.
            url = url.Replace("%platform%", System.Enum.GetName(typeof(MagicBuildTarget), Logger.C()));

            Logger.B(LogCat.WEB, "opening " + key + " " + url);
            Application.OpenURL(url);
        }

        private void OnCancelClicked(Button item)
        {
            RemoveSelf();
        }

        private void OnStoreClicked(Button item)
        {
            OpenStore();
        }
    }
}
