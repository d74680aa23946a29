/*
 * Shared base for the registration and account edit forms. It loads the register layout, builds
 * consent toggles from translated info texts, and validates nickname, password and email every
 * tick to enable the submit button. Subclasses override OnSubmit to push a StateNetworkTransfer
 * and ValidateForm to add fields. When a transfer ends, a profile update or PreUpdate result leads
 * to VersionCheckState. Removing that state either starts a login with the entered credentials or
 * closes the screen. A transfer that creates a script proxy stores the connection's credentials in
 * the profile store and closes the screen.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Ads;
using App.States;
using App2;
using Client;
using Core;
using H;
using Magic.Game.Common.Profile;
using Magic.Game.Common.User;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using Startup;

namespace App.Gameplay
{
    public class RegisterScreen : SceneState
    {
        /// <summary>
        /// These are static defaults. OnActivate replaces them with the colors of two layout
        /// labels, and because they are static the values carry over to every later instance and
        /// subclass.
        /// </summary>
        protected static UnityEngine.Color ValidColor = new UnityEngine.Color(0f, 1f, 0f);
        protected static UnityEngine.Color ErrorColor = new UnityEngine.Color(1f, 0f, 0f);

        public Button ButtonBack;
        public Button ButtonNext;
        public Button ButtonChangePwd;
        public Canvas CanvasPasswordVisible;
        public Canvas CanvasPasswordInvisible;
        public Label LabelNicknameD;
        public Label LabelPasswordD;
        public Label LabelConfirmD;
        public Label LabelEmailD;
        public TextInput TextInputNickname;
        public TextInput TextInputPassword;
        public TextInput TextInputConfirm;
        public TextInput TextInputEmail;
        public Label LabelTitel;
        /// <summary>
        /// Chooses between creating an account and editing the current one. It switches the submit
        /// text, whether the nickname is checked, and which command subclasses send.
        /// </summary>
        public bool IsNewAccount;
        /// <summary>
        /// True from activation until a successful connection has stored credentials in
        /// OnChildRemoved.
        /// </summary>
        public bool IsAutoFill { get; private set; }
        /// <summary>
        /// One entry per consent canvas in order, hidden ones included, so entry i belongs to "CanvasInfo" + (i +
        /// 1) and "RegistrationInfoText" + (i + 1).
        /// </summary>
        private List<bool> acceptedValues;

        public override void OnChildRemoved(ControlNode child)
        {
            base.OnChildRemoved(child);

            // A version check ends the flow. If its update was skipped, the entered nickname and
            // password start a login transfer; otherwise this screen closes.
            if (child is VersionCheckState)
            {
                VersionCheckState versionCheck = child as VersionCheckState;
                if (versionCheck.IsUpdateSkipped)
                {
                    EngineCall<StateNetworkTransfer>().AddLoginCommand(TextInputNickname.GetText(), GetPassword());
                    PushState<StateNetworkTransfer>();
                    return;
                }
                RemoveSelf();
            }

            StateNetworkTransfer transfer = child as StateNetworkTransfer;
            // Only a transfer that was not aborted is handled here; an aborted one falls through
            // with no effect.
            if (transfer != null && !transfer.GetIsAborted())
            {
                UpdateProfileCommand updateCommand = transfer.GetChildrenOfType<UpdateProfileCommand>();
                // Register or update results are followed by a version check. The online statistic
                // is logged first, with register set to true.
                if (transfer.PreUpdate() || updateCommand != null)
                {
                    SaveOnlineStatistic(true);
                    PushState<VersionCheckState>();
                    return;
                }

                if (transfer.CreateScriptProxy())
                {
                    SaveOnlineStatistic(true);
                    J.DigaCommandSender connection = EngineCall<StateNetworkTransfer>().GetActiveConnection();
                    Logger.Assert(transfer.GetIsAborted() || connection != null);

                    if (!transfer.GetIsAborted() && connection != null)
                    {
                        ProfileStore profiles = EngineCall<ProfileStore>();
                        XmlProfile currentXmlProfile = EngineCall<ProfileStore>().GetCurrentProfile();

                        // A default profile takes over the new credentials and has its settings
                        // and controls marked as not yet saved online. Any other profile is logged
                        // in or created under those credentials.
                        if (currentXmlProfile.IsDefaultProfile)
                        {
                            profiles.UpdateCurrentCredentials(connection.UserName, connection.Password);
                            currentXmlProfile.Settings.OnlineSaved = (ProtoNullable<bool>)false;
                            currentXmlProfile.Controls.OnlineSaved = (ProtoNullable<bool>)false;
                        }
                        else
                        {
                            profiles.LoginOrCreate(connection.UserName, connection.Password);
                        }

                        IsAutoFill = false;
                        // The config is saved only when a connection was found, but the screen
                        // closes either way.
                        profiles.SaveConfig();
                    }

                    RemoveSelf();
                    return;
                }
            }
        }

        public override void OnDeactivate()
        {
            EngineCall<MenuBarManager>().RequestStateChange(this);
            base.OnDeactivate();
        }

        /// <summary>
        /// Toggles the two images of the clicked consent canvas and stores the new state; canvas id
        /// "CanvasInfo3" yields 3 and updates acceptedValues[2].
        /// </summary>
        private void AcceptChanged(Button source)
        {
            Canvas cv = source.GetParent() as Canvas;
            Image accepted = source.GetParent().GetControlById<Image>("ImageAccepted");
            Image declined = source.GetParent().GetControlById<Image>("ImageDeclined");

            Logger.Assert((cv != null) && (accepted != null) && (declined != null));

            accepted.IsVisible = !accepted.IsVisible;
            declined.IsVisible = !declined.IsVisible;

            int idx = Convert.ToInt32(cv.GetId().Replace("CanvasInfo", string.Empty));
            acceptedValues[idx - 1] = accepted.IsVisible;
        }

        public override void OnActivate()
        {
            base.OnActivate();
            IsAutoFill = true;
            KeepActive = true;
            // Fields such as ButtonBack and ButtonNext are used only after this layout load.
            ChangeActiveSubstate((GuiLayout)GuiReader.Load(this, "StateMenuRegister", null));
            EngineCall<MenuBarManager>().ChangeToState(this);

            ButtonBack.Click = new Action<Button>(ButtonBack_OnClick);
            ButtonNext.SetText(StringTable.TranslateOrDefault(ButtonNext.GetFullId() + (IsNewAccount ? ".Register" : ".Save"), string.Empty));
            ButtonNext.Click = new Action<Button>(ButtonNextRegister_OnClick);
            // Submit starts disabled; Tick enables it once ValidateForm passes.
            ButtonNext.SetEnabledSelf(false);

            acceptedValues = new List<bool>();
            Int32 idx = 1;
            Canvas cv;
            // Walks CanvasInfo1, CanvasInfo2, ... until one is missing; a canvas whose text is
            // empty is hidden and gets a false acceptedValues entry, so indices stay aligned with
            // the canvas ids.
            while ((cv = ((Control)(object)base.GetNextSibling()).GetControlById<Canvas>("CanvasInfo" + idx)) != null)
            {
                string info = StringTable.TranslateOrDefault("RegistrationInfoText" + idx, string.Empty);
                cv.IsVisible = !string.IsNullOrEmpty(info);
                if (string.IsNullOrEmpty(info))
                    acceptedValues.Add(false);

                if (!string.IsNullOrEmpty(info))
                {
                    // A text starting with "|+|" is accepted by default. Both the "|+|" and "|-|"
                    // markers are removed before display, so "|+| Send news" shows "Send news" and
                    // starts accepted.
                    bool accepted = info.StartsWith("|+|");
                    acceptedValues.Add(accepted);

                    // remove tags from infotext
                    info = info.Replace("|+|", string.Empty).Replace("|-|", string.Empty).Trim();

                    Button btn = cv.GetControlById<Button>("ButtonInfo");
                    Text txtInfo = cv.GetControlById<Text>("TextInfo");
                    Logger.Assert(btn != null && txtInfo != null);

                    txtInfo.SetText(info);

                    btn.Click = new Action<Button>(AcceptChanged);

                    SetCanvasInfo(cv, accepted);
                }

                ++idx;
            }

            // Two optional labels in the layout only carry the valid and error colors; after their
            // text colors are copied, they are removed from their parent's children.
            Control c = (object)base.GetNextSibling() as Control;
            if (c != null)
            {
                Label lLabel = c.GetControlById<Label>("LabelColorRegisterGood");
                if (lLabel != null)
                {
                    ValidColor = lLabel.GetTextColor();
                    lLabel.GetParent().GetChildren().Remove(lLabel);
                }

                lLabel = c.GetControlById<Label>("LabelColorRegisterBad");
                if (lLabel != null)
                {
                    ErrorColor = lLabel.GetTextColor();
                    lLabel.GetParent().GetChildren().Remove(lLabel);
                }
            }
        }

        private void SetCanvasInfo(Canvas cv, bool accepted)
        {
            Image accepting = cv.GetControlById<Image>("ImageAccepted");
            Image declining = cv.GetControlById<Image>("ImageDeclined");

            Logger.Assert(accepting != null && declining != null);

            accepting.IsVisible = accepted;
            declining.IsVisible = !accepted;
        }

        public override void Tick()
        {
            base.Tick();

            // Validation runs every frame, so label colors and the submit button follow the inputs
            // without a separate change event.
            ButtonNext.SetEnabledSelf(ValidateForm());
        }

        protected virtual String GetPassword()
        {
            // A visible password input means a new password is being typed, and it is hashed with
            // Logger.Hash; a hidden input reuses the password stored in the current profile.
            return TextInputPassword.IsVisible ? Logger.Hash(TextInputPassword.GetText()) : EngineCall<ProfileStore>().GetCurrentProfile().Player.Password;
        }

        protected virtual Boolean ValidateForm()
        {
            // The nickname is checked only for new accounts, since the edit forms disable that
            // input.
            bool nicknameValid = IsNewAccount ? GetChildrenOfType() : true;
            LabelNicknameD.SetTextColor(nicknameValid ? ValidColor : ErrorColor);

            // Password checks are skipped while the password input is hidden; the confirm text
            // must also equal the password text exactly.
            bool passwordValid = !TextInputPassword.IsVisible || TextInputPassword.AcceptChanges();
            LabelPasswordD.SetTextColor(passwordValid ? ValidColor : ErrorColor);

            bool confirmValid = !TextInputPassword.IsVisible || TextInputConfirm.AcceptChanges() && TextInputPassword.GetText() == TextInputConfirm.GetText();
            LabelConfirmD.SetTextColor(confirmValid ? ValidColor : ErrorColor);

            // GetNextSibling and GetChildrenOfType here are the email and nickname checks declared
            // below, which hide the inherited methods of the same name; base.GetNextSibling()
            // elsewhere reaches the inherited method.
            bool emailValid = GetNextSibling();
            LabelEmailD.SetTextColor(emailValid ? ValidColor : ErrorColor);

            Boolean guestValid = (CanvasPasswordVisible != null && CanvasPasswordVisible.IsVisible) ? passwordValid && confirmValid : true;
            return nicknameValid && guestValid && confirmValid && emailValid;
        }

        /// <summary>
        /// Requires 3 to 13 letters, digits or underscores over the whole text, then AcceptChanges:
        /// "ab" and "bad-name" fail, while "player_1" passes.
        /// </summary>
        protected new Boolean GetChildrenOfType()
        {
            string nickname = TextInputNickname.GetText();
            bool matches = false;
            if (nickname != null)
                matches = Regex.IsMatch(nickname, "^[A-Za-z0-9_]{3,13}$");
            return matches && TextInputNickname.AcceptChanges();
        }

        protected new Boolean GetNextSibling()
        {
            string email = TextInputEmail.GetText();
            bool matches = false;
            if (email != null)
                matches = Regex.IsMatch(email, "^[\\w-]+(?:\\.[\\w-]+)*@(?:[\\w-]+\\.)+[a-zA-Z]{2,7}$");
            return matches && TextInputEmail.AcceptChanges();
        }

        #region Event handlers

        private void ButtonBack_OnClick(Button source)
        {
            // Returns to the state this screen was entered from.
            ChangeToState(EnteredFromState);
        }

        /// <summary>
        /// No-op here; subclasses build and push the network request.
        /// </summary>
        protected virtual void OnSubmit() {}

        /// <summary>
        /// Lists the zero-based indices of accepted entries: values true, false, true give "0,2",
        /// and no accepted entries give an empty string. Canvas numbers are one-based, so "0" means
        /// CanvasInfo1.
        /// </summary>
        protected String GetAcceptedInfoIds() {

            String converted = String.Empty;
            for (Int32 i = 0; i < acceptedValues.Count; i++)
            {
                if (acceptedValues[i])
                    converted += i + ",";
            }
            return converted.TrimEnd(',');
        }

        /// <summary>
        /// Resets each entry to its "|+|" default, then marks every parsable index in the package
        /// below Count as accepted, so the package can add acceptances but not remove defaults.
        /// Finally, every canvas from CanvasInfo1 onward is redrawn.
        /// </summary>
        public void SetAcceptedInfos(String package)
        {
            for (Int32 i = 0; i < acceptedValues.Count; i++)
            {
                String info = StringTable.TranslateOrDefault("RegistrationInfoText" + (i + 1), string.Empty);
                bool accepted = info.StartsWith("|+|");
                acceptedValues[i] = accepted;
            }

            String[] result = package.Split(',');
            if (result != null)
            {
                foreach (String id in result)
                {
                    int readed;
                    if (int.TryParse(id, out readed) && readed < acceptedValues.Count)
                    {
                        acceptedValues[readed] = true;
                    }
                }
            }

            for (Int32 i = 0; i < acceptedValues.Count; i++)
            {
                Canvas cv = ((Control)(object)base.GetNextSibling()).GetControlById<Canvas>("CanvasInfo" + (i + 1));
                SetCanvasInfo(cv, acceptedValues[i]);
            }
        }

        /// <summary>
        /// CountrySelectScreen calls this with the picked index; RegisterDetailsScreen overrides
        /// it.
        /// </summary>
        public virtual void OnCountryChanged(Int32 index) { }

        private void ButtonNextRegister_OnClick(Button source)
        {
            OnSubmit();
        }

        #endregion

        #region Private helper methods

        /// <summary>
        /// Logs an "online" state message with five placeholders: register flag, edition, language,
        /// location and country code. Both calls in this class pass register as true.
        /// </summary>
        private void SaveOnlineStatistic(bool register) {
            XmlProfile profile = EngineCall<ProfileStore>().GetCurrentProfile();
            XmlUserConfig config = EngineCall<UserConfigStore>().GetConfig();
            String gui = "online";
            Dictionary<String, String> placeholders = new Dictionary<String, String>();
            placeholders.Add("register", register ? "1" : "0");
            placeholders.Add("edition", EngineCall<AppSettings>().edition.Id);
            placeholders.Add("language", config.Language);
            placeholders.Add("location", string.Empty + profile.Player.Location);
            placeholders.Add("country", EngineCall<CountryCheckState>().CountryCode);
            LogStateMessage(gui, placeholders);
        }
        #endregion
    }
}
