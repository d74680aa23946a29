/*
 * Runs the post-race results screen: it loads a layout variant, moves the race camera onto an
 * EndCamera object, stores a better training ghost and shows result, rewards or ranking tabs. Tick
 * counts down a 2 second intro, then TryShowMenu normally pauses the race and reveals the content
 * and menu bar unless a message or post overlay is open. Rankings sit in rankingGroups by index, 0
 * global, 1 friends, 2 social, the last filled when a FacebookRankingHandler child is removed. In
 * social mode Tick cross-fades each row's name and social name every 3 seconds. OnDeactivate
 * restores the camera and resets per-visit fields.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Magic.Game.Common.Profile;
using App2;
using App.Configuration;
using Startup;
using Core;
using Ads;
using App.Gameplay;
using App.Hud;
using App.Achievements;
using Client;
using App.States;
using Magic.Gui.Unity.Controls;

namespace App.RaceResults
{
	/* This state perform all the post game job and is the canvas owner of the UI that will be displayed after the end of a race with the results */
	public class RaceResultScreen : OnlineProfileSyncer
	{
		/// <summary>
		/// Pairs a ranking list with the index of the player's own row, which is drawn highlighted;
		/// -1 highlights nothing. The parameterless form leaves RankList null, which SelectRanking
		/// at index 2 takes as the cue to start a FacebookRankingHandler.
		/// </summary>
		private class RankingGroup
        {
			public List<QualifyingEntry.RaceSetupInfo> RankList;

			public int SelectedIndex;

			public RankingGroup()
			{
				RankList = null;
				SelectedIndex = -1;
			}

			public RankingGroup(List<QualifyingEntry.RaceSetupInfo> rankList, int selectedIndex)
			{
				RankList = rankList;
				SelectedIndex = selectedIndex;
			}
		}

		/// <summary>
		/// OnActivate assigns the aQm handler of every button here except ButtonFriends, which
		/// ShowRankingTab and OnChildRemoved set depending on the profile's social link.
		/// </summary>
		public Magic.Gui.Unity.Controls.Button ButtonAvatar;

		public Magic.Gui.Unity.Controls.Button ButtonBack;

		public Magic.Gui.Unity.Controls.Button ButtonFriends;

		public Magic.Gui.Unity.Controls.Button ButtonHome;

		public Magic.Gui.Unity.Controls.Button ButtonRanking;

		public Magic.Gui.Unity.Controls.Button ButtonReplay;

		public Magic.Gui.Unity.Controls.Button ButtonRestart;

		public Magic.Gui.Unity.Controls.Button ButtonResult;

		public Magic.Gui.Unity.Controls.Button ButtonRewards;

		public Magic.Gui.Unity.Controls.Button ButtonSettings;

		public Magic.Gui.Unity.Controls.Button ButtonWorld;

		public Magic.Gui.Unity.Controls.Canvas CanvasFriends;

		public Magic.Gui.Unity.Controls.Canvas CanvasRank;

		public Magic.Gui.Unity.Controls.Canvas CanvasRanking;

		public Magic.Gui.Unity.Controls.Canvas CanvasResult;

		public Magic.Gui.Unity.Controls.Canvas CanvasRewards;

		public Magic.Gui.Unity.Controls.Canvas CanvasWorld;

		/// <summary>
		/// Earlier run that SaveTrainingGhost compares against and that the training ranking shows
		/// as a second row; cleared in OnDeactivate.
		/// </summary>
		public RaceRecord previousRun;

		public Magic.Gui.Unity.Controls.Label LabelEmph;

		public Magic.Gui.Unity.Controls.Label LabelNormal;

		public Magic.Gui.Unity.Controls.Label LabelTrack;

		/// <summary>
		/// A non-training run is flagged as a new record only while this list is empty; cleared in
		/// OnDeactivate.
		/// </summary>
		public List<string> errorMessages = new List<string>();

		/// <summary>
		/// A non-empty value marks a new record, both in SaveTrainingGhost outside training and in
		/// OnFixedUpdate, which consumes it by setting it to null.
		/// </summary>
		public string pendingWeather;

		public string pendingTrackName;

		/// <summary>
		/// Source lists for ranking groups 1 and 0; GlobalRanking also feeds
		/// UpdateCompetitionRanks.
		/// </summary>
		public List<QualifyingEntry.RaceSetupInfo> FriendRanking;

		public List<QualifyingEntry.RaceSetupInfo> GlobalRanking;

		public List<int> UnlockedIds;

		/// <summary>
		/// Ids whose competition rank entries get aKT set for races that are not tournaments, see
		/// UpdateCompetitionRanks.
		/// </summary>
		public List<int> sharedRaceIds = new List<int>();

		private RaceHud hud;

		private RaceManager raceManager;

		private AdMobPluginManager adManager;

		private Transform cameraTransform;

		/// <summary>
		/// Set by RefreshHints; Tick then moves CanvasContent by the ad manager's aXc once and
		/// clears the flag.
		/// </summary>
		private bool adjustContentForBanner;

		/// <summary>
		/// Index into rankingGroups: 0 global, 1 friends, 2 social.
		/// </summary>
		private int rankingMode;

		/// <summary>
		/// Cloned row canvases for entries after the first, since entry 0 is drawn into CanvasRank
		/// itself. ShowRankingTab returns early while this is non-empty.
		/// </summary>
		private List<Magic.Gui.Unity.Controls.Canvas> rankRows = new List<Magic.Gui.Unity.Controls.Canvas>();

		/// <summary>
		/// Original parent of the race camera, put back in OnDeactivate.
		/// </summary>
		private Transform cameraParent;

		/// <summary>
		/// Tick passes this to adManager.D whenever adManager.ai() differs from it.
		/// </summary>
		protected bool isMenuActive;

		/// <summary>
		/// Direction of the current name fade: true raises the social name's alpha, false lowers
		/// it.
		/// </summary>
		private bool fadeInSocialName;

		/// <summary>
		/// Becomes true once KeyBindings.b() returns false, so only a press that follows a release
		/// cuts the intro short.
		/// </summary>
		private bool keyReleased;

		private XmlGameEdition gameEdition;

		/// <summary>
		/// Time into the current name-swap cycle; -1 turns fading off (global and friends modes)
		/// and it wraps to 0 after 3.
		/// </summary>
		private float nameFadeTimer;

		/// <summary>
		/// Set when social mode starts so no fade is applied until the first swap point 3 seconds
		/// in.
		/// </summary>
		private bool holdNameFade;

		/// <summary>
		/// Counts down from 2 in Tick; TryShowMenu runs only once it is at or below zero.
		/// </summary>
		protected float introTimer;

		private bool isTraining;

		private bool menuBarVisible;

		private bool isNewRecord;

		private string playerName;

		/// <summary>
		/// UpdateNameFade and Tick use the literals 0.5 and 3 in place of these two constants.
		/// </summary>
		private const float FadeDuration = 0.5f;

		private const float NameSwapInterval = 3f;

		private List<RankingGroup> rankingGroups;

		/// <summary>
		/// Indices into rankingGroups; the code uses the literals 0, 1 and 2 in their place.
		/// </summary>
		private const int SocialRankingIndex = 2;

		private const int GlobalRankingIndex = 0;

		private const int FriendRankingIndex = 1;

		/// <summary>
		/// Logger.A() reading at the previous fade step; -1 until Tick first reads it.
		/// </summary>
		private float lastTime;

		/// <summary>
		/// Delegate to IsBlockingOverlay, created on first use by HasBlockingOverlay and then
		/// reused.
		/// </summary>
		private static Predicate<ControlNode> blockingOverlayFilter;

		public RaceResultScreen()
		{
		}

		/// <summary>
		/// Clears isMenuActive so the next Tick passes false to adManager.D if ai() differs.
		/// </summary>
		protected override void ReplaceState(SceneState state)
		{
			base.ReplaceState(state);
			isMenuActive = false;
		}

		/// <summary>
		/// Also reached from the Back button and from OnChildRemoved. When GoBack succeeds the
		/// content is shown again unless CreateScriptProxy is true; otherwise OpenStartMenu is
		/// deferred until after a pop.
		/// </summary>
		protected override void OnOpened()
		{
			if (GoBack())
			{
				if (CanvasContent != null && !SceneState.TickGuarded<RaceManager>().CreateScriptProxy())
				{
					CanvasContent.IsVisible = true;
				}
			}
			else
			{
				InvokeAfterPop(OpenStartMenu, true);
			}
		}

		/// <summary>
		/// Requests the one-time banner offset that Tick applies.
		/// </summary>
		protected override void RefreshHints()
		{
			base.RefreshHints();
			adjustContentForBanner = true;
		}

		/// <summary>
		/// After a FacebookConnectHandler closes with a linked Facebook profile, the empty social
		/// group is added and selected, which starts a FacebookRankingHandler; when that handler
		/// closes, its list is renumbered, trimmed and stored in group 2.
		/// </summary>
		public override void OnChildRemoved(ControlNode child)
		{
			base.OnChildRemoved(child);
			if (child is FacebookConnectHandler)
			{
				Magic.Game.Common.Profile.XmlProfile profile = SceneState.TickGuarded<ProfileStore>().GetCurrentProfile();
				if (gameEdition.IsFacebookEnabled() && profile.Player.SocialNetworkType == (int)SocialNetworkType.FACEBOOK && !string.IsNullOrEmpty(profile.Player.SocialId))
				{
					ButtonFriends.aQm = OnFriendsAfterConnect;
					rankingGroups.Add(new RankingGroup());
					SelectRanking(2);
				}
			}
			else if (child is FacebookRankingHandler)
			{
				FacebookRankingHandler handler = child as FacebookRankingHandler;
				if (handler.RankedFriends != null)
				{
					// Entries with ajQ above zero are renumbered by list position, so index 0 gets
					// 1; entries at zero or below keep their value and still take up a position.
					int ownIndex = 0;
					for (int i = 0; i < handler.RankedFriends.Count; i++)
					{
						if (handler.RankedFriends[i].ajQ > 0)
						{
							handler.RankedFriends[i].ajQ = i + 1;
						}
						if (handler.RankedFriends[i].ajP.Equals(playerName))
						{
							ownIndex = i;
						}
					}
					// Example: with limit 5 and the player at index 7, the first five entries are
					// kept and the fifth is replaced by the player's entry, which keeps its ajQ of
					// 8.
					int limit = SceneState.TickGuarded<RaceManager>().GetLapLimit();
					if (handler.RankedFriends.Count > limit)
					{
						QualifyingEntry.RaceSetupInfo ownEntry = handler.RankedFriends[ownIndex];
						handler.RankedFriends = handler.RankedFriends.GetRange(0, limit);
						if (ownIndex >= limit)
						{
							handler.RankedFriends[handler.RankedFriends.Count - 1] = ownEntry;
						}
						// FindIndex gives -1 if no kept entry's ajP equals playerName.
						ownIndex = handler.RankedFriends.FindIndex(IsOwnEntry);
					}
					// Group 2 exists here because ShowRankingTab or the connect branch above added
					// it before the handler was started.
					rankingGroups[2].RankList = handler.RankedFriends;
					rankingGroups[2].SelectedIndex = ownIndex;
				}
				// A connected handler shows the social list; otherwise the view falls back to the
				// global one.
				if (handler.IsConnected())
				{
					SelectRanking(2);
				}
				else
				{
					SelectRanking(0);
				}
			}
		}

		/// <summary>
		/// Resets per-visit state so the next OnActivate starts fresh; the camera parent is
		/// restored only when both references were captured.
		/// </summary>
		public override void OnDeactivate()
		{
			SceneState.TickGuarded<MenuBarManager>().RequestStateChange(this);
			base.OnDeactivate();
			errorMessages.Clear();
			pendingTrackName = string.Empty;
			keyReleased = false;
			rankRows.Clear();
			previousRun = null;
			pendingWeather = null;
			adjustContentForBanner = false;
			isMenuActive = false;
			SceneState.TickGuarded<AdMobPluginManager>().D(false);
			if (cameraTransform != null && cameraParent != null)
			{
				cameraTransform.parent = cameraParent;
			}
			cameraTransform = null;
			cameraParent = null;
		}

		/// <summary>
		/// Caches the singletons used elsewhere, loads the layout variant, wires the buttons and,
		/// when an EndCamera object exists, freezes the world and moves the race camera under it.
		/// </summary>
		public override void OnActivate()
		{
			base.OnActivate();
			IgnoreEscapeEvents = true;
			lastTime = -1f;
			isNewRecord = false;
			introTimer = 2f;
			adManager = SceneState.TickGuarded<AdMobPluginManager>();
			raceManager = SceneState.TickGuarded<RaceManager>();
			gameEdition = (XmlGameEdition)SceneState.TickGuarded<AppSettings>().edition;
			SceneState.TickGuarded<MenuBarManager>().ChangeToState(this);
			hud = SceneState.TickGuarded<RaceHud>();
			// Layout tags pick the variant; for example 3 gfp credits on a Facebook profile give
			// the tags gift and fb.
			int giftPoints = SceneState.TickGuarded<HealthEconomy>().GetItemCreditsById("gfp");
			List<string> layoutTags = new List<string>
			{
				(giftPoints > 0) ? "gift" : "nogift"
			};
			bool isFacebook = SceneState.TickGuarded<ProfileStore>().GetCurrentProfile().Player.SocialNetworkType == (int)SocialNetworkType.FACEBOOK;
			layoutTags.Add((isFacebook ? "fb" : "no-fb"));
			ChangeActiveSubstate((GuiLayout)Magic.Gui.Unity.Reader.GuiReader.A(this, "StateGameRaceFinished", layoutTags));
			SetupMenu();
			// Decided from RaceManager.GetNextSibling(); drives SaveTrainingGhost and the ranking
			// tab.
			isTraining = raceManager.GetNextSibling() == Magic.Game.Common.User.RaceType.TRAINING;
			ButtonRestart.aQm = OnRestartButton;
			// Restart is disabled when IsOutOfStarts reports no starts left.
			ButtonRestart.SetEnabledSelf(!IsOutOfStarts());
			ButtonReplay.aQm = OnReplayButton;
			ButtonBack.aQm = OnBackButton;
			ButtonSettings.aQm = OnSettingsButton;
			ButtonAvatar.aQm = OnAvatarButton;
			ButtonResult.aQm = OnResultButton;
			ButtonRewards.aQm = OnRewardsButton;
			ButtonRanking.aQm = OnRankingButton;
			ButtonWorld.aQm = OnWorldButton;
			ButtonHome.aQm = OnHomeButton;
			LabelEmph.IsVisible = (LabelNormal.IsVisible = false);
			CanvasMenuBar.IsVisible = false;
			menuBarVisible = false;
			// Compared against each entry's ajP to find the player's own ranking row.
			playerName = raceManager.GetWorld().ng.B().Track.aob;
			nameFadeTimer = -1f;
			// With zero local position, identity rotation and unit scale the camera takes
			// EndCamera's pose; its TargetCameraBase is paused so it stays there.
			GameObject endCamera = GameObject.Find("EndCamera");
			if (endCamera != null)
			{
				raceManager.GetWorld().Freeze();
				raceManager.GetWorld().nh.GetComponent<TargetCameraBase>().Pause = true;
				cameraTransform = raceManager.GetWorld().nh.transform;
				cameraParent = cameraTransform.parent;
				cameraTransform.parent = endCamera.transform;
				cameraTransform.localPosition = Vector3.zero;
				cameraTransform.localRotation = Quaternion.identity;
				cameraTransform.localScale = Vector3.one;
			}
			// Kept hidden until TryShowMenu reveals it after the intro.
			CanvasContent.IsVisible = false;
			SceneState.TickGuarded<AdManager>().SendDigaData();
			// Example title: a level with Order 3 and the current track at index 1 reads as the
			// translated level name plus 3-2; a track not found gives 3-0. SaveTrainingGhost must
			// run before ShowResultTab, which hands isNewRecord to the result tab.
			if (!raceManager.CreateScriptProxy())
			{
				XmlGameLevel level = gameEdition.GetLevel(raceManager.LevelName);
				int trackIndex = level.Tracks.FindIndex(IsCurrentTrack);
				string trackNumber = level.Order + "-" + (trackIndex + 1);
				string title = StringTable.Translate(level.Name) + " " + trackNumber;
				LabelTrack.A(title);
				SaveTrainingGhost();
				ShowResultTab();
			}
		}

		/// <summary>
		/// While GetChildrenOfType() is true the event only ends the transition and is not passed
		/// to the base.
		/// </summary>
		public override void HandleTypedEvent(ref bool handled)
		{
			if (GetChildrenOfType())
			{
				SetTransitioning(false);
			}
			else
			{
				base.HandleTypedEvent(ref handled);
			}
		}

		/// <summary>
		/// After the same check, the event is handled by reopening only while the menu bar is
		/// visible; when it is hidden, handled is left unchanged.
		/// </summary>
		public override void OnChildRemoved(ref bool handled)
		{
			if (GetChildrenOfType())
			{
				SetTransitioning(false);
				return;
			}
			if (!CanvasMenuBar.IsVisible)
			{
				return;
			}
			handled = true;
			OnOpened();
		}

		/// <summary>
		/// Marks the menu active on success.
		/// </summary>
		protected override bool GoBack()
		{
			if (base.GoBack())
			{
				isMenuActive = true;
				return true;
			}
			return false;
		}

		public override void Tick()
		{
			base.Tick();
			// Applied once after RefreshHints, and only when adManager.aH() is true, aXc is
			// positive and GetNextSibling() is non-null.
			if (adjustContentForBanner && adManager != null && adManager.aH() && GetNextSibling() != null && adManager.aXc > 0)
			{
				Magic.Gui.Unity.Controls.Canvas content = CanvasContent;
				Rect rect = CanvasContent.GetBounds();
				content.SetY(rect.y + adManager.aXc);
				adjustContentForBanner = false;
			}
			// Keeps adManager.ai() in step with isMenuActive.
			if (adManager != null && adManager.ai() != isMenuActive)
			{
				adManager.D(isMenuActive);
			}
			// A press after a release during the intro ends it at once and sets transitioning from
			// RunPostUpdate().
			if (!global::App2.KeyBindings.b())
			{
				keyReleased = true;
			}
			else if (keyReleased && introTimer > 0f)
			{
				introTimer = 0f;
				SetTransitioning(RunPostUpdate());
			}
			if (introTimer > 0f)
			{
				introTimer -= Time.deltaTime;
			}
			else
			{
				TryShowMenu();
			}
			// Primed on the first tick so the first fade step measures from a real reading.
			if (lastTime < 0f)
			{
				lastTime = global::Core.Logger.A();
			}
			if (nameFadeTimer >= 0f)
			{
				// Elapsed is the difference between Logger.A() readings. Example: once the timer
				// passes 3 it resets to 0, and a fully opaque name label means the social name
				// fades in next.
				float elapsed = global::Core.Logger.A() - lastTime;
				lastTime = global::Core.Logger.A();
				nameFadeTimer += elapsed;
				if (nameFadeTimer >= 3f)
				{
					holdNameFade = false;
					nameFadeTimer = 0f;
					Color nameColor = CanvasRank.GetControlById<Magic.Gui.Unity.Controls.Label>("LabelName").h();
					fadeInSocialName = nameColor.a == 1f;
				}
				if (!holdNameFade)
				{
					foreach (Magic.Gui.Unity.Controls.Canvas row in rankRows)
					{
						UpdateNameFade(row);
					}
					UpdateNameFade(CanvasRank);
				}
			}
			else
			{
				// Outside social mode the next cycle is set to fade the social name in.
				fadeInSocialName = true;
			}
			// When no substate is current, HUD panels are turned off while the menu bar is visible
			// and back on when it hides; only a change triggers SetPanelsActive.
			if (CurrentState() == null && CanvasMenuBar != null && menuBarVisible != CanvasMenuBar.IsVisible)
			{
				menuBarVisible = CanvasMenuBar.IsVisible;
				hud.SetPanelsActive(!menuBarVisible);
			}
		}

		/// <summary>
		/// Hides the content and replaces this state with options or avatar options; ReplaceState
		/// also clears isMenuActive.
		/// </summary>
		protected virtual void OnNavButton(Magic.Gui.Unity.Controls.Button button)
		{
			if (CanvasContent != null)
			{
				CanvasContent.IsVisible = false;
			}
			if (button == ButtonSettings)
			{
				ReplaceState(SceneState.TickGuarded<OptionsMenu>());
			}
			else if (button == ButtonAvatar)
			{
				ReplaceState(SceneState.TickGuarded<AvatarOptionsMenu>());
			}
		}

		/// <summary>
		/// Run by the Home button after a pop; calls ReleaseResources on CleanupScreen unless
		/// LoadingScreen is active.
		/// </summary>
		protected void ShowPauseOverlay()
		{
			if (!SceneState.TickGuarded<LoadingScreen>().IsActive())
			{
				SceneState.TickGuarded<CleanupScreen>().ReleaseResources();
			}
		}

		/// <summary>
		/// Restart path: GoBack, then make RaceRouter the root.
		/// </summary>
		protected void GetLoadingPhase()
		{
			GoBack();
			EnsureRoot<RaceRouter>();
		}

		/// <summary>
		/// True when the child search with IsBlockingOverlay finds a MessageState or
		/// FacebookPostHandler; TryShowMenu waits while one exists.
		/// </summary>
		protected virtual bool HasBlockingOverlay()
		{
			if (blockingOverlayFilter == null)
			{
				blockingOverlayFilter = IsBlockingOverlay;
			}
			return ((Core.ControlNode)this).OnChildRemoved(blockingOverlayFilter) != null;
		}

		protected virtual void SetStatusText(string message)
		{
			PreUpdate<MessageState>().Text.A(message);
		}

		/// <summary>
		/// Consumes pending values, a non-empty pendingWeather setting isNewRecord. Returning false
		/// lets TryShowMenu go on to reveal the menu; an override returning true holds it back.
		/// </summary>
		protected virtual bool OnFixedUpdate()
		{
			if (!string.IsNullOrEmpty(pendingTrackName))
			{
				pendingTrackName = string.Empty;
			}
			if (!string.IsNullOrEmpty(pendingWeather))
			{
				pendingWeather = null;
				isNewRecord = true;
			}
			return false;
		}

		/// <summary>
		/// Checked only when RaceManager.GetLoadingPhase() is true; then zero or fewer starts left
		/// for StartPosition counts as out.
		/// </summary>
		private bool IsOutOfStarts()
		{
			bool result = false;
			RaceManager state = SceneState.TickGuarded<RaceManager>();
			if (state.GetLoadingPhase())
			{
				int startsLeft = SceneState.TickGuarded<ProfileStore>().GetCurrentProfile().StartsLeft(state.StartPosition);
				result = (startsLeft <= 0);
			}
			return result;
		}

		/// <summary>
		/// Returns the first index whose ajP equals playerName, or -1 for a null list or no match.
		/// </summary>
		private int FindOwnIndex(List<QualifyingEntry.RaceSetupInfo> entries)
		{
			int result = -1;
			for (int i = 0; entries != null && i < entries.Count; i++)
			{
				if (entries[i].ajP == playerName)
				{
					result = i;
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// Makes two separate comparisons: isNewRecord against previousRun, and whether to store a
		/// ghost against the saved training ghost for this track, weather and mode.
		/// </summary>
		private void SaveTrainingGhost()
		{
			if (isTraining)
			{
				RaceRecord record = raceManager.GetWorld().ng.B();
				isNewRecord = (previousRun == null);
				if (previousRun != null)
				{
					// Score kind 0 treats a higher total as better, any other kind a lower one;
					// totals of 120 against 100 make a record only under kind 0.
					if ((int)raceManager.GetWorld().ng.G().GetScoreKind() == 0)
					{
						isNewRecord = (record.GetCheckpointTotal() > previousRun.GetCheckpointTotal());
					}
					else
					{
						isNewRecord = (record.GetCheckpointTotal() < previousRun.GetCheckpointTotal());
					}
				}
				XmlGameOfflineProfile profile = (XmlGameOfflineProfile)SceneState.TickGuarded<OfflineProfileStore>().GetCurrentOfflineProfile();
				XmlGameOfflineProfile.GhostDataPair ghost = profile.GetTrainingGhost(raceManager.TrackId, raceManager.Weather, raceManager.RaceGameMode);
				bool isBetter = ghost == null;
				if (ghost != null)
				{
					// The ghost uses the game mode instead: time attack keeps the higher total,
					// every other mode the lower.
					if (raceManager.RaceGameMode == Magic.Game.Common.User.GameMode.MINIMODE_TIMEATTACK)
					{
						isBetter = (record.GetCheckpointTotal() > ghost.Time);
					}
					else
					{
						isBetter = (record.GetCheckpointTotal() < ghost.Time);
					}
				}
				// A missing ghost leaves isBetter true, so the first run is stored; the store's
				// ae() is called after replacing it.
				if (isBetter)
				{
					XmlGameOfflineProfile.GhostDataPair newGhost = new XmlGameOfflineProfile.GhostDataPair
					{
						Data = record.CreateSerializedString(),
						Track = raceManager.TrackId,
						Weather = raceManager.Weather,
						GameMode = raceManager.RaceGameMode,
						Time = record.GetCheckpointTotal()
					};
					profile.SetTrainingGhost(newGhost);
					SceneState.TickGuarded<OfflineProfileStore>().ae();
				}
			}
			else if (errorMessages.Count == 0 && !string.IsNullOrEmpty(pendingWeather))
			{
				isNewRecord = true;
			}
		}

		/// <summary>
		/// Cross-fades the labels: social alpha follows nameFadeTimer over 0.5 and the name gets
		/// the complement. Example: fading in at 0.2 gives social 0.4 and name 0.6; past 0.5 the
		/// values stay clamped at 1 and 0 until the next swap.
		/// </summary>
		private void UpdateNameFade(Magic.Gui.Unity.Controls.Canvas row)
		{
			Magic.Gui.Unity.Controls.Label socialLabel = row.GetControlById<Magic.Gui.Unity.Controls.Label>("LabelSocialname");
			Magic.Gui.Unity.Controls.Label nameLabel = row.GetControlById<Magic.Gui.Unity.Controls.Label>("LabelName");
			if (socialLabel != null && nameLabel != null)
			{
				Color socialColor = socialLabel.h();
				socialColor.a = Mathf.Clamp01((fadeInSocialName ? (nameFadeTimer / 0.5f) : (1f - nameFadeTimer / 0.5f)));
				socialLabel.A(socialColor);
				socialLabel.IsVisible = true;
				Color nameColor = nameLabel.h();
				nameColor.a = 1f - socialColor.a;
				nameLabel.A(nameColor);
			}
		}

		/// <summary>
		/// Entry 0 goes into the template CanvasRank and the rest into clones stacked under it by
		/// the template height. Example: top 100 and height 40 place rows 1 and 2 at 140 and 180; a
		/// template without a top value gives the clones none.
		/// </summary>
		private void ShowRanking(RankingGroup group)
		{
			if (group == null || group.RankList == null)
			{
				return;
			}
			rankRows.Clear();
			int count = group.RankList.Count;
			// An empty list hides the template row.
			CanvasRank.IsVisible = (count > 0);
			float? top = CanvasRank.GetTopValue();
			for (int i = 1; i < count; i++)
			{
				Magic.Gui.Unity.Controls.Canvas row = CanvasRank.Clone(true) as Magic.Gui.Unity.Controls.Canvas;
				if (row == null)
				{
					continue;
				}
				top = top.HasValue ? top + CanvasRank.GetHeightValue() : null;
				row.SetTopValue(top);
				row.SetEnabledSelf((i < count));
				if (row.IsEnabled())
				{
					FillRankRow(row, group.RankList[i], i, group.SelectedIndex == i);
				}
				CanvasRank.GetParent().AddChild(row);
				rankRows.Add(row);
			}
			if (count > 0)
			{
				FillRankRow(CanvasRank, group.RankList[0], 0, group.SelectedIndex == 0);
			}
		}

		/// <summary>
		/// Fills each label found by id and skips missing ones. ajQ at zero or below shows -- for
		/// rank and bike, and ajR at zero or below shows a dashed time; the highlighted row takes
		/// the Color from LabelEmph.h(), others from LabelNormal.h().
		/// </summary>
		private void FillRankRow(Magic.Gui.Unity.Controls.Control row, QualifyingEntry.RaceSetupInfo entry, int index, bool highlighted)
		{
			RaceResultScreen.RankEntryContext context = new RaceResultScreen.RankEntryContext();
			context.Entry = entry;
			Magic.Gui.Unity.Controls.Label label = row.GetControlById<Magic.Gui.Unity.Controls.Label>("LabelRank");
			if (label != null)
			{
				if (context.Entry.ajQ > 0)
				{
					label.A(context.Entry.ajQ.ToString());
				}
				else
				{
					label.A("--");
				}
				Color rankColor = highlighted ? LabelEmph.h() : LabelNormal.h();
				label.A(rankColor);
			}
			label = row.GetControlById<Magic.Gui.Unity.Controls.Label>("LabelName");
			if (label != null)
			{
				Color nameColor = highlighted ? LabelEmph.h() : LabelNormal.h();
				// The name starts fully opaque and the social name hidden, the state
				// UpdateNameFade's cross-fade starts from.
				nameColor.a = 1f;
				label.A(nameColor);
				label.A(StringTable.TranslateOrDefault(context.Entry.ajP, context.Entry.ajP));
			}
			label = row.GetControlById<Magic.Gui.Unity.Controls.Label>("LabelSocialname");
			if (label != null)
			{
				label.A(context.Entry.ajq);
				label.IsVisible = false;
			}
			label = row.GetControlById<Magic.Gui.Unity.Controls.Label>("LabelBike");
			if (label != null)
			{
				if (context.Entry.ajQ > 0)
				{
					// Bike found by matching its Index to the entry's ajn; no match gives an empty
					// title.
					XmlEconomyBike bike = AppConfigLoader.GetSection<XmlEconomy>().Bikes.Find(context.MatchesBike);
					string bikeTitle = (bike != null) ? StringTable.Translate("StateGameShop.TextTitle." + bike.Id) : string.Empty;
					label.A(bikeTitle);
				}
				else
				{
					label.A("--");
				}
				Color bikeColor = highlighted ? LabelEmph.h() : LabelNormal.h();
				label.A(bikeColor);
			}
			label = row.GetControlById<Magic.Gui.Unity.Controls.Label>("LabelResult");
			if (label != null)
			{
				if (context.Entry.ajR > 0)
				{
					label.A(SceneState.TickGuarded<RaceManager>().SetStartState(context.Entry.ajR));
				}
				else
				{
					label.A("--:--.---");
				}
				Color resultColor = highlighted ? LabelEmph.h() : LabelNormal.h();
				label.A(resultColor);
			}
		}

		/// <summary>
		/// After GoBack, roots either the replay menu, primed with the race record and
		/// ghostManager.LeaderRank, or the start menu.
		/// </summary>
		private void OpenRaceMenu(bool replay)
		{
			GoBack();
			if (replay)
			{
				RaceManager state = SceneState.TickGuarded<RaceManager>();
				RaceReplayStartMenu replayMenu = SceneState.TickGuarded<RaceReplayStartMenu>();
				replayMenu.SelectedTrack = state.GetWorld().ng.B();
				replayMenu.RaceSetup = state.ghostManager.LeaderRank;
				EnsureRoot<RaceReplayStartMenu>();
			}
			else
			{
				EnsureRoot<RaceStartMenu>();
			}
		}

		/// <summary>
		/// Shows the ranking canvas, removes the other tab states and builds the rankings,
		/// returning early when rankRows already holds rows.
		/// </summary>
		private void ShowRankingTab()
		{
			CanvasRanking.IsVisible = true;
			CanvasRewards.IsVisible = false;
			CanvasResult.IsVisible = false;
			if (SceneState.TickGuarded<RaceResultTab>().IsActive())
			{
				SceneState.TickGuarded<RaceResultTab>().RemoveSelf();
			}
			if (SceneState.TickGuarded<RewardsScreen>().IsActive())
			{
				SceneState.TickGuarded<RewardsScreen>().RemoveSelf();
			}
			CanvasFriends.IsVisible = !isTraining;
			CanvasWorld.IsVisible = !isTraining;
			if (rankRows.Count > 0)
			{
				return;
			}
			// Training builds a list from this run and previousRun, giving the record holder ajQ 1
			// and the first place. Example: a new record gives this run then the previous one with
			// own index 0; otherwise previous first with own index 1. Without previousRun only
			// this run is listed.
			if (isTraining)
			{
				RaceRecord record = raceManager.GetWorld().ng.B();
				QualifyingEntry.RaceSetupInfo ownEntry = new QualifyingEntry.RaceSetupInfo
				{
					ajP = record.Track.aob,
					ajN = record.Track.TrackCode,
					ajo = record.Track.aoa,
					ajR = record.GetCheckpointTotal(),
					ajQ = (isNewRecord ? 1 : 2),
					ajp = -1f,
					ajn = ((RiderAppearance)record.Physics).Bike.Index
				};
				List<QualifyingEntry.RaceSetupInfo> entries = new List<QualifyingEntry.RaceSetupInfo>
				{
					ownEntry
				};
				QualifyingEntry.RaceSetupInfo previousEntry = new QualifyingEntry.RaceSetupInfo();
				int ownIndex = 0;
				if (previousRun != null)
				{
					previousEntry.ajP = previousRun.Track.aob;
					previousEntry.ajN = previousRun.Track.TrackCode;
					previousEntry.ajo = previousRun.Track.aoa;
					previousEntry.ajR = previousRun.GetCheckpointTotal();
					previousEntry.ajQ = (!isNewRecord ? 1 : 2);
					previousEntry.ajp = -1f;
					previousEntry.ajn = ((RiderAppearance)record.Physics).Bike.Index;
					if (isNewRecord)
					{
						entries.Add(previousEntry);
					}
					else
					{
						entries.Insert(0, previousEntry);
						ownIndex++;
					}
				}
				ShowRanking(new RankingGroup(entries, ownIndex));
			}
			else
			{
				// Groups 0 and 1 come from GlobalRanking and FriendRanking; group 2 is added empty
				// only for a linked Facebook profile, and ButtonFriends then selects it instead of
				// starting the connect flow.
				rankingGroups = new List<RankingGroup>();
				rankingGroups.Add(new RankingGroup(GlobalRanking, FindOwnIndex(GlobalRanking)));
				rankingGroups.Add(new RankingGroup(FriendRanking, FindOwnIndex(FriendRanking)));
				Magic.Game.Common.Profile.XmlProfile profile = SceneState.TickGuarded<ProfileStore>().GetCurrentProfile();
				ButtonFriends.aQm = OnConnectFriendsButton;
				if (gameEdition.IsFacebookEnabled() && profile.Player.SocialNetworkType == (int)SocialNetworkType.FACEBOOK && !string.IsNullOrEmpty(profile.Player.SocialId))
				{
					ButtonFriends.aQm = OnFriendsButton;
					rankingGroups.Add(new RankingGroup());
				}
				SelectRanking(0);
				UpdateCompetitionRanks();
			}
			CanvasRanking.RefreshLayout();
		}

		/// <summary>
		/// RaceResultTab is started on CanvasResult with the current isNewRecord only when it is
		/// not already active, so a running tab keeps the value it was given.
		/// </summary>
		private void ShowResultTab()
		{
			CanvasRanking.IsVisible = false;
			CanvasRewards.IsVisible = false;
			CanvasResult.IsVisible = true;
			if (SceneState.TickGuarded<RewardsScreen>().IsActive())
			{
				SceneState.TickGuarded<RewardsScreen>().RemoveSelf();
			}
			if (!SceneState.TickGuarded<RaceResultTab>().IsActive())
			{
				SceneState.TickGuarded<RaceResultTab>().CanvasRoot = CanvasResult;
				SceneState.TickGuarded<RaceResultTab>().IsNewRecord = isNewRecord;
				PreUpdate<RaceResultTab>();
			}
		}

		/// <summary>
		/// Same pattern as ShowResultTab, for RewardsScreen on CanvasRewards.
		/// </summary>
		private void ShowRewardsTab()
		{
			CanvasRanking.IsVisible = false;
			CanvasRewards.IsVisible = true;
			CanvasResult.IsVisible = false;
			if (SceneState.TickGuarded<RaceResultTab>().IsActive())
			{
				SceneState.TickGuarded<RaceResultTab>().RemoveSelf();
			}
			if (!SceneState.TickGuarded<RewardsScreen>().IsActive())
			{
				SceneState.TickGuarded<RewardsScreen>().CanvasRoot = CanvasRewards;
				PreUpdate<RewardsScreen>();
			}
		}

		/// <summary>
		/// Social mode with no list yet starts a FacebookRankingHandler and returns, leaving
		/// rankingMode at 2; removing that handler calls back here once the list is stored.
		/// Otherwise old clone rows are detached, fading is set for the mode and the group is
		/// drawn.
		/// </summary>
		private void SelectRanking(int mode)
		{
			rankingMode = mode;
			if (rankingMode == 2 && rankingGroups.Count >= 2 && rankingGroups[2].RankList == null)
			{
				PreUpdate<FacebookRankingHandler>();
				return;
			}
			switch (rankingMode)
			{
			case 0:
				nameFadeTimer = -1f;
				break;
			case 1:
				nameFadeTimer = -1f;
				break;
			case 2:
				nameFadeTimer = 0f;
				holdNameFade = true;
				break;
			}
			foreach (Magic.Gui.Unity.Controls.Canvas row in rankRows)
			{
				row.RemoveFromParent();
			}
			ShowRanking(rankingGroups[rankingMode]);
			// Layout is refreshed here only when GetNextSibling() reports no pending relayout.
			if (!((Control)(object)GetNextSibling()).NeedsRelayout())
			{
				CanvasRanking.RefreshLayout();
			}
		}

		/// <summary>
		/// Runs each tick after the intro while the content is hidden and no substate is current.
		/// The first pass calls adManager.D(true) and aJ() and sets isMenuActive; then, with no
		/// overlay blocking, the menu bar is shown, and normally the race is paused, the HUD
		/// hidden, UserBarMenu opened and the content shown, which ends further passes.
		/// </summary>
		private void TryShowMenu()
		{
			if (!CanvasContent.IsVisible && CurrentState() == null)
			{
				if (!adManager.ai())
				{
					adManager.D(true);
					adManager.aJ();
					isMenuActive = true;
				}
				if (!HasBlockingOverlay())
				{
					if (SceneState.TickGuarded<RaceManager>().CreateScriptProxy())
					{
						CanvasMenuBar.IsVisible = true;
					}
					else if (!OnFixedUpdate())
					{
						SceneState.TickGuarded<RaceManager>().OnPauseChanged(true);
						SceneState.TickGuarded<RaceHud>().HideAllHudObjects();
						PreUpdate<UserBarMenu>();
						CanvasContent.IsVisible = true;
						CanvasMenuBar.IsVisible = true;
					}
				}
			}
		}

		/// <summary>
		/// Copies the player's global result into the competition ranks map, matching by
		/// record.Track.aob. Tournaments update or create the entry at StartPosition with ajR and
		/// ajQ; other races set aKT for each id in sharedRaceIds, creating entries with aKT and aKt
		/// true. A null map or GlobalRanking leaves it unchanged.
		/// </summary>
		private void UpdateCompetitionRanks()
		{
			Dictionary<int, AchievementValue> ranks = SceneState.TickGuarded<CompetitionRanks>().GetRanks();
			if (ranks == null)
			{
				return;
			}
			RaceRecord record = SceneState.TickGuarded<RaceManager>().GetWorld().ng.B();
			string ownName = record.Track.aob;
			if (GlobalRanking == null)
			{
				return;
			}
			for (int i = 0; i < GlobalRanking.Count; i++)
			{
				if (GlobalRanking[i].ajP.Equals(ownName))
				{
					if (SceneState.TickGuarded<RaceManager>().GetNextSibling() == Magic.Game.Common.User.RaceType.TOURNAMENT || SceneState.TickGuarded<RaceManager>().GetNextSibling() == Magic.Game.Common.User.RaceType.TOURNAMENT_CLOSED)
					{
						int raceId = SceneState.TickGuarded<RaceManager>().StartPosition;
						AchievementValue value;
						if (ranks.TryGetValue(raceId, out value))
						{
							value.aKu = GlobalRanking[i].ajR;
							value.aKU = GlobalRanking[i].ajQ;
						}
						else
						{
							ranks.Add(raceId, new AchievementValue
							{
								aKs = raceId,
								aKT = true,
								aKt = true,
								aKu = GlobalRanking[i].ajR,
								aKU = GlobalRanking[i].ajQ
							});
						}
					}
					else
					{
						foreach (int sharedId in sharedRaceIds)
						{
							AchievementValue sharedValue;
							if (!ranks.TryGetValue(sharedId, out sharedValue))
							{
								ranks.Add(sharedId, new AchievementValue
								{
									aKs = sharedId,
									aKT = true,
									aKt = true
								});
							}
							else
							{
								sharedValue.aKT = true;
							}
						}
					}
				}
			}
		}

		private void OpenStartMenu()
		{
			OpenRaceMenu(false);
		}

		/// <summary>
		/// Set after a successful connect, when group 2 already exists.
		/// </summary>
		private void OnFriendsAfterConnect(Magic.Gui.Unity.Controls.Button button)
		{
			SelectRanking(2);
		}

		private bool IsOwnEntry(QualifyingEntry.RaceSetupInfo entry)
		{
			return entry.ajP.Equals(playerName);
		}

		/// <summary>
		/// Restart and replay both run after the current pop through InvokeAfterPop.
		/// </summary>
		private void OnRestartButton(Magic.Gui.Unity.Controls.Button button)
		{
			InvokeAfterPop(RestartRace, true);
		}

		private void OnReplayButton(Magic.Gui.Unity.Controls.Button button)
		{
			InvokeAfterPop(OpenReplay, true);
		}

		private void OnBackButton(Magic.Gui.Unity.Controls.Button button)
		{
			OnOpened();
		}

		private void OnSettingsButton(Magic.Gui.Unity.Controls.Button button)
		{
			OnNavButton(button);
		}

		private void OnAvatarButton(Magic.Gui.Unity.Controls.Button button)
		{
			OnNavButton(button);
		}

		private void OnResultButton(Magic.Gui.Unity.Controls.Button button)
		{
			ShowResultTab();
		}

		private void OnRewardsButton(Magic.Gui.Unity.Controls.Button button)
		{
			ShowRewardsTab();
		}

		private void OnRankingButton(Magic.Gui.Unity.Controls.Button button)
		{
			ShowRankingTab();
		}

		private void OnWorldButton(Magic.Gui.Unity.Controls.Button button)
		{
			SelectRanking(0);
		}

		private void OnHomeButton(Magic.Gui.Unity.Controls.Button button)
		{
			InvokeAfterPop(ShowPauseOverlay, true);
		}

		/// <summary>
		/// Matches level tracks by Name against TrackId to number the title.
		/// </summary>
		private bool IsCurrentTrack(XmlLevelTrack track)
		{
			return track.Name.Equals(raceManager.TrackId);
		}

		private static bool IsBlockingOverlay(ControlNode node)
		{
			return node is MessageState || node is FacebookPostHandler;
		}

		private void OnConnectFriendsButton(Magic.Gui.Unity.Controls.Button button)
		{
			PreUpdate<FacebookConnectHandler>();
		}

		private void OnFriendsButton(Magic.Gui.Unity.Controls.Button button)
		{
			SelectRanking(2);
		}

		private void RestartRace()
		{
			GetLoadingPhase();
		}

		private void OpenReplay()
		{
			OpenRaceMenu(true);
		}

		/// <summary>
		/// Carries one entry so MatchesBike can serve as the List.Find predicate in FillRankRow.
		/// </summary>
		private sealed class RankEntryContext
		{
			internal QualifyingEntry.RaceSetupInfo Entry;

			public RankEntryContext()
			{
			}

			internal bool MatchesBike(XmlEconomyBike bike)
			{
				return bike.Index == Entry.ajn;
			}
		}
	}
}
