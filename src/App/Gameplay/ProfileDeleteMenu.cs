/*
 * Confirms and deletes a profile, by default the current one. On confirmation the profile is
 * handed to ProfileStore.OnChildRemoved. If the store's new current profile is not the default
 * one, a login for it runs through StateNetworkTransfer. When that transfer is removed, or when
 * the default profile is current, the config is saved and this state closes. wasCancelled tells
 * StartupMenu whether the user declined.
 */
using System;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using Core;
using Startup;
using App.States;
using App2;
using Magic.Game.Common.Online;
using Magic.Game.Common.Profile;

namespace App.Gameplay
{
	public class ProfileDeleteMenu : SceneState
	{
		/// <summary>
		/// Set by the caller before activation; null means the current profile. It is cleared on
		/// deactivation.
		/// </summary>
		public XmlProfile profile;
		public Button ButtonCancel;
		public Button ButtonDelete;
		public Text Text;
		public bool wasCancelled;

		public override void OnChildRemoved(ControlNode aMessage)
		{
			if (aMessage is ConfirmScreen)
			{
				ConfirmScreen confirmMsgDialog = aMessage as ConfirmScreen;
				if (confirmMsgDialog.IsConfirmed())
				{
					DoProfileDelete();
				}
				else
				{
					wasCancelled = true;
					RemoveSelf();
				}
			}
			else if (aMessage is StateNetworkTransfer)
			{
				BackInProfileManagement();
			}
			base.OnChildRemoved(aMessage);
		}

		public override void OnDeactivate()
		{
			profile = null;
			base.OnDeactivate();
		}

		public override void OnActivate()
		{
			wasCancelled = false;
			if (profile == null)
				profile = GetState<ProfileStore>().GetCurrentProfile();
			String temp = StringTable.Translate("StateMenuProfileDelete.Text");
			// The nickname fills the first format placeholder of the translated text.
			temp = String.Format(temp, profile.Player.Nickname);
			ActivateSubState<ConfirmScreen>().Text.SetText(temp);
		}

	    protected virtual void OnProfileDeleted()
	    {
	    }

		private void DoProfileDelete()
		{
	        // Profiles linked to the FACEBOOK network type also run the OnProfileDeleted hook
	        // before removal.
	        if (!String.IsNullOrEmpty(profile.Player.SocialId))
	        {
	            if (profile.Player.SocialNetworkType == (int)SocialNetworkType.FACEBOOK)
	            {
	                OnProfileDeleted();
	            }
	        }

			GetState<ProfileStore>().OnChildRemoved(profile);
			profile = GetState<ProfileStore>().GetCurrentProfile();
			if (!profile.IsDefaultProfile)
			{
				GetState<StateNetworkTransfer>().AddLoginCommand(profile.Player.Nickname, profile.Player.Password);
				ActivateSubState<StateNetworkTransfer>();
			}
			else
			{
				BackInProfileManagement();
			}
		}

		private void BackInProfileManagement()
		{
			GetState<ProfileStore>().SaveConfig();
			RemoveSelf();
		}
	}
}
