/*
 * Shows queued notification popups one at a time. Each dialog slides from a hidden point, at minus
 * its own height, down to a resting y, stays there for a countdown, then slides back. Enqueue
 * attaches the state to the root when it is inactive, and OnActivate shows the first item. Tick
 * drives both the slide that PopDown sets up and the display countdown. Animation_Done moves to
 * the next item only when a slide reaches the hidden point, and the state removes itself when the
 * queue is empty. Achievement items take their text from config sections and string-table keys,
 * with tokens replaced.
 */
using System;
using System.Collections.Generic;
using Ads;
using App.Configuration;
using App2;
using Client;
using Core;
using Magic.Game;
using Magic.Gui.Unity;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using Startup;
using U = UnityEngine;
namespace App.Gameplay {
	public class StateNotificationPopup : SceneState {
		/// <summary>
		/// Tournament medals with this id always get the attended text in GetTrackText.
		/// </summary>
		public const int 	AttendedAchievementId = 39;
		/// <summary>
		/// The last timestamp from Logger.A(). Values of zero or below reset it on the next Tick,
		/// so that frame's delta is zero.
		/// </summary>
		private float		fTimeOnScreen = -1f;
		private const float fPopUpMoveDuration = 0.5f;
		/// <summary>
		/// Time the countdown starts from. It begins when a popup is shown, so it includes the
		/// downward slide.
		/// </summary>
		private const int	iShowDuration = 5;
		private Queue<NotificationItem>	pNotifications = new Queue<NotificationItem>();
		private bool 				bAnimationStarted;
		private U.Vector2			v2AnimationDistance;
		private U.Vector2			v2AnimationStart;
		private U.Vector2			v2AnimationGoal;
		private U.Vector2			v2PopUpEnd;
		private float				fShowDurationCounter;
		private U.Vector2			v2SkinSizeMax;
		/// <summary>
		/// The dialog's laid-out y, captured when the GUI is built; every later popup rests at this
		/// y.
		/// </summary>
		private float				fAnimationYMinOld;
		private U.Vector2			v2ViewAreaNow;
		/// <summary>
		/// Set when the screen size has changed since the GUI was built; it forces the GUI to be
		/// rebuilt before the next popup.
		/// </summary>
		private bool				bNeedRestart;
		private AdMobPluginManager	cAdMobControl;
		/// <summary>
		/// Cap used only by the TryEnqueue methods; Enqueue itself accepts any number.
		/// </summary>
		const int MAX_NOTIFICATIONS = 6;
		public Canvas				CanvasContent;
		public Canvas				CanvasDialog;
		public Image				ImageIcon;
		public Label				LabelTitle;
		public Text					TextDesc;
		public class NotificationItem {
			public string Title;
			public string Description;
			public string IconPath;
		};
		public override void OnActivate() {
			base.OnActivate();
			v2ViewAreaNow = new U.Vector2(ScreenManager.ScreenWidth(),ScreenManager.ResetSubstate());
			cAdMobControl =  SceneState.TickGuarded<AdMobPluginManager>();
			if( !ShowNextNotification() )
				RemoveSelf();
		}
		public override void Tick() {
			base.Tick();
			if( fTimeOnScreen <= 0.0f )
				fTimeOnScreen = Logger.A();
			float				fTimeDelta = Logger.A() - fTimeOnScreen;
			fTimeOnScreen = Logger.A();
			if( bAnimationStarted ) {
				// Moves linearly by a fixed distance per unit of time, then clamps to the
				// start-goal range so the dialog lands exactly on the goal. Example: start y -100,
				// goal 20, distance 120, delta 0.1 gives -100 + 0.1/0.5*120 = -76.
				float	fDistanceX = v2AnimationStart.x + fTimeDelta / fPopUpMoveDuration * v2AnimationDistance.x;
				float	fDistanceY = v2AnimationStart.y + fTimeDelta / fPopUpMoveDuration * v2AnimationDistance.y;
				float	fMin	= v2AnimationStart.y < v2AnimationGoal.y ? v2AnimationStart.y : v2AnimationGoal.y;	//!< Min/Max of start point and goal
				float	fMax	= fMin == v2AnimationStart.y ? v2AnimationGoal.y : v2AnimationStart.y;			//!< min/max of start point and goal
				float	fMinX 	= v2AnimationStart.x < v2AnimationGoal.x ? v2AnimationStart.x : v2AnimationGoal.x;	//!< Min/Max of start point and goal
				float	fMaxX 	= fMinX == v2AnimationStart.x ? v2AnimationGoal.x : v2AnimationStart.x;			//!< min/max of start point and goal
				fDistanceY = U.Mathf.Clamp( fDistanceY,  fMin, fMax); //!< Clamp y between start and goal
				fDistanceX = U.Mathf.Clamp( fDistanceX, fMinX, fMaxX); //!< Clamp x between start and goal
				CanvasDialog.SetX( fDistanceX );
				CanvasDialog.SetY( fDistanceY );
				// The start point advances each frame while the distance stays fixed, so the speed
				// stays constant.
				v2AnimationStart.x = fDistanceX;
				v2AnimationStart.y = fDistanceY;
				if( v2AnimationStart == v2AnimationGoal )
					Animation_Done( v2AnimationStart );
			}
			if( fShowDurationCounter > 0.0f ) {
				fShowDurationCounter -= fTimeDelta;
				if( fShowDurationCounter <= 0.0f ) {
					// Set to -1 so the countdown fires only once per popup.
					fShowDurationCounter	= -1.0f;
					PopDown(v2SkinSizeMax);
				}
			}
		}
		/// <summary>
		/// Drops pending items only; a popup already on screen finishes its cycle.
		/// </summary>
		public void ClearQueue() {
			pNotifications.Clear();
		}
		public bool TryEnqueueText(string sTitle, string sDesc, string sIcon) {
			if( pNotifications.Count >= MAX_NOTIFICATIONS )
				return false;
			NotificationItem 	pNotification = new NotificationItem();
			pNotification.Title 		= sTitle;
			pNotification.Description 		= sDesc;
			pNotification.IconPath 		= sIcon;
			Enqueue(pNotification);
			return true;
		}
		/// <summary>
		/// Returns null when the queue is full or the achievement has no config entry.
		/// </summary>
		public NotificationItem TryEnqueueAchievement(IAchievementData pEntry) {
			if( pNotifications.Count >= MAX_NOTIFICATIONS )
				return null;
			NotificationItem pNotification = BuildAchievementItem(pEntry);
			if( null != pNotification ) {
				Enqueue(pNotification);
				return pNotification;
			}
			return null;
		}
		public void Enqueue(NotificationItem pNotification) {
			if( null == pNotification )
				return;
			pNotifications.Enqueue( pNotification );
			// When the state is not active, it is attached to the root, and its OnActivate shows
			// the first item.
			if( !IsActive() )
				ControlNode.GetRoot().AddChild(this);
		}
		/// <summary>
		/// Turns milliseconds into h:mm:ss. Example: 3723500 becomes 3723 s, which is 62 min, so 1
		/// h, 2 min and 3 s, giving "1:02:03".
		/// </summary>
		private string FormatTime(int iValue) {
			int iTmp = (int) (iValue * 0.001f);
			int iMinutes = iTmp / 60; 
			int iHours = iMinutes / 60; iMinutes -= iHours * 60;
			int iSeconds = iTmp - ((iHours * 3600) + (iMinutes * 60));
			return iHours + ":" + iMinutes.ToString("00") + ":" + iSeconds.ToString("00");
		}
		/// <summary>
		/// Returns null when the matching config entry is missing. Any other kind of entry keeps
		/// empty fields and gets only the wrapping title.
		/// </summary>
		public NotificationItem BuildAchievementItem(IAchievementData pEntry) {
			NotificationItem pNotification = new NotificationItem();
			
			if( pEntry is TriggeredAchievement ) {
				XmlAppTriggeredAchievement	pTriggered = AppConfigLoader.GetSection<XmlAppSectionAchievements>().GetTriggered(pEntry.aJW);
				if( null == pTriggered )
					return null;
				pNotification.IconPath 		= "Gui/Textures/" + pTriggered.Icon + ".png";
				pNotification.Title 		= StringTable.Translate("AchievementTri" + pEntry.aJW);
				pNotification.Description 		= StringTable.Translate("AchievementTriDesc" + pEntry.aJW);
			}
			else if( pEntry is CollectibleAchievement) {
				CollectibleAchievement				pCollectible = (pEntry as CollectibleAchievement);
				XmlAppCollectibleAchievement	pCollected = AppConfigLoader.GetSection<XmlAppSectionAchievements>().GetCollectible(pCollectible.aJW,pCollectible.ajA);
				if( null == pCollected )
					return null;
				string				sAlphabet = pCollected.Icon;
				// At most one suffix is added, for aJy values 40 to 43; any other value leaves the
				// icon name unchanged.
				sAlphabet += pCollectible.aJy == 40 ? "B" : string.Empty;
				sAlphabet += pCollectible.aJy == 41 ? "S" : string.Empty;
				sAlphabet += pCollectible.aJy == 42 ? "G" : string.Empty;
				sAlphabet += pCollectible.aJy == 43 ? "D" : string.Empty;
				pNotification.IconPath 		= "Gui/Textures/" + sAlphabet + ".png";
				pNotification.Title 		= StringTable.Translate("AchievementColl" + pCollectible.aJW +
											"_" + pCollectible.ajA);
				pNotification.Description 		= StringTable.Translate("AchievementCollDesc" + pCollectible.aJW +
											"_" + pCollectible.ajA);
				pNotification.Title += " " + StringTable.Translate("AchievementLevel" + pCollectible.aJy);
				ReplaceTimeTokens( pCollectible, ref pNotification.Description);
			}
			else if( pEntry is TournamentMedal ) {
				TournamentMedal 						pTrack = pEntry as TournamentMedal;
				XmlAppTournamentAchievement	pAchievement = AppConfigLoader.GetSection<XmlAppSectionAchievements>().GetTournament(pTrack.aJW);
				if( null == pAchievement )
					return null;
				string sSkill = SceneState.TickGuarded<AppSettings>().GetTrackName(System.Convert.ToInt32(pTrack.aJx));
				string skillText = StringTable.Translate(sSkill);
				pNotification.IconPath 		= "Gui/Textures/" + pAchievement.Icon + ".png";
				pNotification.Title 		=  skillText+": " ;
				pNotification.Title		+= GetTrackText(pTrack);
				pNotification.Description 		= StringTable.Translate("AchievementTrackDesc");
				pNotification.Description 		= pNotification.Description.Replace("%t%",skillText);
			}
			// Every title is finally wrapped in the AchievementNotification template through its
			// %a% token.
			string sDefault =  StringTable.Translate("AchievementNotification");
			sDefault = sDefault.Replace("%a%", pNotification.Title);
			pNotification.Title = sDefault;
			return pNotification;
		}
		/// <summary>
		/// %m% and %km% both become the value divided by 1000 with two decimals. Example: 1500
		/// gives %c% 1500, %m% 1.50 and %t% 0:00:01.
		/// </summary>
		public void ReplaceTimeTokens(CollectibleAchievement	pCollectible, ref string sString) {
			int	iValue = pCollectible.aJZ;
			sString	= sString.Replace("%c%", iValue.ToString());
			sString	= sString.Replace("%m%", (iValue * 0.001f).ToString("0.00"));
			sString	= sString.Replace("%km%", (iValue * 0.001f).ToString("0.00"));
			sString	= sString.Replace("%t%", this.FormatTime(iValue));
		}
		public string GetTrackText(TournamentMedal pTrack) {
			AchievementValue			pTrackResult;
			string			result = string.Empty;
			// The attended text is used both for the attended id and when no rank is available.
			if( pTrack.aJW == AttendedAchievementId ) {
				result = StringTable.Translate("AchievementTrackAttended");
			}
			else if( null != SceneState.TickGuarded<CompetitionRanks>().GetRanks() && SceneState.TickGuarded<CompetitionRanks>().GetRanks().TryGetValue(pTrack.aJX, out pTrackResult) ) {
				result = StringTable.Translate("AchievementTrackValue");
				result	= result.Replace("%r%", pTrackResult.aKU.ToString());
			}
			else
				result = StringTable.Translate("AchievementTrackAttended");
			return result;
		}
		/// <summary>
		/// Fixes the distance at the start of the slide; Tick then moves toward v2End.
		/// </summary>
		private void PopDown(U.Vector2 v2End) {
			bAnimationStarted = true;
			v2AnimationStart = new U.Vector2( CanvasDialog.GetBounds().x, CanvasDialog.GetBounds().y);
			v2AnimationGoal = v2End;
			v2AnimationDistance = v2AnimationGoal - v2AnimationStart;	//!< Distance between start point and goal.
		}
		private bool ShowNextNotification() {
			if( pNotifications.Count == 0 )
				return false;
			// Resets the timestamp so the time spent waiting between popups is not counted into
			// the new slide.
			fTimeOnScreen = -1.0f;
			fShowDurationCounter = iShowDuration;
			NotificationItem pNotification 	= pNotifications.Dequeue();
			if( null != pNotification  ) {
				if( !bNeedRestart ) {
					// recognize an surprisiung resize
					if( v2ViewAreaNow.x != ScreenManager.ScreenWidth() ||
						v2ViewAreaNow.y != ScreenManager.ResetSubstate()	) {
						bNeedRestart	= true; //!< to adjust the y-position when the popup will be stand still
					}
				}
				// Rebuilds the GUI the first time and after a screen resize, then records the
				// resting y and the hidden point above it.
				if( null == GetNextSibling() || bNeedRestart ) {	//!< Show PopUp from start
					v2ViewAreaNow = new U.Vector2(ScreenManager.ScreenWidth(),ScreenManager.ResetSubstate());
					bNeedRestart	= false;
					ChangeActiveSubstate(GuiReader.A(this, "StateNotificationPopup"));
					GetNextSibling().a();
					GetNextSibling().InvokeLayout();
					fAnimationYMinOld = CanvasDialog.GetBounds().y;
					v2SkinSizeMax	=  new U.Vector2(CanvasDialog.GetBounds().x, -CanvasDialog.GetBounds().height);
				}
				float fAddOnTop = fAnimationYMinOld;
				// Moves the resting point down by the ad banner's height when the ad manager
				// reports a banner.
				if( null != cAdMobControl && cAdMobControl.aH() && cAdMobControl.ai() && cAdMobControl.aXc > 0 )
					fAddOnTop	+= (float)cAdMobControl.aXc;
				v2PopUpEnd	= new U.Vector2( 	CanvasDialog.GetBounds().x,
												fAddOnTop);
				if( !string.IsNullOrEmpty( pNotification.IconPath ) ) {
					U.Texture2D pIconTexture = ResourceLoader.A( (ScreenContext)this,pNotification.IconPath) as U.Texture2D;
					ImageIcon.A(pIconTexture);
				}
				LabelTitle.A( pNotification.Title);
				TextDesc.A( pNotification.Description);
				CanvasDialog.RefreshLayout();
				// Places the dialog at the hidden point before PopDown slides it to the resting
				// point.
				CanvasDialog.SetX(v2SkinSizeMax.x);
				CanvasDialog.SetY(v2SkinSizeMax.y);
				PopDown(v2PopUpEnd);
			}
			else {
				Logger.b(LogCat.DEFAULT,"StateNotificationPopup: Notification is null");
				RemoveSelf();
				return false;
			}
			return true;
		}
		private void Animation_Done( U.Vector2 v2End ) {
			bAnimationStarted = false;
			// Reaching the resting point only stops the slide. Reaching the hidden point moves on
			// to the next item, or removes the state when none is left.
			if( v2End == v2SkinSizeMax && !ShowNextNotification() )
				RemoveSelf();
		}
	}
}
