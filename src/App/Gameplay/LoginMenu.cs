/*
 * Logs a user in, either at once with credentials given through SetCredentials or through a
 * nickname and password form. The form path runs a VersionCheckState first; if its update was
 * skipped, the encrypted password is queued as a login command on the shared StateNetworkTransfer.
 * That transfer comes back through OnChildRemoved. When CreateScriptProxy() is true, the login
 * result is copied into a profile and location and sync commands are queued before the transfer is
 * re-added. Otherwise OnUpdateAltitude applies the results and then opens the terms screen, opens
 * registration, or closes. StartupMenu reads GetCanLogin when this state is removed.
 */
using System;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using Core;
using Startup;
using App.States;
using App2;
using Client;
using Magic.Game.Common.Online;
using Magic.Game.Common.Profile;

namespace App.Gameplay
{
	public class LoginMenu : SceneState
	{
		public Button ButtonBack;
		public Button ButtonNext;
		[Platform(new MagicPlatform[] { MagicPlatform.MOBILE })]
		public Button ButtonPassword;
		public TextInput TextInputNickname;
		public TextInput TextInputPassword;

		/// <summary>
		/// Set by the caller and cleared on deactivation. When no credentials are held after the
		/// transfers, it sends the user to registration instead of closing.
		/// </summary>
		public bool autoLogin;
		
		private string mPassword;
		private string mLoginNickname;
		private string mLoginPassword;
		/// <summary>
		/// False after a sync response was applied, true otherwise; reset to true on each
		/// activation.
		/// </summary>
		private bool mCanLogin;


		public bool GetCanLogin()
		{
			return mCanLogin;
		}

		private void SetCanLogin(bool value)
		{
			mCanLogin = value;
		}

		public override void OnChildRemoved(ControlNode aMessage)
		{
			base.OnChildRemoved(aMessage);
			if (aMessage is VersionCheckState)
			{
				var versionCheck = aMessage as VersionCheckState;
				if (versionCheck.IsUpdateSkipped)
				{
					string password = Logger.EncryptPassword(TextInputPassword.GetText());
					GetState<StateNetworkTransfer>().AddLoginCommand(TextInputNickname.GetText(), password);
					ActivateSubState<StateNetworkTransfer>();
				}
				return;
			}
			if (aMessage is RegisterScreen)
			{
				RemoveSelf();
				return;
			}
			var transfer = aMessage as StateNetworkTransfer;
			if (transfer == null)
			{
				return;
			}
			if (transfer.CreateScriptProxy())
			{
				// An aborted login closes this state only when credentials were supplied from
				// outside; otherwise the form stays open for another try.
				if (!transfer.GetIsAborted())
				{
					var connection = GetState<StateNetworkTransfer>().GetActiveConnection();
					XmlProfile profile = GetState<ProfileStore>().LoginOrCreate(connection.UserName, connection.Password);
					profile.Player.SocialId = connection.atP;
					profile.Player.SocialNetworkType = connection.atO;
					profile.Player.SocialName = connection.ato;
					profile.Player.ShowAgb = connection.atK;
					// Location is queued only for a non-default profile not yet saved online.
					if (!profile.IsDefaultProfile && !profile.Player.OnlineSaved)
					{
						transfer.AddCommand(new LocationMessage());
					}
					// Sync is requested for the default profile, or when Controls or Settings has
					// an OnlineSaved value other than false, including unset.
					if (profile.IsDefaultProfile || profile.Controls.OnlineSaved != false || profile.Settings.OnlineSaved != false)
					{
						transfer.AddCommand(new SyncResponse());
					}
					// Subclass hook that runs before the transfer is added back to run the queued
					// commands.
					OnBind(transfer);
					AddChild(transfer);
				}
				else if (HasUserCredentials())
				{
					RemoveSelf();
				}
				return;
			}
			OnUpdateAltitude(transfer);
		}

		protected virtual void OnUpdateAltitude(StateNetworkTransfer transfer)
		{
			XmlProfile currentProfile = GetState<ProfileStore>().GetCurrentProfile();
			LocationMessage location = transfer.GetChildrenOfType<LocationMessage>();
			if (location != null && !transfer.GetIsAborted())
			{
				currentProfile.Player.Location = location.Location;
				currentProfile.Player.OnlineSaved = true;
			}
			SyncResponse sync = transfer.GetChildrenOfType<SyncResponse>();
			// A sync response, even on an aborted transfer, makes GetCanLogin false; no response
			// keeps it true.
			SetCanLogin(!ApplyServerProfile(transfer, sync));
			if (currentProfile.Player.ShowAgb)
			{
				// Copies ShowAgb, always true inside this branch, into AgbAccepted so the terms
				// screen treats the profile as existing.
				GetState<AgbMenu>().AgbAccepted = GetState<ProfileStore>().GetCurrentProfile().Player.ShowAgb;
				AddChild(GetState<AgbMenu>());
			}
			else if (autoLogin && !HasUserCredentials())
			{
				GetState<RegisterScreen>().IsNewAccount = false;
				ChangeToState<RegisterScreen>();
			}
			else
			{
				RemoveSelf();
			}
		}

