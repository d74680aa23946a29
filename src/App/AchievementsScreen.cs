/*
 * Builds an achievements screen from three sources: collectible, tournament-track and triggered
 * achievements, taken from the configuration section and the achievement store. It splits them
 * into swipeable pages of icons and shows the selected one's name, description and value. On
 * activation LoadAchievements either builds the view at once or first adds the network transfer as
 * a child; when that child is removed, OnChildRemoved stores its results and builds the view.
 * SetupView loads the layout, builds the pages and the swiper, and selects the first entry; Tick
 * then moves the selectors and reacts to taps on the four level images.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using i;
using Startup;
using App2;
using Core;
using App.Configuration;
using App.States;
using Client;
using Ads;
using App.Gameplay;
using Canvas = Magic.Gui.Unity.Controls.Canvas;

namespace App
{
	public class AchievementsScreen : SceneState
	{
		#region Types
		
		#region Achievement	
		
		/// <summary>
		/// Pairs one achievement's data with its two textures; the locked texture is created per
		/// entry and must be released with ReleaseTexture.
		/// </summary>
		public class AchievementEntry
		{
			public Texture2D				UnlockedTexture;	
			public IAchievementData			AchievementData;	
			public string					IconBase;
			public Texture2D 				LockedTexture;
			public string					IconSuffix;	
			public bool						IsUnlocked;	
			
			public AchievementEntry( string iconBase, string iconSuffix, IAchievementData data, bool isUnlocked )
			{
				IconBase = iconBase;
				IconSuffix = iconSuffix;	
				// The path joins base and suffix, so IconBase "Coin" with IconSuffix "G" loads
				// "Gui/Textures/CoinG.png".
				UnlockedTexture = ResourceLoader.A( SceneState.TickGuarded< AchievementsScreen >(), "Gui/Textures/" + IconBase + IconSuffix + ".png" ) as Texture2D;
				// Created here and owned by this entry; ReleaseTexture destroys it.
				LockedTexture = Image.a( UnlockedTexture );
				AchievementData = data;
				this.IsUnlocked = isUnlocked;
			}
			
			public void ReleaseTexture()
			{
				// Only the locked texture is destroyed; the unlocked one came from ResourceLoader
				// and is left alone.
				UnityEngine.Object.Destroy( LockedTexture );
			}
		}

		#endregion

		#region Page
		
		/// <summary>
		/// One swipe page: a cloned canvas, the slice of entries it shows, and the image and
		/// radio-button controls found in that canvas, with Images[i] showing Entries[i].
		/// </summary>
		protected class AchievementPage
		{		
			public Canvas					Canvas;
			public List< AchievementEntry >	Entries;
			public List< Image >			Images;
			public List< RadioButton >		RadioButtons;		
		}
		
		#endregion
		
		#endregion
		
		#region Fields
		
		
		public Canvas				CanvasAchievements;
		public Canvas				CanvasContent;
		public Canvas				CanvasLevels;
		public Canvas				CanvasSwipe;
		public Canvas				CanvasSwipeContent;
		public Image				ImageDetail;
		public Image				ImageLevelB;
		public Image				ImageLevelD;
		public Image				ImageLevelG;
		public Image				ImageLevelS;
		public Text					TextDescription;
		public Text					TextName;
		public Text					TextValue;
		
		[ Platform( new MagicPlatform[] { } ) ]
		public Image				ImageSelector;	
		
		[ Platform( new MagicPlatform[] { } ) ]
		public Image				ImageSelectorSmall;
		
		/// <summary>
		/// Every entry in display order: collectibles, then tracks, then triggered; each page holds
		/// a range of this list.
		/// </summary>
		protected List< AchievementEntry >	AchievementEntries;
		protected AchievementPage			CurrentPage;
		/// <summary>
		/// SelectEntry compares against this to skip reselecting the same entry unless forced.
		/// </summary>
		protected AchievementEntry			SelectedEntry;
		protected bool						IsSelectedUnlocked;
		/// <summary>
		/// Image count of the CanvasAchievements template, used as the page size.
		/// </summary>
		protected int						ImagesPerPage;
		/// <summary>
		/// Filled in SetupView in the order B, S, G, D; that index is what Tick passes to
		/// CreateLevelDetail, where it is matched against a level's Index.
		/// </summary>
		protected List< Image >				LevelImages;
		protected AchievementManager		AchievementStore;
		protected Image						SelectedImage;
		/// <summary>
		/// Per-level entry shown by CreateLevelDetail; its locked texture is released before it is
		/// replaced and on deactivation.
		/// </summary>
		protected AchievementEntry			DetailEntry;
		protected AchievementSwiper 		Swiper;
		protected List< AchievementPage >	Pages;
		protected XmlAppSectionAchievements SectionData;
		
		#endregion
		
		#region Properties
		
		protected static float		DefaultScaleX = 1.0f;	
		protected static float		DefaultScaleY = 1.0f;	
		
		#endregion
		
		#region ControlNode implementation
		
		/// <summary>
		/// Completes the wait begun in LoadAchievements: when the network transfer child goes away,
		/// its results are stored and the view is built.
		/// </summary>
		public override void OnChildRemoved( ControlNode t )
		{
			base.OnChildRemoved( t );
			
			StateNetworkTransfer transfer = t as StateNetworkTransfer;
			
			if ( transfer == null )
				return;
			
			// Results are applied only when the transfer did not fail.
			if ( !transfer.GetIsAborted() )
			{
				AchievementStore.HandleCommandResult( transfer );
				
				// Achievements is replaced only when this lookup returns a value; on null the
				// previous list stays.
				var result = transfer.GetChildrenOfType< gH >();
				
				if ( result != null )
					AchievementStore.Achievements = result.aJP;
			} 
			// Called whether or not the transfer aborted, so the screen is still built, from
			// whatever the store already holds.
			SetupView ();
		}
		
		#endregion
		#region SceneState implementation
		
		public override void OnActivate()
		{
			
			base.OnActivate();
			KeepActive = true;
			
			// Both lookups must come before LoadAchievements, which reads the store and, through
			// SetupView and BuildPages, the section data.
			AchievementStore = SceneState.TickGuarded< AchievementManager >();			
			SectionData = AppConfigLoader.GetSection< XmlAppSectionAchievements >();
			
			LoadAchievements ();
		}
		
		public override void OnDeactivate()
		{
			// Each entry destroys the locked texture it created; the detail entry is not in this
			// list, so it is released separately.
			if ( AchievementEntries != null )
				foreach ( AchievementEntry t in AchievementEntries )
					t.ReleaseTexture();
			
			if ( DetailEntry != null )
				DetailEntry.ReleaseTexture();
			
			base.OnDeactivate();
		}

		public override void Tick()
		{
			base.Tick();

			// Skips swipe and selector updates while GetParent() evaluates true.
			if ( GetParent() )
				return;
			
			//Update the swipe logic
			if ( Swiper != null && CanvasContent != null && CanvasContent.IsVisible )
				Swiper.Update();
			
			//Selector logic
			if ( SelectedImage != null )
			{
				// The large selector is re-centred on the selected image every tick, so it follows
				// the page as it moves; an image centred at (300, 200) with a 64x64 selector puts
				// the selector at (268, 168).
				Vector2 center = SelectedImage.GetCenter();
				
				if ( ImageSelector != null )
				{
					ImageSelector.SetX( center.x - ( ImageSelector.GetBounds().width * 0.5f ) );
					ImageSelector.SetY( center.y - ( ImageSelector.GetBounds().height * 0.5f ) );
				}
			}
			
			
			//Selector normal
			if ( ImageSelectorSmall != null && GetNextSibling() != null && Input.GetMouseButtonUp(0) )
			{
				// On mouse release, tests the pointer against the four level images; the index i
				// (B=0, S=1, G=2, D=3) is passed to CreateLevelDetail.
				for ( int i = 0; i < LevelImages.Count; i++ )
				{
					Image levelImage = LevelImages[ i ];
					
					if ( levelImage.ContainsPoint( Control.GetPointerPosition() ) )
					{
						Vector2 levelCenter = levelImage.GetCenter();
						Vector2 currentPosition = new Vector2( ImageSelectorSmall.GetBounds().x, ImageSelectorSmall.GetBounds().y );
						Vector2 targetPosition = new Vector2( levelCenter.x -  ( ImageSelectorSmall.GetBounds().width * 0.5f ), levelCenter.y -  ( ImageSelectorSmall.GetBounds().height * 0.5f ) );

						// If the selector already sits on the tapped level, the loop stops without
						// rebuilding the detail.
						if ( targetPosition == currentPosition )
							break;

						ImageSelectorSmall.SetX( targetPosition.x );
						ImageSelectorSmall.SetY( targetPosition.y );
						
						CreateLevelDetail( i );
					}
				}
			}
			
		}
		
		#endregion
		#region Private

		/// <summary>
		/// Swiper tap callback: every visible image on the current page whose bounds contain the
		/// position selects the entry at the same index.
		/// </summary>
		protected virtual void SelectEntryAt( Control control, Vector2 position )
		{
			//Display full information
			for ( int i = 0; i < CurrentPage.Images.Count; i++ )
			{
				Image image = CurrentPage.Images[ i ];
				
				if ( !image.IsVisible )
					continue;
				
				if ( image.GetBounds().Contains( position ) )
					SelectEntry( CurrentPage.Entries[ i ], i );
			}
		}

		protected virtual void ApplyLevelTextures( AchievementEntry t )
		{
			// Drops the last character of the texture name to get the shared base, then loads the
			// four level variants; a name of "CoinG" leads to CoinB.png, CoinS.png, CoinG.png and
			// CoinD.png.
			string file = t.UnlockedTexture.name.Substring( 0, t.UnlockedTexture.name.Length - 1 );
			
			ImageLevelB.A( ResourceLoader.A( this, "Gui/Textures/" + file + "B.png" ) as Texture2D );
			ImageLevelS.A( ResourceLoader.A( this, "Gui/Textures/" + file + "S.png" ) as Texture2D );
			ImageLevelG.A( ResourceLoader.A( this, "Gui/Textures/" + file + "G.png" ) as Texture2D );
			ImageLevelD.A( ResourceLoader.A( this, "Gui/Textures/" + file + "D.png" ) as Texture2D );
		}

		/// <summary>
		/// Runs as the layout's LayoutCompleted callback, once bounds are known: page i is placed
		/// at x = i * width, so with width 800 the pages sit at 0, 800 and 1600.
		/// </summary>
		protected void PreLateUpdate()
		{
			for ( int i = 0; i < Pages.Count; i++ )
			{
				Canvas pageCanvas = Pages[ i ].Canvas;
				pageCanvas.SetX( i * pageCanvas.GetBounds().width );
			}

			Swiper.A();
			Swiper.a( Pages[ 0 ].Canvas );
		}
		
		public void Reload()
		{
			AchievementStore.PreUpdate();
			LoadAchievements ();
		}
		
		/// <summary>
		/// GetNextSibling is read after ChangeActiveSubstate loads the layout, and BuildPages runs
		/// before the swiper and SelectEntry, which both rely on CurrentPage.
		/// </summary>
		protected virtual void SetupView()
		{
			base.ChangeActiveSubstate( ( GuiLayout )GuiReader.A( this, "StateGameAchievements", null ) );
			
			( ( Control )GetNextSibling() ).LayoutCompleted = PreLateUpdate;

			LevelImages = new List< Image >();
			LevelImages.Add( ImageLevelB );
			LevelImages.Add( ImageLevelS );
			LevelImages.Add( ImageLevelG );
			LevelImages.Add( ImageLevelD );
			
			BuildPages();
			
			// The swiper gets the swipe canvas, reports page changes through OnPageChanged and
			// taps through SelectEntryAt.
			Swiper = new AchievementSwiper( CanvasSwipe, ScrollPresets.ik.apv, AchievementSwiper.ii.apN );
			Swiper.apG = OnPageChanged;
			Swiper.apf = SelectEntryAt;
			Swiper.apg = false;
			Swiper.app = false;
			
			GetNextSibling().a();
			
			// Requires at least one entry, as do Pages[0] in BuildPages and Images[0] below; force
			// is false, so SelectedImage becomes the first image of the current page.
			SelectEntry( AchievementEntries[ 0 ], 0, false );
			SelectPageImage( CurrentPage, 0 );
		}

		protected virtual void SelectPageImage( AchievementPage page, int index )
		{
			SelectedImage = page.Images[ index ];
		}

		protected virtual void CenterSmallSelector( Image t )
		{
			Vector2 center = t.GetCenter();
			
			if ( ImageSelectorSmall != null )
			{
				ImageSelectorSmall.SetX( center.x - ( ImageSelectorSmall.GetBounds().width * 0.5f ) );
				ImageSelectorSmall.SetY( center.y - ( ImageSelectorSmall.GetBounds().height * 0.5f ) );
			}
		}
		
		protected virtual void ShowEntryImage( Image t, AchievementEntry entry, bool unlocked )
		{
			t.A( unlocked ? entry.UnlockedTexture : entry.LockedTexture );
		}

		/// <summary>
		/// Fills the detail panel for an entry; with force true, the same-entry check, the
		/// page-image update and the level icon refresh are all skipped.
		/// </summary>
		protected virtual void SelectEntry( AchievementEntry t, int index, bool force = false )
		{
			if ( !force && SelectedEntry == t )
				return;

			if ( !force && index >= 0 )
				SelectedImage = CurrentPage.Images[ index ];

			SelectedEntry = t;
			// Also records whether the entry is shown unlocked, from UpdateEntryImage's result.
			IsSelectedUnlocked = UpdateEntryImage( ImageDetail, t );
			
			// The level row is shown only for collectibles, and the small selector follows its
			// visibility.
			CanvasLevels.IsVisible = t.AchievementData is CollectibleAchievement;
			
			if ( ImageSelectorSmall != null )
				ImageSelectorSmall.IsVisible = CanvasLevels.IsVisible;
			
			if ( t.AchievementData is TournamentMedal )
			{
				var medal = t.AchievementData as TournamentMedal;
				// Converts medal.aJx to an integer to look up the translated track name.
				string trackKey = SceneState.TickGuarded< AppSettings >().GetTrackName( Convert.ToInt32( medal.aJx ) );
				string trackName = StringTable.Translate( trackKey );
				
				TextName.A( trackName );
				
				string description = StringTable.Translate( "AchievementTrackDesc" );
				description = description.Replace("%t%", trackName );
			
				TextDescription.A( description );
				
				string value = StringTable.Translate( "AchievementTrackValue" );
				
				AchievementValue rank;
				
				// A known rank fills %r%; without one, an unlocked entry shows the progress text
				// instead and a locked one shows "?".
				if ( SceneState.TickGuarded< CompetitionRanks >().GetRanks() != null && SceneState.TickGuarded< CompetitionRanks >().GetRanks().TryGetValue( medal.aJX, out rank ) )
					value = value.Replace( "%r%", rank.aKU.ToString() );
				else if (t.IsUnlocked)
				{
					value = StringTable.Translate( "AchievementTrackProgress" );
				}
				else
					value = value.Replace( "%r%", "?" );

				TextValue.A( value );
			}
			else if ( t.AchievementData is CollectibleAchievement )
			{
				var collectible = t.AchievementData as CollectibleAchievement;
				// ShowCollectionDetail rewrites level 54 to 40 on this same data object, so the
				// level is saved and put back; the level checks below therefore still see 54.
				var savedLevel = collectible.aJy;
				
				this.ShowCollectionDetail( t );
				
				collectible.aJy = savedLevel;
				
				Image selectedLevelImage = ImageLevelB;
				
				this.ApplyLevelTextures( t );
				
				var level = Convert.ToInt32( collectible.aJy );
				
				if ( !force )
				{
					// Every level icon is first set locked; unless the level is 54, each is then
					// unlocked when the level is at least its id, so level 42 unlocks B, S and G
					// and leaves D locked.
					ApplyLevelIcon ( ImageLevelB, 40, t, false );
					ApplyLevelIcon ( ImageLevelS, 41, t, false );
					ApplyLevelIcon ( ImageLevelG, 42, t, false );
					ApplyLevelIcon ( ImageLevelD, 43, t, false );
					
					if ( level != 54 )
					{
						ApplyLevelIcon ( ImageLevelB, 40, t, level >= 40 );
						ApplyLevelIcon ( ImageLevelS, 41, t, level >= 41 );
						ApplyLevelIcon ( ImageLevelG, 42, t, level >= 42 );
						ApplyLevelIcon ( ImageLevelD, 43, t, level >= 43 );
					}
				}
				
				// Chooses where the small selector sits: 41, 42 and 43 map to S, G and D, and
				// anything else, including 54, stays on B.
				if ( collectible.aJy == 41 )
					selectedLevelImage = ImageLevelS;
				else if ( collectible.aJy == 42 )
					selectedLevelImage = ImageLevelG;
				else if ( collectible.aJy == 43 )
					selectedLevelImage = ImageLevelD;
					
				CenterSmallSelector( selectedLevelImage );
			}
			else
			{
				string prefix = "AchievementTri";
				
				// Other entries use keys built from aJW, such as "AchievementTri" + aJW for the
				// name and "AchievementTriDesc" + aJW for the description; aJW 7 gives
				// "AchievementTri7".
				TextName.A( StringTable.Translate( prefix + t.AchievementData.aJW ) );
				
				string description = StringTable.Translate( prefix + "Desc" + t.AchievementData.aJW );
				// The hint key has no id, so the same hint, if translated, is appended after a
				// space to every such description.
				string hint = StringTable.TranslateOrDefault( prefix + "Hint", string.Empty );
				
				if ( ! string.IsNullOrEmpty( hint ) )
					description += " " + hint;

				TextDescription.A( description );
				
				TextValue.A( t.AchievementData.aJw+" x" );
			}
		}
		
		/// <summary>
		/// Shows the entry's locked texture or, when unlocked, the icon of the configured level
		/// whose Id equals levelId, loaded as IconBase plus that level's Icon.
		/// </summary>
		protected virtual void ApplyLevelIcon( Image t, int levelId, AchievementEntry entry, bool unlocked )
		{
			Texture2D texture = entry.LockedTexture;
			
			if ( unlocked )
			{
				var level = SectionData.Levels.FirstOrDefault( delegate( XmlAppAchievementLevel u ) {

						return u.Id.Equals( levelId.ToString() );
					}
					);
				texture = ResourceLoader.A( SceneState.TickGuarded< AchievementsScreen >(), "Gui/Textures/" + entry.IconBase + level.Icon + ".png" ) as Texture2D;
			}
			
			t.A( texture );
		}
		
		/// <summary>
		/// Rebuilds the detail view for the level at index t of the selected collectible, as picked
		/// from the level row in Tick.
		/// </summary>
		protected virtual void CreateLevelDetail( int t )
		{
			if ( SelectedEntry.AchievementData is CollectibleAchievement )
			{
				var collectible = SelectedEntry.AchievementData as CollectibleAchievement;
				
				var level = SectionData.Levels.FirstOrDefault( delegate( XmlAppAchievementLevel u ) {
						return u.Index.Equals( t );
					}
					);
				
				if ( level != null )
				{
					// Unlocked collectibles reuse the store's data for that exact level if
					// present, else copy the selected collectible's values with the new level id;
					// locked ones get a placeholder with zeros.
					var isUnlocked = SelectedEntry.IsUnlocked;

					int levelId = Convert.ToInt32( level.Id );
					IAchievementData data;

					if ( isUnlocked )
					{
						data = AchievementStore.GetCollectibles().FirstOrDefault( delegate( CollectibleAchievement u ) {
								return u.aJW == collectible.aJW && u.ajA == collectible.ajA && u.aJy == Convert.ToInt32( level.Id );
							}
							);
						
						if ( data == null )
							data = new CollectibleAchievement( Convert.ToInt32( collectible.aJW ), collectible.aJw, levelId, collectible.ajA, collectible.aJZ, collectible.aJz );
					}
					else
						data = new CollectibleAchievement( Convert.ToInt32( collectible.aJW ), 0, levelId, collectible.ajA, 0, 0 );

					// Same base-name rule as ApplyLevelTextures; stays empty when there is no
					// unlocked texture.
					string iconBase = string.Empty;

					if ( SelectedEntry.UnlockedTexture != null )
						iconBase = SelectedEntry.UnlockedTexture.name.Substring( 0, SelectedEntry.UnlockedTexture.name.Length - 1 );

					// Releases the previous detail's locked texture before it is replaced.
					if ( DetailEntry != null )
						DetailEntry.ReleaseTexture();

					DetailEntry = new AchievementEntry( iconBase, level.Icon, data, isUnlocked );					
					
					IsSelectedUnlocked = UpdateEntryImage( ImageDetail, DetailEntry );
					
					ShowCollectionDetail( DetailEntry );
				}
			}
		}

		/// <summary>
		/// Fills name, description and value text for a collectible; it rewrites level 54 to 40 in
		/// place before the lookups, so callers that need the old level must save it.
		/// </summary>
		protected virtual void ShowCollectionDetail( AchievementEntry t )
		{
			CollectibleAchievement collectible = t.AchievementData as CollectibleAchievement;

			string prefix = "AchievementColl";
			
			if ( collectible.aJy == 54 )
				collectible.aJy = 40;
			
			// Looks for the stored record whose aJr, aJQ and aJS match aJW, aJy and ajA; if none
			// is found, one is built from the collectible's own fields so the placeholders still
			// get a value.
			var record = AchievementStore.Achievements.FirstOrDefault( delegate( AchievementLevelRecord u ) {
					return u.aJr == collectible.aJW && u.aJQ == collectible.aJy && u.aJS == collectible.ajA;
				} 
				);

			var levelName = StringTable.Translate( "AchievementLevel" + collectible.aJy );

			TextName.A( StringTable.Translate( prefix + collectible.aJW + "_" + collectible.ajA ) + " " + levelName );

			string description = StringTable.Translate( prefix + "Desc" + collectible.aJW + "_" + collectible.ajA );

			if ( record == null )
				record = new AchievementLevelRecord( collectible.aJW, collectible.aJy, collectible.ajA, collectible.aJZ,  collectible.aJz );

			var requirement = record.aJq;

			// Placeholders take the requirement raw (%c%), divided by 1000 with two decimals (%m%
			// and %km%), or as time (%t%); with 2500 they become "2500", "2.50", "2.50" and
			// "0:00:02".
			description = description.Replace( "%c%", requirement.ToString() );
			description = description.Replace( "%m%", ( (float)requirement * 0.001f ).ToString( "0.00" ) );
			description = description.Replace( "%km%", ( (float)requirement * 0.001f ).ToString("0.00" ) );
			description = description.Replace( "%t%", FormatTime( requirement ) );

			TextDescription.A( description );

			string value = StringTable.Translate( prefix + "Value" + collectible.aJW + "_" + collectible.ajA );

			// The value text uses the same placeholders, filled from aJw instead of the
			// requirement.
			value = value.Replace( "%c%", collectible.aJw.ToString());
			value = value.Replace( "%m%", ( collectible.aJw * 0.001f ).ToString( "0.00" ) );
			value = value.Replace( "%km%", ( collectible.aJw *0.001f ).ToString("0.00") );
			value = value.Replace( "%t%", FormatTime( collectible.aJw ) );
			
			TextValue.A( value );
		}
		
	 	private void OnPageChanged( int t, int previous )
		{
			CurrentPage = Pages[ t ];
			
			if ( t == previous )
				return;
		}	
		
		/// <summary>
		/// Treats t as thousandths of a second and splits it into h:mm:ss with unpadded hours;
		/// 3,725,000 gives 3725 seconds, 62 minutes and 1 hour, then 2 minutes and 5 seconds, so
		/// "1:02:05".
		/// </summary>
		private string FormatTime( int t )
		{
			int seconds = ( int )( t * 0.001f );
			
			int minutes = seconds / 60;
			int hours = minutes / 60;
			
			minutes -= hours * 60;
			seconds -= ( hours * 3600 ) + ( minutes * 60 );
			
			return hours + ":" + minutes.ToString( "00" ) + ":" + seconds.ToString( "00" );
		}
		
		/// <summary>
		/// Rebuilds the entry list, then clones the CanvasAchievements template once per page; the
		/// template itself is hidden and serves only as the source.
		/// </summary>
		private void BuildPages()
		{
			AchievementEntries = new List< AchievementEntry >();
			
			AddCollectibleEntries();
			AddTrackEntries();
			AddTriggeredEntries();						 
			
			//Divide it in tabs
			Pages = new List< AchievementPage >();
			ImagesPerPage = CanvasAchievements.GetAllControlsByType< Image >().Count;
			
			// Rounds up so a partial last page still gets a canvas: 20 entries at 8 per page give
			// 3 pages.
			int pageCount = Mathf.CeilToInt( AchievementEntries.Count / ( float )ImagesPerPage );
			
			CanvasAchievements.IsVisible = false;
			
			for ( int i = 0; i < pageCount; i++ )
			{
				var pageCanvas = ( Canvas )CanvasAchievements.Clone( true );
				FillPageCanvas( pageCanvas, i, ImagesPerPage );		

				CanvasSwipeContent.AddChild ( pageCanvas );
	
				pageCanvas.IsVisible = true;
				pageCanvas.SetId( "Content" + i );
				
				int start = ImagesPerPage * i;
				
				// The last page takes only the remainder: with 20 entries and 8 per page, page 2
				// starts at 16 and holds 4.
				int count = ( start + ImagesPerPage < AchievementEntries.Count ) ? ImagesPerPage : AchievementEntries.Count - start;
				
				var page = new AchievementPage();
				page.Canvas = pageCanvas;
				page.Entries = AchievementEntries.GetRange( start, count );
				page.Images = new List< Image > ( pageCanvas.GetAllControlsByType< Image >() );				
				page.RadioButtons = new List< RadioButton >( pageCanvas.GetAllControlsByType< RadioButton >() );
				
				Pages.Add( page );
			}

			// Assumes at least one page exists.
			CurrentPage = Pages[ 0 ];
		} 
		
		/// <summary>
		/// Adds one entry per configured collectible, unlocked when the store holds data with the
		/// same id and weather.
		/// </summary>
		private void AddCollectibleEntries()
		{
			foreach ( XmlAppCollectibleAchievement collectible in SectionData.Collectibles )
			{
				string collectibleId = collectible.Id;
				int weather = collectible.Weather;
				CollectibleAchievement data = AchievementStore.GetCollectibles().FirstOrDefault( delegate( CollectibleAchievement u ) {
						return u.aJW.ToString().Equals( collectibleId ) && u.ajA == weather;
					} 
					);

				var isUnlocked = true;
				// Defaults: the level with Id 54 for entries without stored data, and level 40 for
				// the icon suffix whenever the level is 54.
				var level = SectionData.Levels.FirstOrDefault( delegate( XmlAppAchievementLevel u ) {

					return u.Id.Equals( 54.ToString() );
				} 
				);
				
				var firstLevel = SectionData.Levels.FirstOrDefault( delegate( XmlAppAchievementLevel u ) {
						return u.Id.Equals( 40.ToString() );
					}
					);
				
				// With stored data, the level config is the one whose Id matches the stored aJy;
				// without it, the entry is locked and gets placeholder data at level 54 with zero
				// values.
				if ( data != null )
				{
					level = SectionData.Levels.FirstOrDefault(
							delegate( XmlAppAchievementLevel u ) {
								return u.Id.Equals( data.aJy.ToString() );
							}
						);
				}
				else
				{
					isUnlocked = false;

					int levelId = Convert.ToInt32( level.Id );
					data = new CollectibleAchievement( Convert.ToInt32( collectibleId ), 0, levelId, weather, 0, 0 );
				}
				
				// Level 54 entries borrow level 40's icon suffix.
				var iconSuffix = level.Id.Equals( 54.ToString() ) ? firstLevel.Icon : level.Icon;
				
				var entry = new AchievementEntry( collectible.Icon, iconSuffix, data, isUnlocked );
				
				AchievementEntries.Add( entry );
			}
		}
		
		/// <summary>
		/// Adds one entry per configured track; a null Tracks list means no track entries.
		/// </summary>
		private void AddTrackEntries()
		{
			if ( SectionData.Tracks == null )
				return;
			
			foreach ( XmlAppAchievementTrack track in SectionData.Tracks )
			{
				string trackId = SceneState.TickGuarded< AppSettings >().GetTrackId( track.Name ).ToString();
				
				// Finds all medals for this track by comparing aJx with the track id as strings.
				var medals = AchievementStore.GetTournamentAchievements().FindAll( delegate( TournamentMedal u ) { return u.aJx.ToString().Equals( trackId ); } );
				
				var medal = medals.Count > 0 ? medals[ 0 ] : null;

				var isUnlocked = true;
				var icon = "MedalRankingNotstarted";

				if ( medal != null )
				{
					var tournamentId = medal.aJW;

					var tournament = SectionData.Tournaments.FirstOrDefault( delegate( XmlAppTournamentAchievement u ) {
							return u.Id.Equals( tournamentId.ToString() );
						}
						);
					
					
					// With several medals, keeps the one whose tournament has the lowest Ranking;
					// on ties the earlier one stays, because the comparison is strict.
					if ( medals.Count > 1 )
					{
						foreach ( TournamentMedal other in  medals )
						{
							var otherId = other.aJW.ToString();
							var otherTournament = SectionData.Tournaments.FirstOrDefault( delegate( XmlAppTournamentAchievement u ) {
									return u.Id.Equals( otherId );
								}
								);
							
							if ( otherTournament.Ranking < tournament.Ranking )
							{
								medal = other;
								tournament = otherTournament;
							}	
						}
					}
					
					if ( tournament != null )
						icon = tournament.Icon;
				} 
				else
				{
					isUnlocked = false;
					
					// Locked tracks get a placeholder medal carrying only the track id, and keep
					// the "MedalRankingNotstarted" icon.
					medal = new TournamentMedal( -1, 0, -1, Convert.ToInt32( trackId ), -1 );
				} 
				
				var entry = new AchievementEntry( icon, string.Empty, medal, isUnlocked );
				AchievementEntries.Add( entry );
			}
		}
		
		/// <summary>
		/// Adds one entry per configured triggered achievement; it is unlocked only when the store
		/// has data with the same id.
		/// </summary>
		private void AddTriggeredEntries()
		{
			foreach ( XmlAppTriggeredAchievement triggered in SectionData.Triggereds )
			{
				var triggeredId = triggered.Id;
				IAchievementData data = this.AchievementStore.GetTriggeredAchievements().FirstOrDefault( delegate( TriggeredAchievement u ) { return u.aJW.ToString().Equals( triggeredId ); } );

				var isUnlocked = true;
				var icon = string.Empty;
				
				// Takes the first config with this Id, so with duplicate Ids every such entry uses
				// the first one's icon.
				var config = SectionData.Triggereds.FirstOrDefault( delegate( XmlAppTriggeredAchievement u ) {
							return u.Id.Equals( triggeredId );
						}
						);

				if ( config != null )
					icon = config.Icon;
					
				if ( data == null )
				{
					isUnlocked = false;
					
					var hasTriggered = SceneState.TickGuarded< OfflineProfileStore >().GetCurrentOfflineProfile().Achievements.HasTriggeredAchievement( Convert.ToInt32( triggeredId ) );
					
					// The placeholder's second argument is 1 when the offline profile already
					// records this achievement, otherwise 0.
					data = new TriggeredAchievement( Convert.ToInt32( triggeredId ), hasTriggered ? 1 : 0 );
				}
				
				var entry = new AchievementEntry( icon, string.Empty, data, isUnlocked );
				AchievementEntries.Add( entry );
			}
		}
		
		/// <summary>
		/// Decides whether data must be fetched first; if so, the transfer state is added as a
		/// child and the view is built later in OnChildRemoved, otherwise it is built now.
		/// </summary>
		private void LoadAchievements()
		{
			// A non-default profile queues a gH command when no achievements are cached and passes
			// on any list AddSingletonChild returns; the default profile queues an offline
			// command, with IsErrorShown set, only when the cache is empty.
			bool isRegistered = !SceneState.TickGuarded< ProfileStore >().GetCurrentProfile().IsDefaultProfile;
			bool isWaiting = false;
			
			if ( isRegistered )
			{	
				if ( AchievementStore.Achievements.Count == 0 )
				{
					SceneState.TickGuarded< StateNetworkTransfer >().AddCommand( new gH () );
					isWaiting = true;
				}

				List< GhostData > pending = AchievementStore.AddSingletonChild();

				if ( pending.Count > 0 )
				{
					SceneState.TickGuarded< StateNetworkTransfer >().OnChildRemoved( pending );
					isWaiting = true;
				}
			}
			else if ( AchievementStore.Achievements.Count == 0 )
			{
				SceneState.TickGuarded< StateNetworkTransfer >().AddOfflineCommand( new gH () );
				SceneState.TickGuarded< StateNetworkTransfer >().IsErrorShown = true;
				isWaiting = true;
			}
			
			if ( isWaiting )
			{
				AddChild( SceneState.TickGuarded< StateNetworkTransfer >() );
				return;
			}	

			SetupView ();
		}
		
		/// <summary>
		/// Puts the entry's unlocked or locked texture on the image and returns whether it counts
		/// as unlocked; this result is computed apart from the entry's IsUnlocked field.
		/// </summary>
		private bool UpdateEntryImage( Image t, AchievementEntry entry )
		{
			t.A( entry.UnlockedTexture );
			
			IAchievementData data = entry.AchievementData;
			
			if ( data == null )
				return false;
			// Collectibles count as unlocked only when a matching record exists, the level is not
			// 54, and aJw reaches the record's aJq; aJw 1200 against aJq 1000 unlocks, 900 does
			// not.
			if ( data is CollectibleAchievement )
			{
				var collectible = data as CollectibleAchievement;
				var record = AchievementStore.Achievements.FirstOrDefault( delegate( AchievementLevelRecord u ) {
						return u.aJr == collectible.aJW && u.aJS == collectible.ajA && u.aJQ == collectible.aJy;
					}
					);
				
				if ( record != null )
				{
					var level = Convert.ToInt32( collectible.aJy );

					if ( level == 54 )
					{
						this.ShowEntryImage( t, entry, false );
						return false;
					}	
					else
					{
						this.ShowEntryImage( t, entry, data.aJw >= record.aJq );
						return data.aJw >= record.aJq;
					}
				}
				else
				{
					this.ShowEntryImage( t, entry, false );
					return false;
				}
			}
			else if ( data is TriggeredAchievement)
			{
				// Triggered entries unlock when the offline profile records them or aJw is above
				// zero.
				var hasTriggered = SceneState.TickGuarded< OfflineProfileStore >().GetCurrentOfflineProfile().Achievements.HasTriggeredAchievement( data.aJW );
				
				this.ShowEntryImage( t, entry, hasTriggered || data.aJw > 0 );
				
				return hasTriggered || data.aJw > 0;
			}
			else
				this.ShowEntryImage( t, entry, data.aJw > 0 );

			// Any other data unlocks when aJw is above zero.
			return data.aJw > 0;
		}
		
		/// <summary>
		/// Fills one cloned page: its images take entries from pageIndex * imagesPerPage on, so
		/// page 1 at 8 per page starts at entry 8.
		/// </summary>
		private void FillPageCanvas( Canvas t, int pageIndex, int imagesPerPage )
		{
			int entryIndex = pageIndex * imagesPerPage;	
			
			var images = t.GetAllControlsByType< Image >().ToList();
			var radioButtons = t.GetAllControlsByType< RadioButton >().ToList();
			
			for ( int i = 0; i < images.Count; i++ )
			{
				Image image = images[ i ];
				RadioButton radioButton = null;

				// When the page has radio buttons, they are read by the same index as the images.
				if ( radioButtons.Count > 0 )
					radioButton = radioButtons[ i ];
					
				if ( entryIndex < AchievementEntries.Count )
				{
					AchievementEntry entry = AchievementEntries[ entryIndex++ ];
					UpdateEntryImage( image, entry );
				} 
				else
				{
					// Leftover slots on the last page are hidden together with their radio
					// buttons.
					image.IsVisible = false;
					
					if ( radioButton != null )
						radioButton.IsVisible = false;
				} 
			}
		}	
					
		#endregion
	}
}
