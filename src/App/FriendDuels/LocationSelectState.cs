/*
 * Lets the player choose a home location by tapping one of the flag images. OnActivate marks the
 * location as chosen, loads the layout, builds one entry per edition location and highlights the
 * profile's stored location. If the edition has no locations, it removes itself. While the mouse
 * button is held, Tick selects the flag under the pointer and passes its id to AvatarProfile. On
 * deactivation ae() is called on the user config and profile stores.
 */
using System.Collections.Generic;
using Magic.Game;
using Magic.Game.Common.User;
using Magic.Game.Common.Profile;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using UnityEngine;
using Core;
using Startup;
using Ads;
using Client;
using App.Gameplay;
using App.States;
using App.Configuration;
using Canvas = Magic.Gui.Unity.Controls.Canvas;

namespace App.FriendDuels
{
	public class LocationSelectState : SceneState
	{
		public override void OnDeactivate()
		{
			SceneState.TickGuarded<UserConfigStore>().ae();
			SceneState.TickGuarded<ProfileStore>().ae();
			SceneState.TickGuarded<MenuBarManager>().RequestStateChange( this );
			base.OnDeactivate();
		}

		public override void OnActivate()
		{
			base.OnActivate();
			KeepActive = true;
			SceneState.TickGuarded<MenuBarManager>().ChangeToState( this );
			XmlGameUserConfig xmlGameUserConfig = (XmlGameUserConfig)SceneState.TickGuarded<UserConfigStore>().aE();
			// The flag is set as soon as the screen opens, before any pick. The main menu's
			// licence check therefore stops opening this screen even if it is left without a
			// choice.
			xmlGameUserConfig.LocationChosen = true;
			locationsReady = true;
			profile = SceneState.TickGuarded<ProfileStore>().GetCurrentProfile();
			XmlAppEdition appEdition = SceneState.TickGuarded<AppSettings>().edition;
			if ( appEdition.Locations.Length > 0 )
			{
				base.ChangeActiveSubstate( (GuiLayout)GuiReader.A( this, "StateGameMenuLocation", null ) );
				if ( ButtonOk != null )
				{
					ButtonOk.aQm = new System.Action<Button>( OnOkClicked );
				}
				BuildLocationEntries();
				GetNextSibling().a();
				// The entry matching the profile's stored location gets full alpha and every other
				// entry gets 0.3.
				IEnumerator<LocationEntry> enumerator = entries.GetEnumerator();
				while ( enumerator.MoveNext() )
				{
					LocationEntry entry = enumerator.Current;
					entry.SetSelected( entry.Location.Id == profile.Player.Location );
				}
			}
			else
			{
				base.RemoveSelf();
			}
		}

		public override void Tick()
		{
			if ( this.GetNextSibling() != null && locationsReady && Input.GetMouseButton( 0 ) )
			{
				// This defaults to the first entry and is replaced by the entry of the stored
				// location when one matches.
				LocationEntry current = entries[0];
				bool hit = false;
				IEnumerator<LocationEntry> enumerator = entries.GetEnumerator();
				while ( enumerator.MoveNext() )
				{
					LocationEntry entry = enumerator.Current;
					if ( entry.Location.Id == profile.Player.Location )
					{
						current = entry;
					}
					// The flag under the pointer is selected and its location id stored, and every
					// other flag is dimmed.
					if ( entry.Image != null && entry.Image.ContainsPoint( Control.GetPointerPosition() ) )
					{
						hit = true;
						entry.SetSelected();
						AvatarProfile.Instance().SetLocation( entry.Location.Id );
					}
					else
					{
						entry.SetSelected( false );
					}
				}
				// When the pointer misses every flag, the highlight of the stored location's entry
				// is restored.
				if ( !hit )
				{
					current.SetSelected( current.Location.Id == profile.Player.Location );
				}
			}
			base.Tick();
		}

		private void BuildLocationEntries()
		{
			// All images are hidden first, so flag slots beyond the edition's location count stay
			// hidden.
			IEnumerator<Image> enumerator = this.CanvasFlags.GetAllControlsByType<Image>().GetEnumerator();
			while ( enumerator.MoveNext() )
			{
				enumerator.Current.IsVisible = false;
			}
			entries = new List<LocationEntry>();
			XmlAppLocation[] locations = SceneState.TickGuarded<AppSettings>().edition.Locations;
			for ( int i = 0; i < locations.Length; i++ )
			{
				LocationEntry entry = this.AddChildStateAt( i );
				// The control id is built from the index, so location 2 looks for "ImageFlag2".
				// Its texture path is "Gui/Textures/Flag" followed by the location's Flag and
				// ".png".
				entry.Image = this.CanvasFlags.GetControlById<Image>( "ImageFlag" + i );
				entry.Location = locations[i];
				// A location with no matching ImageFlag control is still added to the list, but
				// its Image is null. SetSelected on such an entry does nothing.
				if ( entry.Image != null )
				{
					entry.Image.IsVisible = true;
					entry.Image.A( ResourceLoader.A( this, "Gui/Textures/Flag" + locations[i].Flag + ".png" ) as Texture2D );
				}
				entries.Add( entry );
			}
		}

		/// <summary>
		/// Factory hook so subclasses can supply their own entry type; the base ignores the index.
		/// </summary>
		protected virtual LocationEntry AddChildStateAt( int q )
		{
			return new LocationEntry();
		}

		/// <summary>
		/// OK only removes the state; saving happens in OnDeactivate.
		/// </summary>
		private void OnOkClicked( Button q )
		{
			base.RemoveSelf();
		}

		protected class LocationEntry
		{
			public Image Image;
			public XmlAppLocation Location;

			virtual public void SetSelected( bool q = true )
			{
				// Selected entries get alpha 1 and the rest 0.3, the values of ActiveAlpha and
				// InactiveAlpha.
				if ( this.Image != null ) this.Image.TintColor.a = ( q ? 1f : 0.3f );
			}
		}

		protected const float ActiveAlpha = 1f;

		protected const float InactiveAlpha = 0.3f;

		[PlatformAttribute( new MagicPlatform[] { } )]
		public Button ButtonOk;

		public Magic.Gui.Unity.Controls.Canvas CanvasFlags;

		protected bool locationsReady;

		protected XmlProfile profile;

		private List<LocationSelectState.LocationEntry> entries = new List<LocationSelectState.LocationEntry>();
	}
}