		/// <summary>
		/// Returns false without touching anything when no sync response arrived. Otherwise, unless
		/// the transfer was aborted, it replaces Settings and Controls with the server's strings
		/// when they are not XML documents and parse into comma-separated key:value pairs such as
		/// "a:1,b:2". Each replaced part is marked as saved online and a ProfileChangedEvent is
		/// raised; parts whose OnlineSaved is still unset become false. In both sync cases the
		/// config is saved and true is returned.
		/// </summary>
		public static bool ApplyServerProfile(StateNetworkTransfer transfer, SyncResponse sync)
		{
			if (sync != null)
			{
				XmlProfile currentProfile = GetState<ProfileStore>().GetCurrentProfile();
				if (!transfer.GetIsAborted())
				{
					string appearance;
					if (sync.Properties.TryGetValue(Property.APPEARANCE, out appearance))
					{
						XmlDictionary<string> settings = null;
						if (!appearance.StartsWith("<?xml"))
						{
							// Deserialize yields null for an empty string or an odd number of key
							// and value parts, which leaves the current settings in place.
							settings = XmlDictionary<string>.Deserialize(appearance);
						}
						if (settings != null)
						{
							currentProfile.Settings = settings;
							currentProfile.Settings.OnlineSaved = true;
							ControlNode.RaiseRootEvent(new ProfileChangedEvent(), true);
						}
					}
					string controls;
					if (sync.Properties.TryGetValue(Property.CONTROLS, out controls))
					{
						XmlDictionary<string> controlSettings = null;
						if (!controls.StartsWith("<?xml"))
						{
							controlSettings = XmlDictionary<string>.Deserialize(controls);
						}
						if (controlSettings != null)
						{
							currentProfile.Controls = controlSettings;
							currentProfile.Controls.OnlineSaved = true;
							ControlNode.RaiseRootEvent(new ProfileChangedEvent { ChangedProperty = Property.CONTROLS }, true);
						}
					}
					if (!currentProfile.Controls.OnlineSaved.HasValue)
					{
						currentProfile.Controls.OnlineSaved = false;
					}
					if (!currentProfile.Settings.OnlineSaved.HasValue)
					{
						currentProfile.Settings.OnlineSaved = false;
					}
				}
				GetState<ProfileStore>().SaveConfig();
				return true;
			}
			return false;
		}

		public override void OnDeactivate()
		{
			GetState<MenuBarManager>().RequestStateChange(this);
			// Clearing the stored credentials makes the next activation show the form instead of
			// logging in at once.
			autoLogin = false;
			mPassword = null;
			mLoginNickname = mLoginPassword = null;
			base.OnDeactivate();
		}

		public override void OnActivate()
		{
			base.OnActivate();
			GetState<MenuBarManager>().ChangeToState(this);
			SetCanLogin(true);

			// With credentials held, the form is never built and the login command is sent at
			// once.
			if (HasUserCredentials())
			{
				DoLogin();
				return;
			}

			KeepActive = true;
			ChangeActiveSubstate(GuiReader.Process(this, "StateMenuLogin"));
			ButtonBack.mOnClick = ButtonBackOnClick;
			ButtonNext.mOnClick = ButtonNextOnClick;
			ButtonNext.SetEnabledSelf(false);

			if (ButtonPassword != null)
			{
				string url = StringTable.Translate("ForgottenPwdLink");
				// "%lang%" in the translated link is replaced with the user's configured language;
				// an empty result disables the button.
				url = url.Replace("%lang%", GetState<UserConfigStore>().GetConfig().Language);

				if (String.IsNullOrEmpty(url))
				{
					ButtonPassword.SetEnabledSelf(false);
				}
				else
				{
					ButtonPassword.mOnClick = button =>
					{
						Logger.LogInfo(LogCat.NETWORK, "opening ForgottenPwdLink " + url);
						UnityEngine.Application.OpenURL(url);
					};
				}
			}

			XmlProfile currentProfile = GetState<ProfileStore>().GetCurrentProfile();
			// A current non-default profile fixes the nickname field, unless the user came from
			// the signup menu.
			if (!(EnteredFromState is SignupMenuState) && !currentProfile.IsDefaultProfile)
			{
				TextInputNickname.ApplyText(currentProfile.Player.Nickname);
				TextInputNickname.SetEnabledSelf(false);
			}
		}


		public override void Tick()
		{
			base.Tick();
			if (ButtonNext != null)
			{
				// Runs every frame, so Next follows both inputs and overrides the disabled state
				// set on activation.
				ButtonNext.SetEnabledSelf(TextInputPassword.IsCorrectlyFilled() &&
				                          TextInputNickname.IsCorrectlyFilled());
			}
		}


		protected virtual void OnBind(StateNetworkTransfer transfer)
		{
		}

		public void SetCredentials(String aNickname, String aPassword)
		{
			mLoginNickname = aNickname;
			mLoginPassword = aPassword;
		}


		private void ButtonBackOnClick(Button aSct)
		{
			if (EnteredFromState is SignupMenuState)
			{
				ChangeToState<SignupMenuState>();
			}
			else
			{
				RemoveSelf(); // back soft key like behaviour in other states
			}
		}


		private void ButtonNextOnClick(Button aSct)
		{
			ActivateSubState<VersionCheckState>();
		}


		private Boolean HasUserCredentials()
		{
			// True when a nickname was set or mPassword is non-empty.
			return !string.IsNullOrEmpty(mLoginNickname) || !string.IsNullOrEmpty(mPassword);
		}


		private void DoLogin()
		{
			GetState<StateNetworkTransfer>().AddLoginCommand(mLoginNickname, mLoginPassword);
			ActivateSubState<StateNetworkTransfer>();
		}
	}
}
