/*
 * Holds two states. AltitudeEventRelay adds a RaceStartedEvent command when bound to a transfer.
 * On a successful reply, it stores the reply's count as the pending challenge count and raises an
 * AltitudeEvent from the root. MainMenuState builds the main menu: on enable it loads the edition
 * and user config, counts visits, checks the licence and location, queues startup commands for a
 * non-default profile, and wires the buttons through MainMenuButtonHandlers. Its child-removal
 * handler applies network results, runs the location check after LicenseMenu closes, and restores
 * the content after ShareState closes. Sound on/off is kept in userConfig.SoundVolumes, keyed by
 * sound group name.
 */
using Magic.Game.Common;
using Magic.Game.Common.Profile;
using Magic.Game.Common.User;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using System.Collections.Generic;
using UnityEngine;
using Core;
using Startup;
using Ads;
using Client;
using App.Gameplay;
using App.States;
using App2;
using Canvas = Magic.Gui.Unity.Controls.Canvas;

namespace App.FriendDuels
{
	public class AltitudeEventRelay : LoginMenu
	{
		public AltitudeEventRelay()
		{
		}

		protected override void OnBind( StateNetworkTransfer q )
		{
			base.OnBind( q );
			// The command is added after the base binding has run.
			q.AddCommand( new H.RaceStartedEvent( this ) );
		}

		protected override void OnUpdateAltitude( StateNetworkTransfer q )
		{
			// Aborted transfers and failed responses are ignored; the base handler still runs in
			// every case.
			if ( q != null && !q.GetIsAborted() )
			{
				H.RaceStartedEvent raceStarted = q.GetChildrenOfType<H.RaceStartedEvent>();
				if ( raceStarted != null && !raceStarted.E() )
				{
					// The count is stored before the event is raised, so handlers that read it see
					// the new value.
					SceneState.TickGuarded<FriendDuelMenu>().PendingChallengeCount = raceStarted.alt;
					ControlNode.RaiseRootEvent( new AltitudeEventRelay.AltitudeEvent
					{
						Altitude = raceStarted.alt
					}, true );
				}
			}
			base.OnUpdateAltitude( q );
		}

		public class AltitudeEvent
		{
			public int Altitude;
		}
	}

	public class MainMenuState : SceneState
	{
		public MainMenuState()
		{
		}

		public override void OnChildRemoved( ControlNode q )
		{
			// Base handling runs last, after the removed child has been dealt with.
			if ( q is StateNetworkTransfer )
			{
				StateNetworkTransfer transfer = q as StateNetworkTransfer;
				if ( transfer != null )
				{
					// Achievement results are handled for every transfer, aborted or not, and a
					// sync response is applied only when present and not failed.
					SceneState.TickGuarded<AchievementManager>().HandleCommandResult( transfer );
					SyncResponse syncResponse = transfer.GetChildrenOfType<SyncResponse>();
					if ( syncResponse != null && !syncResponse.E() )
					{
						LoginMenu.ApplyServerProfile( transfer, syncResponse );
					}
				}
			}
			else
			{
				if ( q is LicenseMenu )
				{
					// Passing true skips the licence prompt, so after LicenseMenu closes only the
					// location check runs.
					this.CheckLicense( true );
				}
				else
				{
					if ( q is ShareState )
					{
						// Closing the share menu shows the content again and turns camera ads back
						// on, which undoes the hiding in OnMenuButton.
						this.GetLoadingPhase();
					}
				}
			}
			base.OnChildRemoved( q );
		}

		public override void OnDeactivate()
		{
			SceneState.TickGuarded<UserConfigStore>().ae();
			SceneState.TickGuarded<MenuBarManager>().RequestStateChange( this );
			base.OnDeactivate();
			// Camera ads are turned off only after the base deactivation.
			SceneState.TickGuarded<ModeGameMenu>().EnabledCameraAds = false;
		}

		public override void OnEvent( object q, ref bool r )
		{
			if ( q is ProfileStore.ProfileChangedMessage || q is Locale.LocaleTag )
			{
				// Switching to the default profile resets the pending challenge count, and a
				// locale change passes through with no action here.
				if ( q is ProfileStore.ProfileChangedMessage && SceneState.TickGuarded<ProfileStore>().GetCurrentProfile().IsDefaultProfile )
				{
					SceneState.TickGuarded<FriendDuelMenu>().PendingChallengeCount = 0;
				}
			}
			base.OnEvent( q, ref r );
		}

