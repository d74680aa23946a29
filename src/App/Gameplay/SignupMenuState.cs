/*
 * Signup menu scene. On activation it registers with MenuBarManager, loads the "StateMenuSignup"
 * layout with the tags from GetStateTags and wires the buttons. Back sets BackPressed and removes
 * the state. Register clears AgbAccepted and opens AgbMenu, and login opens LoginMenu. The login
 * and register handlers are wired only when both buttons exist.
 */
namespace App.Gameplay
{
    using Client;
    using Core;
    using Magic.Gui.Unity.Controls;
    using Magic.Gui.Unity.Reader;
    using Startup;
    using System;
    using System.Collections.Generic;

    public class SignupMenuState : SceneState
    {
        public bool BackPressed;
        public Button ButtonBack;
        [Platform(new MagicPlatform[0x0])]
        public Button ButtonLogin;
        [Platform(new MagicPlatform[0x0])]
        public Button ButtonRegister;

        public SignupMenuState()
        {
        }

        public override void OnDeactivate()
        {
            // MenuBarManager is told about the state change before base deactivation runs.
            SceneState.aM<MenuBarManager>().RequestStateChange(this);
            base.OnDeactivate();
        }

        /// <summary>
        /// Subclasses can return tags here to pick layout variants, since the list is passed to
        /// GuiReader.A.
        /// </summary>
        protected virtual List<string> GetStateTags()
        {
            return new List<string>();
        }

        public override void OnActivate()
        {
            KeepActive = true;
            // Reset on each activation so a back press from an earlier visit is not read again.
            this.BackPressed = false;
            SceneState.aM<MenuBarManager>().ChangeToState(this);
            this.ChangeActiveSubstate((GuiLayout) GuiReader.A(this, "StateMenuSignup", this.GetStateTags()));
            this.ButtonBack.aQm = new System.Action<Button>(this.OnBackClicked);
            // Both handlers are skipped unless both buttons are present.
            if (((this.ButtonLogin != null) && (this.ButtonRegister != null)))
            {
                this.ButtonRegister.aQm = new System.Action<Button>(this.OnRegisterClicked);
                this.ButtonLogin.aQm = new System.Action<Button>(this.OnLoginClicked);
            }
        }

        private void OnBackClicked(Button q)
        {
            this.BackPressed = true;
            this.RemoveSelf();
        }

        private void OnRegisterClicked(Button q)
        {
            // Cleared so every registration attempt starts with the terms not yet accepted.
            SceneState.aM<AgbMenu>().AgbAccepted = false;
            this.al<AgbMenu>();
        }

        private void OnLoginClicked(Button q)
        {
            this.al<LoginMenu>();
        }
    }
}
