/*
 * Shows a public duel ranking and starts a duel race against a ghost taken from a server response.
 * OnLateEnable loads the layout and then takes one of three paths. If the ModeGameArgs EF flag is
 * set, it clears the flag and requests a duel. If the cached ranking is missing or stale, it
 * requests a new one. Otherwise it redraws the cache. Requests are queued on the
 * StateNetworkTransfer, and when that child is removed OnChildRemoved reads the duel response to
 * start the race and the ranking response to cache and redraw the rows. Rows are clones of the
 * CanvasRank template stacked below it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Magic.Game.Common.User;
using Magic.Game.Common.Profile;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using UnityEngine;
using Magic.Game;
using Core;
using Startup;
using Ads;
using Client;
using App.Gameplay;
using App.States;
using App.Hud;
using App.Configuration;
using App2;
using Canvas = Magic.Gui.Unity.Controls.Canvas;

namespace App.FriendDuels
{
	public class PublicDuelState : SceneState
	{
		/// <summary>
		/// Maximum age in seconds of the cached ranking before RequestRankingIfStale fetches it
		/// again.
		/// </summary>
		private const int RefreshIntervalSeconds = 600;
		public Canvas CanvasContent;
		public Button ButtonStart;
		public Canvas CanvasRank;

		private Magic.Game.Common.User.XmlUserConfig userConfig;
		private float rankingTime;
		private string nickname;
		private H.Hl duel;

		private List<QualifyingEntry.RaceSetupInfo> ranking;
		private List<Canvas> rankRows = new List<Canvas>();

		/// <summary>
		/// Returns the cached ranking, which is null until the first ranking response arrives.
		/// </summary>
		public List<QualifyingEntry.RaceSetupInfo> OnAllLoaded()
		{
			return this.ranking;
		}

		/// <summary>
		/// Stores the ranking together with the time it arrived; RequestRankingIfStale measures
		/// staleness against that time.
		/// </summary>
		public void OnChildRemoved( List<QualifyingEntry.RaceSetupInfo> entries )
		{
			this.rankingTime = Core.Logger.i();
			this.ranking = entries;
		}

		public override void OnChildRemoved( ControlNode q )
		{
			base.OnChildRemoved( q );
			// An aborted or missing transfer only redraws the cached ranking. Responses are read
			// only when the transfer was not aborted.
			if ( q is StateNetworkTransfer )
			{
				StateNetworkTransfer transfer = q as StateNetworkTransfer;
				if ( transfer != null && !transfer.GetIsAborted() )
				{
					// The duel and ranking responses are checked on their own, so one transfer can
					// both start a duel and refresh the ranking.
					H.Hk duelResponse = transfer.GetChildrenOfType<H.Hk>();
					if ( duelResponse != null && !duelResponse.E() )
					{
						this.duel = duelResponse.aLV;
						this.StartDuel();
					}
					H.Hm rankingResponse = transfer.GetChildrenOfType<H.Hm>();
					if ( rankingResponse != null && !rankingResponse.E() )
					{
						this.OnChildRemoved( rankingResponse.alD );
						this.RefreshRanking();
						this.CanvasContent.RefreshLayout();
					}
				}
				else
				{
					this.RefreshRanking();
					this.CanvasContent.RefreshLayout();
				}
			}
		}

		protected override void OnLateEnable()
		{
			base.OnLateEnable();
			// The duel is cleared on each enable so an old duel is not reused.
			this.duel = null;
			this.userConfig = SceneState.TickGuarded<UserConfigStore>().aE();
			this.nickname = SceneState.TickGuarded<ProfileStore>().GetCurrentProfile().Player.Nickname;
			base.ChangeActiveSubstate( (GuiLayout)GuiReader.A( this, "StateGameMenuPublicDuel", null ) );
			// The template stays hidden until a ranking with at least one entry is drawn.
			this.CanvasRank.IsVisible = false;
			this.ButtonStart.aQm = new Action<Button>( this.OnStartClicked );
			if ( SceneState.TickGuarded<ModeGameArgs>().EF )
			{
				SceneState.TickGuarded<ModeGameArgs>().EF = false;
				this.RequestDuel();
			}
			else if ( !this.RequestRankingIfStale() )
			{
				this.RefreshRanking();
			}
		}

		/// <summary>
		/// Returns the index of the first entry whose name equals the player's nickname, or -1 so
		/// that no row is highlighted.
		/// </summary>
		private int FindOwnIndex( List<QualifyingEntry.RaceSetupInfo> entries )
		{
			int result = -1;
			for ( int i = 0; i < entries.Count; i++ )
			{
				if ( entries[i].ajP == this.nickname )
				{
					result = i;
					break;
				}
			}
			return result;
		}

		private void RefreshRanking()
		{
			if ( this.OnAllLoaded() == null )
			{
				return;
			}
			int ownIndex = this.FindOwnIndex( this.OnAllLoaded() );
			// Clones from the previous draw are removed so that redrawing does not stack duplicate
			// rows.
			IEnumerator<Canvas> enumerator = this.rankRows.GetEnumerator();
			while ( enumerator.MoveNext() )
			{
				enumerator.Current.RemoveFromParent();
			}
			this.rankRows.Clear();

			int count = this.OnAllLoaded().Count;
			this.CanvasRank.IsVisible = ( count > 0 );
			float? top = this.CanvasRank.GetTopValue();

			// Entry 0 uses the template itself and entries 1 to count-1 get clones. With template
			// top T and height H, three entries put the clones at T+H and T+2H. If the top or
			// height is null, every later clone gets a null top.
			for ( int i = 1; i < count; i++ )
			{
				Canvas canvas = this.CanvasRank.Clone( true ) as Canvas;
				canvas.IsVisible = true;
				if ( canvas != null )
				{
					if ( top.HasValue )
					{
						float? height = this.CanvasRank.GetHeightValue();
						top = height.HasValue ? new float?( top.Value + height.Value ) : null;
					}
					canvas.SetTopValue( top );
					canvas.SetEnabledSelf( i < count );
					if ( canvas.IsEnabled() )
					{
						this.FillRow( canvas, this.OnAllLoaded()[i], ownIndex == i );
					}
					this.CanvasRank.GetParent().AddChild( canvas );
					this.rankRows.Add( canvas );
				}
			}
			if ( count > 0 )
			{
				this.CanvasRank.IsVisible = true;
				// The template is filled last with the first entry, after the clones have read its
				// position.
				this.FillRow( this.CanvasRank, this.OnAllLoaded()[0], ownIndex == 0 );
			}
		}

		private void FillRow( Control q, QualifyingEntry.RaceSetupInfo r, bool s )
		{
			Image image = q.GetControlById<Image>( "ImageHighlight" );
			if ( image != null )
			{
				image.IsVisible = s;
			}
			Label label = q.GetControlById<Label>( "LabelRank" );
			if ( label != null )
			{
				// A rank of zero or less is shown as "--"; in the same way, a result of zero or
				// less is shown as "0".
				if ( r.ajQ > 0 )
				{
					label.A( r.ajQ.ToString() );
				}
				else
				{
					label.A( "--" );
				}
			}
			Image image2 = q.GetControlById<Image>( "ImageFlag" );
			if ( image2 != null )
			{
				image2.A( this.GetFlag( r ) );
			}
			label = q.GetControlById<Label>( "LabelName" );
			if ( label != null )
			{
				// The label's own color is kept but forced fully opaque.
				Color color = label.h();
				color.a = 1f;
				label.SetTextColor( color );
				// The name is both the key and the default, so names without a translation are
				// shown as they are.
				label.A( StringTable.TranslateOrDefault( r.ajP, r.ajP ) );
			}
			label = q.GetControlById<Label>( "LabelResult" );
			if ( label != null )
			{
				if ( r.ajS > 0 )
				{
					label.A( r.ajS.ToString() );
				}
				else
				{
					label.A( "0" );
				}
			}
		}

		private Texture2D GetFlag( QualifyingEntry.RaceSetupInfo q )
		{
			// The edition is looked up by the entry's ajN; when no edition is found, the generic
			// INT flag is used.
			XmlAppEdition edition = AppConfigLoader.GetSection<XmlAppSectionEditions>().GetEdition( q.ajN );
			int location = q.ajo;
			if ( edition != null )
			{
				return this.GetFlag( edition, location );
			}
			return ResourceLoader.A( this, "Gui/Textures/FlagINT.png" ) as Texture2D;
		}

		private Texture2D GetFlag( XmlAppEdition q, int r )
		{
			string text = string.Empty;
			if ( q != null )
			{
				// An edition with locations uses the flag of the entry's location, and one without
				// uses its own flag. An empty result falls back to "Gui/Textures/FlagINT.png".
				if ( q.Locations.Length > 0 )
				{
					text = q.GetLocationFlag( r );
				}
				else
				{
					text = q.Flag;
				}
			}
			return ResourceLoader.A( this, "Gui/Textures/Flag" + ( ( text.Length <= 0 ) ? "INT" : text ) + ".png" ) as Texture2D;
		}

		private bool RequestRankingIfStale()
		{
			// This returns false when a ranking is cached and no older than 600 seconds. For
			// example, a ranking fetched at 1000 and checked at 1500 is 500 seconds old, so no
			// request is made. On false the caller redraws the cache instead.
			float num = Core.Logger.i() - this.rankingTime;
			if ( this.OnAllLoaded() != null && num <= PublicDuelState.RefreshIntervalSeconds )
			{
				return false;
			}
			H.Hm hm = new H.Hm( this, SceneState.TickGuarded<RaceManager>().GetLapLimit(), H.Hm.HN.ald );
			SceneState.TickGuarded<StateNetworkTransfer>().AddCommand( hm );
			SceneState.TickGuarded<StateNetworkTransfer>().IsErrorShown = true;
			// PreUpdate runs only after the command is queued and error display is turned on; the
			// transfer's removal later reaches OnChildRemoved.
			this.PreUpdate<StateNetworkTransfer>();
			return true;
		}

		private void RequestDuel()
		{
			H.Hk hk = new H.Hk( this );
			SceneState.TickGuarded<StateNetworkTransfer>().AddCommand( hk );
			SceneState.TickGuarded<StateNetworkTransfer>().IsErrorShown = true;
			this.PreUpdate<StateNetworkTransfer>();
		}

		private void StartDuel()
		{
			XmlGameEdition section = (XmlGameEdition)SceneState.TickGuarded<AppSettings>().edition;
			// The duel becomes the race session, and the config's mode, race type and weather are
			// copied from it before the menu switches.
			SceneState.TickGuarded<RaceManager>().raceSession = this.duel;
			this.userConfig.GameMode = (Magic.Game.Common.User.GameMode)this.duel.aLX;
			this.userConfig.RaceType = 9;
			this.userConfig.Weather = this.duel.aLZ;
			// The track name comes from the first edition track whose Id equals the duel's aLy,
			// found by IsDuelTrack.
			this.userConfig.TrackName = Enumerable.FirstOrDefault<XmlAppTrack>( section.GetTracks(), new Func<XmlAppTrack, bool>( this.IsDuelTrack ) ).Name;

			// The ghost entry is built from the duel data; the ajR value of ajH is then
			// overwritten with the duel's alB.
			Ghost.GhostEntryData ghostEntry = new Ghost.GhostEntryData();
			ghostEntry.ajg = this.duel.aLx;
			ghostEntry.ajf = this.duel.aLv;
			ghostEntry.ajG = false;
			ghostEntry.ajH = this.duel.alq;
			ghostEntry.ajH.ajR = this.duel.alB.Value;
			SceneState.TickGuarded<LoadingScreen>().PreviousScreen = SceneState.TickGuarded<ModeGameArgs>();
			SceneState.TickGuarded<ModeMenu>().OnModeSelected();
			SceneState.TickGuarded<RaceManager>().ghostManager.AddEntry( ghostEntry );
			SceneState.TickGuarded<RaceManager>().ghostManager.SetLeaderRank( this.duel.alR );
			SceneState.TickGuarded<RaceManager>().initialState = this.duel.alR;
		}

		private void OnStartClicked( Button btn )
		{
			// Start always asks for a new duel and never reloads the ranking.
			this.RequestDuel();
		}

		private bool IsDuelTrack( XmlAppTrack track )
		{
			return track.Id == this.duel.aLy;
		}
	}
}