		public override void OnChildRemoved( ref bool q )
		{
			// Sets the passed flag to true and opens ExitMenu.
			q = true;
			this.PreUpdate<ExitMenu>();
		}

		protected virtual List<string> GetTags()
		{
			// The single tag lets GuiReader pick the layout variant for editions with or without
			// Facebook.
			string text = this.edition.IsFacebookEnabled() ? "facebook" : "non-facebook";
			return new List<string>
			{
				text
			};
		}

		protected override void OnLateEnable()
		{
			base.OnLateEnable();
			this.edition = (XmlGameEdition)SceneState.TickGuarded<AppSettings>().edition;
			SceneState.TickGuarded<MenuBarManager>().ChangeToState( this );
			SceneState.TickGuarded<ModeGameMenu>().SetBackgroundTexture( "BackgroundMain.png" );
			this.userConfig = (XmlGameUserConfig)SceneState.TickGuarded<UserConfigStore>().aE();
			// A value of -1 or less turns off counting. Otherwise 3 becomes 4, and ae() is called
			// on the config store.
			if ( this.userConfig.MainMenuVisits > -1 )
			{
				this.userConfig.MainMenuVisits++;
				SceneState.TickGuarded<UserConfigStore>().ae();
			}
			SceneState.TickGuarded<ModeGameMenu>().EnabledCameraAds = true;
			// On the iPhone player the web view is marked unsupported, and the exit button is
			// hidden there.
			this.webViewSupported = !( Application.platform == RuntimePlatform.IPhonePlayer );
			// This may open LicenseMenu or LocationSelectState before the menu is built.
			this.CheckLicense( false );
			if ( !SceneState.TickGuarded<ProfileStore>().GetCurrentProfile().IsDefaultProfile )
			{
				List<i.GhostData> list = this.GetStartupItems();
				// Nothing is queued when the startup list is empty.
				if ( list.Count > 0 )
				{
					SceneState.TickGuarded<StateNetworkTransfer>().OnChildRemoved( list );
					SceneState.TickGuarded<StateNetworkTransfer>().IsErrorShown = true;
					this.PreUpdate<StateNetworkTransfer>();
				}
			}
			this.BuildMenu();
		}

		protected virtual void BuildMenu()
		{
			MainMenuState.MainMenuButtonHandlers handlers = new MainMenuState.MainMenuButtonHandlers();
			handlers.Owner = this;
			base.ChangeActiveSubstate( (GuiLayout)GuiReader.A( this, "StateMenuMain", this.GetTags() ) );
			this.GetNextSibling().a();
			this.ButtonCredits.aQm = new System.Action<Button>( handlers.OnCreditsClicked );
			this.ButtonExit.aQm = new System.Action<Button>( handlers.OnExitClicked );
			// The exit button is shown only where webViewSupported is true.
			this.ButtonExit.IsVisible = this.webViewSupported;
			// The Play button is optional in the layout.
			if ( this.ButtonPlay != null )
			{
				this.ButtonPlay.aQm = new System.Action<Button>( handlers.OnPlayClicked );
			}
			this.ButtonSound.aQm = new System.Action<Button>( handlers.OnSoundClicked );
			this.UpdateSoundButton();
			// The URLs are set after the delegates are bound; this works because the handlers read
			// them only when clicked.
			handlers.WebUrl = StringTable.Translate( "MainWeblinkUrl" );
			handlers.FacebookUrl = StringTable.Translate( "MainFacebookUrl" );
			handlers.AgbUrl = StringTable.Translate( "MainAgbUrl" );
			this.ButtonFacebook.aQm = new System.Action<Button>( handlers.OnFacebookClicked );
			this.ButtonWeb.aQm = new System.Action<Button>( handlers.OnWebClicked );
			this.ButtonAgb.aQm = new System.Action<Button>( handlers.OnAgbClicked );
			this.ButtonShare.aQm = new System.Action<Button>( handlers.OnShareClicked );
		}

