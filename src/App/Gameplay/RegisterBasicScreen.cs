/*
 * Short registration form that sends only nickname, password, email and consent choices. New
 * accounts send a register command. Existing accounts first fetch the stored profile to prefill
 * email and consents, then submit an update command. Both requests run through a pushed
 * StateNetworkTransfer, whose removal is handled in OnChildRemoved here and in the base class.
 */
using System;
using Ads;
using App.States;
using Client;
using Core;
using H;
using Magic.Game.Common.Profile;
using Magic.Game.Common.User;
using Magic.Gui.Unity.Controls;

namespace App.Gameplay
{
    public class RegisterBasicScreen : RegisterScreen
    {
        #region Private helper methods

        protected override void OnSubmit()
        {
            base.OnSubmit();

            XmlUserConfig userConfig = EngineCall<UserConfigStore>().GetConfig();
            XmlProfile currentXmlProfile = EngineCall<ProfileStore>().GetCurrentProfile();
            // Location, edition and language come from the current profile, app settings and user
            // config rather than from the form.
            RegisterData request = new RegisterData()
            {
                NicknameNew = TextInputNickname.GetText(),
                PasswordNew = GetPassword(),
                EmailNew = TextInputEmail.GetText(),
                Location = currentXmlProfile.Player.Location,
                EditionId = EngineCall<AppSettings>().edition.Id,
                LanguageId = userConfig.Language,
                PrivilegePackage = GetAcceptedInfoIds()
            };

            // IsNewAccount picks between a register command and a profile update that wraps the
            // same data.
            if (IsNewAccount)
            {
                EngineCall<StateNetworkTransfer>().AddRegisterCommand(request);
            }
            else
            {
                EngineCall<StateNetworkTransfer>().AddCommand(new UpdateProfileCommand(null, request));
            }

            PushState<StateNetworkTransfer>();
        }

        #endregion

        public override void OnChildRemoved(ControlNode child)
        {
            base.OnChildRemoved(child);

            StateNetworkTransfer transfer = child as StateNetworkTransfer;
            // Only a non-aborted transfer that carried a GetProfileCommand refills the form;
            // register and update results are handled by base.OnChildRemoved above.
            if (transfer != null && !transfer.GetIsAborted())
            {
                GetProfileCommand profileData = transfer.GetChildrenOfType<GetProfileCommand>();
                if (profileData != null)
                {
                    TextInputEmail.SetText(profileData.Email);
                    SetAcceptedInfos(profileData.AcceptedInfos);
                }
            }
        }

        public override void OnActivate()
        {
            base.OnActivate();

            // Password inputs are shown only for new accounts; an existing account keeps its
            // stored password until ButtonChangePwd reveals the inputs.
            CanvasPasswordVisible.IsVisible = TextInputPassword.IsVisible = TextInputConfirm.IsVisible = IsNewAccount;
            CanvasPasswordInvisible.IsVisible = !IsNewAccount;
            ButtonChangePwd.Click = new Action<Button>(ButtonChangePwd_OnClick);

            if (!IsNewAccount)
            {
                TextInputNickname.SetText(EngineCall<ProfileStore>().GetCurrentProfile().Player.Nickname);
                TextInputNickname.SetEnabledSelf(false);
                LabelNicknameD.IsVisible = false;
                LabelTitel.SetText(App2.StringTable.Translate(LabelTitel.GetFullId() + ".Change"));

                // Fetching the profile here is what later triggers the prefill in OnChildRemoved.
                EngineCall<StateNetworkTransfer>().AddCommand(new GetProfileCommand(null));
                PushState<StateNetworkTransfer>();
            }
        }

        private void ButtonChangePwd_OnClick(Button source)
        {
            CanvasPasswordVisible.IsVisible = TextInputPassword.IsVisible = TextInputConfirm.IsVisible = true;
            CanvasPasswordInvisible.IsVisible = false;
            // Both inputs are cleared so the new password is entered from scratch in each.
            TextInputPassword.SetText(string.Empty);
            TextInputConfirm.SetText(string.Empty);
        }
    }
}
