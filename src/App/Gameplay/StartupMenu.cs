/*
 * Chooses the first screen after startup and records the outcome in four public flags. A default
 * profile opens signup, and a profile still flagged ShowAgb opens the terms screen as an existing
 * profile. Any other profile sets showProfileSetup and closes at once. When any child returns, the
 * flags are filled in for profile-related children, and this state always removes itself.
 */
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using Core;
using Startup;
using App.States;
using Magic.Game.Common.Profile;

namespace App.Gameplay
{
	public class StartupMenu : SceneState
	{
		public bool showProfileSetup;
		public bool canProceed;
		public bool isGuestSetup;
		public bool isProfileSelect;

		public override void OnChildRemoved(ControlNode aMessage)
		{
			base.OnChildRemoved(aMessage);
			if (this.IsMessageForProfileChange(aMessage))
			{
				// Profile setup is shown whenever a non-default profile is current after the child
				// has finished.
				showProfileSetup = !(GetState<ProfileStore>().GetCurrentProfile().IsDefaultProfile);
				canProceed = this.IsMessageRegister(aMessage);
				// Guest setup means the signup menu was left with Back.
				isGuestSetup = aMessage is SignupMenuState && (aMessage as SignupMenuState).BackPressed;
				isProfileSelect = aMessage is RegisterScreen;
			}
			RemoveSelf();
		}

		public override void OnActivate()
		{
			base.OnActivate();
			showProfileSetup = false;
			isGuestSetup = false;
			isProfileSelect = false;
			canProceed = false;
			XmlProfile currentProfile = GetState<ProfileStore>().GetCurrentProfile();
			if (currentProfile.IsDefaultProfile)
			{
				ActivateSubState<SignupMenuState>();
			}
			else if (currentProfile.Player.ShowAgb)
			{
				GetState<AgbMenu>().AgbAccepted = true;
				ActivateSubState<AgbMenu>();
			}
			else
			{
				showProfileSetup = true;
				RemoveSelf();
			}
		}

		private bool IsMessageForProfileChange(ControlNode aMessage)
		{
			return aMessage is SignupMenuState || aMessage is LoginMenu || aMessage is RegisterScreen || aMessage is ProfileDeleteMenu;
		}

		/// <summary>
		/// The result comes from LoginMenu.GetCanLogin, RegisterScreen.IsAutoFill or
		/// ProfileDeleteMenu.wasCancelled; a SignupMenuState yields true.
		/// </summary>
		private bool IsMessageRegister(ControlNode aMessage)
		{
			var login = aMessage as LoginMenu;
			if (login != null)
			{
				return login.GetCanLogin();
			}
				
			RegisterScreen register = aMessage as RegisterScreen;
			if (register != null)
			{
				return register.IsAutoFill;
			}
				
			ProfileDeleteMenu profileDelete = aMessage as ProfileDeleteMenu;
			if (profileDelete != null)
			{
				return profileDelete.wasCancelled;
			}
			
			return true;
		}
	}
}