		private void OpenLevelSelection()
		{
			this.EnsureRoot<LevelSelectionMenu>();
		}

		private void ToggleSound()
		{
			// If both groups are on, both are turned off; otherwise both are turned on. For
			// example, music on and player off gives false, so both are switched on.
			bool value = this.IsSoundEnabled( SoundGroupManager.SoundGroup.MUSIC ) && this.IsSoundEnabled( SoundGroupManager.SoundGroup.PLAYER );
			this.SetSoundEnabled( SoundGroupManager.SoundGroup.MUSIC, !value );
			this.SetSoundEnabled( SoundGroupManager.SoundGroup.PLAYER, !value );
			this.UpdateSoundButton();
		}

		public void ShowLevelSelect()
		{
			SceneState.TickGuarded<ModeGameMenu>().SetBackgroundTexture( "BackgroundLevel.png" );
			this.EnsureRoot<LevelSelectionMenu>();
		}

		private void UpdateSoundButton()
		{
			bool musicEnabled = this.IsSoundEnabled( SoundGroupManager.SoundGroup.MUSIC );
			bool playerEnabled = this.IsSoundEnabled( SoundGroupManager.SoundGroup.PLAYER );
			string value = ( musicEnabled && playerEnabled ) ? "ButtonSound" : "ButtonNoSound";
			this.ButtonSound.A( value, "png" );
		}

		private void SetSoundEnabled( SoundGroupManager.SoundGroup q, bool r )
		{
			MainMenuState.SoundIdFilter filter = new MainMenuState.SoundIdFilter();
			filter.SoundId = q.ToString();
			SoundGroupPair soundGroupPair = this.userConfig.SoundVolumes.Find( new System.Predicate<SoundGroupPair>( filter.MatchesId ) );
			// Volume is stored as 1 or 0, and a group without a stored pair gets a new one.
			float value = r ? 1f : 0f;
			if ( soundGroupPair != null )
			{
				soundGroupPair.Value = value;
			}
			else
			{
				this.userConfig.SoundVolumes.Add( new SoundGroupPair
				{
					Id = filter.SoundId,
					Value = value
				} );
			}
			SceneState.TickGuarded<SoundGroupManager>().SetVolume( q, value );
		}

		private bool IsSoundEnabled( SoundGroupManager.SoundGroup q )
		{
			MainMenuState.SoundGroupFilter filter = new MainMenuState.SoundGroupFilter();
			filter.Group = q;
			SoundGroupPair soundGroupPair = this.userConfig.SoundVolumes.Find( new System.Predicate<SoundGroupPair>( filter.MatchesGroup ) );
			// A group without a stored pair counts as on, and only a value of exactly 1.0 counts
			// as on, so 0.5 reads as off.
			return soundGroupPair == null || ( double ) soundGroupPair.Value == 1.0;
		}

		protected virtual void OnMenuButton( Button q )
		{
			// The content is hidden for any button routed here and shown again by GetLoadingPhase
			// when ShareState is removed.
			this.CanvasContent.IsVisible = false;
			if ( q == this.ButtonCredits )
			{
				this.EnsureRoot<CreditsMenu>();
				return;
			}
			if ( q == this.ButtonShare )
			{
				this.PreUpdate<ShareState>();
			}
		}

		protected virtual List<i.GhostData> GetStartupItems()
		{
			if ( SceneState.TickGuarded<ProfileStore>().GetCurrentProfile().IsDefaultProfile )
			{
				return new List<i.GhostData>();
			}
			// The achievement list is extended with one SyncResponse, added only on the first call
			// per state; later calls return the list without it.
			List<i.GhostData> list = SceneState.TickGuarded<AchievementManager>().AddSingletonChild();
			if ( !this.syncRequested )
			{
				list.Add( new SyncResponse() );
			}
			this.syncRequested = true;
			return list;
		}

		protected virtual void GetLoadingPhase()
		{
			this.CanvasContent.IsVisible = true;
			SceneState.TickGuarded<ModeGameMenu>().EnabledCameraAds = true;
		}

		protected virtual bool ReplaceSelf( ControlNode q )
		{
			// LoginMenu gives GetCanLogin, RegisterScreen gives IsAutoFill, and ProfileDeleteMenu
			// gives wasCancelled. Any other node, or null, gives true.
			LoginMenu loginMenu = q as LoginMenu;
			if ( loginMenu != null )
			{
				return loginMenu.GetCanLogin();
			}
			RegisterScreen registerScreen = q as RegisterScreen;
			if ( registerScreen != null )
			{
				return registerScreen.IsAutoFill;
			}
			ProfileDeleteMenu deleteMenu = q as ProfileDeleteMenu;
			return deleteMenu == null || deleteMenu.wasCancelled;
		}

		private bool CheckLicense( bool q = false )
		{
			XmlGameUserConfig xmlGameUserConfig = (XmlGameUserConfig)SceneState.TickGuarded<UserConfigStore>().aE();
			// On the iPhone player the licence prompt is always skipped.
			q = ( q || Application.platform == RuntimePlatform.IPhonePlayer );
			if ( !q && !xmlGameUserConfig.AcceptedLicense )
			{
				// It returns true only when the licence menu is opened, and in that case the
				// location check waits until that menu closes.
				this.PreUpdate<LicenseMenu>();
				return true;
			}
			// Once the licence is settled, the home location is asked for until one is chosen.
			if ( !xmlGameUserConfig.LocationChosen )
			{
				this.PreUpdate<LocationSelectState>();
			}
			return false;
		}

		/// <summary>
		/// Holds the owner and the web URLs for the button delegates, and forwards each click to
		/// the owner.
		/// </summary>
		private sealed class MainMenuButtonHandlers
		{
			public MainMenuButtonHandlers()
			{
			}

			internal void OnCreditsClicked( Button q )
			{
				this.Owner.OnMenuButton( q );
			}

			internal void OnExitClicked( Button q )
			{
				this.Owner.PreUpdate<ExitMenu>();
			}

			internal void OnPlayClicked( Button q )
			{
				this.Owner.OpenLevelSelection();
			}

			internal void OnSoundClicked( Button q )
			{
				this.Owner.ToggleSound();
			}

			internal void OnFacebookClicked( Button q )
			{
				// Each web button calls the plugin's "Open" command with a single URL argument.
				this.Owner.PreUpdate<WebViewPluginManager>().A( "Open", new string[]
				{
					this.FacebookUrl
				} );
			}

			internal void OnWebClicked( Button q )
			{
				this.Owner.PreUpdate<WebViewPluginManager>().A( "Open", new string[]
				{
					this.WebUrl
				} );
			}

			internal void OnAgbClicked( Button q )
			{
				this.Owner.PreUpdate<WebViewPluginManager>().A( "Open", new string[]
				{
					this.AgbUrl
				} );
			}

			internal void OnShareClicked( Button q )
			{
				this.Owner.OnMenuButton( q );
			}

			internal string FacebookUrl;

			internal string WebUrl;

			internal string AgbUrl;

			internal MainMenuState Owner;
		}

		private sealed class SoundIdFilter
		{
			public SoundIdFilter()
			{
			}

			internal bool MatchesId( SoundGroupPair q )
			{
				return q.Id == this.SoundId;
			}

			internal string SoundId;
		}

		private sealed class SoundGroupFilter
		{
			public SoundGroupFilter()
			{
			}

			internal bool MatchesGroup( SoundGroupPair q )
			{
				// It compares the stored Id with the group's enum name, the same key that
				// SetSoundEnabled writes through SoundIdFilter.
				return q.Id == this.Group.ToString();
			}

			internal SoundGroupManager.SoundGroup Group;
		}

		public Button ButtonFacebook;

		public Button ButtonWeb;

		public Button ButtonShare;

		public Button ButtonAgb;

		public Button ButtonCredits;

		public Button ButtonExit;

		public Button ButtonSound;

		/// <summary>
		/// Ensures the sync request is queued at most once per state instance.
		/// </summary>
		private bool syncRequested;

		public Button ButtonPlay;

		public Canvas CanvasContent;

		protected XmlGameEdition edition;

		protected bool webViewSupported;

		protected XmlGameUserConfig userConfig;
	}
}
