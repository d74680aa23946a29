/*
 * Lists the tracks of the current level and turns a track choice into a race setup in the shared
 * user config. OnLateEnable builds one TrackItem per track from canvases named CanvasTrack and
 * asks for competition ranks for a signed-in profile. A click either starts a normal race at once
 * or opens the heal panel. User bar events then run a version check, and a skipped update requests
 * tournament info through StateNetworkTransfer. OnChildRemoved turns the transfer's result into
 * ranks and a tournament or normal race. StartRace writes the race setup and hands over to
 * ModeMenu.
 */
namespace App.FriendDuels {
	using Magic.Gui.Unity.Controls;
	using System.Collections.Generic;
	using System.Linq;
	
	public class TrackSelectionScreen : App.OnlineProfileSyncer {
		public enum TrackDisplayMode {
			Standard = 0,
			Highlighted = 1,
		}
		public Image ImageLevel;
		public Label LabelLevelName;
		public Button ButtonAchievements;
		public Button ButtonAvatar;
		public Button ButtonBack;
		public Button ButtonSettings;
		public Button ButtonFriendDuel;
		public Button ButtonPublicDuel;
		public Canvas CanvasRootTracks;
		/// <summary>
		/// LastSelectedTrack outlives SelectedTrack. OnActivate and a canProceed user bar event
		/// clear SelectedTrack, while ApplyPendingTrack keeps writing LastSelectedTrack's name back
		/// to the config.
		/// </summary>
		public TrackSelectionScreen.TrackItem LastSelectedTrack;
		public TrackSelectionScreen.TrackItem SelectedTrack;
		private List<TrackSelectionScreen.TrackItem> trackItems;
		protected XmlGameUserConfig UserConfig;
		private XmlGameEdition edition;
		protected bool IsRefreshing;
		protected Magic.Game.Common.User.GameMode GameMode;
		protected bool ShowCalendarMessage;
		/// <summary>
		/// The last GetParent() result seen by Tick, used to notice a change and update the menu
		/// bar.
		/// </summary>
		private bool hasParent;
		private bool canRefresh;
		private Client.MenuBarManager menuBar;
		private App.States.ProfileStore profileStore;
		/// <summary>
		/// Tournament data from the last transfer, kept for StartRace(true), which clears it after
		/// one use.
		/// </summary>
		private H.TournamentInfo.TournamentData tournamentData;
		private float cooldown;
		
		public TrackSelectionScreen() {
		}
		
		/// <summary>
		/// Track activation entries from the user config, searched by FindActivatorEntry and
		/// GetLatestTrackId.
		/// </summary>
		protected XmlTrackActivatorEntry[] OnAllLoaded() {
			return this.UserConfig.TrackActivation.GetDecoded().Tracks;
		}
		
		protected override void OnOpened() {
			// When GoBack succeeds and no substate remains, CanvasContent.aRf is set again. When
			// GoBack fails, ShowBriefing opens level selection after the pop.
			if (this.GoBack()) {
				if (this.CurrentState() == null) {
					CanvasContent.aRf = true;
				}
			} else {
				this.ShowBriefing();
			}
		}
		
		public override void OnChildRemoved(Core.ControlNode q) {
			// Message states return before base.OnChildRemoved, so the base class never sees their
			// removal.
			if (q is App.States.MessageState) {
				return;
			}
			if (q is App.Gameplay.StateNetworkTransfer) {
				App.Gameplay.StateNetworkTransfer r = q as App.Gameplay.StateNetworkTransfer;
				if (r != null) {
					// The achievement manager handles the transfer's result before any ranks or
					// tournament data are read from it.
					Startup.SceneState.TickGuarded<App.Gameplay.AchievementManager>().HandleCommandResult(r);
					Client.ProfileDialogRequest s = r.GetChildrenOfType<Client.ProfileDialogRequest>();
					// Ranks are applied only when the rank request is present, passes E(), and the
					// transfer was not aborted. Every item is then refreshed, so the
					// stars and leaderboard reflect the new data.
					if (s != null && !s.E() && !r.GetIsAborted()) {
						Startup.SceneState.TickGuarded<Ads.CompetitionRanks>().SetRanks(s.aKr);
						IEnumerator<TrackSelectionScreen.TrackItem> t = this.trackItems.GetEnumerator();
						try {
							while (t.MoveNext()) {
								TrackSelectionScreen.TrackItem u = t.Current;
								this.UpdateLeaderboardEntry(u);
							}
						} finally {
							if (t != null) {
								t.Dispose();
							}
						}
						this.ApplyPendingTrack();
					}
					H.TournamentInfo z = r.GetChildrenOfType<H.TournamentInfo>();
					// A race starts from tournament data only when that data arrived and aLk is 0.
					// When the transfer was aborted, or no tournament info came back, a selected
					// track falls back to a normal race.
					if (!r.GetIsAborted() && z != null && !z.E()) {
						// Tournament data with a nonzero aLk is stored but starts no race, since
						// the fallback branch only covers aborted or missing results.
						this.tournamentData = z.aLf;
						if (this.tournamentData != null && this.tournamentData.aLk == 0) {
							this.StartRace(true);
						}
					} else if (this.SelectedTrack != null) {
						this.StartRace(false);
					}
				}
			}
			// This is the last step of the chain begun by StartVersionCheck: once the update is
			// skipped, tournament info is requested for the selected track.
			if (q is App.States.VersionCheckState && ((App.States.VersionCheckState)q).IsUpdateSkipped) {
				this.RequestTournament();
			}
			base.OnChildRemoved(q);
		}
		
		public override void OnDeactivate() {
			XmlGameUserConfig q = Startup.SceneState.TickGuarded<App.Gameplay.UserConfigStore>().GetConfig() as XmlGameUserConfig;
			if (q == null) {
				Core.Logger.A("XmlGameUserConfig is null");
				return;
			}
			// The parallel track type is reset and saved as the screen leaves, so the saved config
			// holds false. With no config, the method returns without calling base.OnDeactivate.
			q.TrackTypeIsParallel = false;
			Startup.SceneState.TickGuarded<App.Gameplay.UserConfigStore>().SaveConfig();
			Startup.SceneState.TickGuarded<Client.MenuBarManager>().RequestStateChange(this);
			this.IsRefreshing = false;
			base.OnDeactivate();
		}
		
		public override void OnActivate() {
			base.OnActivate();
			this.ShowCalendarMessage = false;
			this.SelectedTrack = null;
			// UserConfig and profileStore are read by OnLateEnable, StartRace and
			// UpdateLeaderboardEntry. The selection and the calendar message flag start cleared on
			// each activation.
			this.UserConfig = (XmlGameUserConfig)Startup.SceneState.TickGuarded<App.Gameplay.UserConfigStore>().GetConfig();
			this.profileStore = Startup.SceneState.TickGuarded<App.States.ProfileStore>();
		}
		
		public override void OnEvent(object q, ref bool r) {
			// A profile change can switch between the default and a signed-in profile, so every
			// leaderboard entry is recomputed and the pending track is reapplied.
			if (q is App.States.ProfileStore.ProfileChangedMessage) {
				IEnumerator<TrackSelectionScreen.TrackItem> s = this.trackItems.GetEnumerator();
				try {
					while (s.MoveNext()) {
						TrackSelectionScreen.TrackItem t = s.Current;
						this.UpdateLeaderboardEntry(t);
					}
				} finally {
					if (s != null) {
						s.Dispose();
					}
				}
				this.ApplyPendingTrack();
			} else {
				if (q is App.UserBarMenu.UserBarEvent) {
					this.HandleUserBarEvent((q as App.UserBarMenu.UserBarEvent).Source);
				}
			}
			base.OnEvent(q, ref r);
		}
		
		private void HandleUserBarEvent(Core.ControlNode q) {
			if (q is App.Gameplay.StartupMenu) {
				App.Gameplay.StartupMenu r = q as App.Gameplay.StartupMenu;
				// A guest setup with a track chosen postpones a login prompt that is due, which
				// raises its threshold, and then goes on to the version check.
				if (r.isGuestSetup && this.SelectedTrack != null) {
					bool s = Startup.SceneState.TickGuarded<App.Achievements.PromptController>().LoginPrompt.ShouldShowPrompt();
					if (s) {
						Startup.SceneState.TickGuarded<App.Achievements.PromptController>().LoginPrompt.Postpone();
					}
					this.StartVersionCheck();
				} else {
					// canProceed drops the selection and isProfileSelect does nothing. The
					// remaining cases resume a selected track or refresh what is shown.
					if (r.canProceed) {
						this.SelectedTrack = null;
					} else {
						if (r.isProfileSelect) {
						} else {
							if (this.SelectedTrack != null) {
								this.StartVersionCheck();
							} else {
								if (this.CurrentState() is App.AchievementsScreen) {
									Startup.SceneState.TickGuarded<App.AchievementsScreen>().Reload();
								} else {
									// Ranks are requested only when none are cached and the
									// profile is signed in; ApplyPendingTrack runs either way.
									if (Startup.SceneState.TickGuarded<Ads.CompetitionRanks>().GetRanks() == null) {
										if (!Startup.SceneState.TickGuarded<App.States.ProfileStore>().GetCurrentProfile().IsDefaultProfile) {
											Startup.SceneState.TickGuarded<App.Gameplay.StateNetworkTransfer>().AddCommand(new Client.ProfileDialogRequest(null));
											Startup.SceneState.TickGuarded<App.Gameplay.StateNetworkTransfer>().IsErrorShown = true;
											this.PreUpdate<App.Gameplay.StateNetworkTransfer>();
										}
										this.ApplyPendingTrack();
									}
								}
							}
						}
					}
				}
			} else {
				if (q is Ads.FacebookConnectHandler) {
					// A connected result does nothing. Only a result that is not connected resumes
					// a selected track.
					if ((q as Ads.FacebookConnectHandler).IsConnected()) {
					} else {
						if (this.SelectedTrack != null) {
							this.StartVersionCheck();
						}
					}
				} else {
					// An invite result resumes a selected track the same way.
					if (q is Ads.FacebookInviteHandler && this.SelectedTrack != null) {
						this.StartVersionCheck();
					}
				}
			}
		}
		
		protected override void OnLateEnable() {
			base.OnLateEnable();
			Startup.SceneState.TickGuarded<ModeGameMenu>().SetBackgroundTexture("BackgroundLevel.png");
			Startup.SceneState.LogStateMessage("trackselection", null);
			// GameMode from the config is the race class that GetLatestTrackId filters on.
			this.GameMode = this.UserConfig.GameMode;
			this.edition = (XmlGameEdition)Startup.SceneState.TickGuarded<Ads.AppSettings>().edition;
			Startup.SceneState.TickGuarded<ModeGameMenu>().EnabledCameraAds = false;
			// The menu layout is read with the tags from GetStateTags, for example facebook and
			// default when the edition enables Facebook.
			this.ChangeActiveSubstate(Magic.Gui.Unity.Reader.GuiReader.A(this, "StateMenuTrackSelection", this.GetStateTags()));
			this.SetupMenu();
			this.BuildTrackItems();
			this.PreUpdate<App.UserBarMenu>();
			this.menuBar = Startup.SceneState.TickGuarded<Client.MenuBarManager>();
			this.menuBar.ChangeToState(this);
			this.hasParent = this.GetParent();
			this.canRefresh = false;
			this.IsRefreshing = false;
			if (!this.edition.DressCustomization) {
				this.ButtonAvatar.aRf = false;
			}
			// Each button's aQm receives its handler. Both duel buttons share OnDuelClicked, which
			// tells them apart by reference.
			this.ButtonBack.aQm = new global::System.Action<Button>(this.OnBackClicked);
			this.ButtonSettings.aQm = new global::System.Action<Button>(this.OnSettingsClicked);
			this.ButtonAvatar.aQm = new global::System.Action<Button>(this.OnAvatarClicked);
			this.ButtonAchievements.aQm = new global::System.Action<Button>(this.OnAchievementsClicked);
			this.ButtonFriendDuel.aQm = new global::System.Action<Button>(this.OnDuelClicked);
			this.ButtonPublicDuel.aQm = new global::System.Action<Button>(this.OnDuelClicked);
			XmlGameUserConfig q = Startup.SceneState.TickGuarded<App.Gameplay.UserConfigStore>().GetConfig() as XmlGameUserConfig;
			this.LabelLevelName.A(App2.StringTable.Translate(q.LevelName));
			this.ImageLevel.A(App.Configuration.ResourceLoader.A(this, "Gui/Textures/ImageLevel" + q.LevelName + ".png") as UnityEngine.Texture2D);
			// Ranks are requested on each enable while none are cached and the profile is signed
			// in. ShowCalendarMessage then routes the transfer with a translated calendar message.
			if (Startup.SceneState.TickGuarded<Ads.CompetitionRanks>().GetRanks() == null && !this.profileStore.GetCurrentProfile().IsDefaultProfile) {
				Startup.SceneState.TickGuarded<App.Gameplay.StateNetworkTransfer>().AddCommand(new Client.ProfileDialogRequest(this));
				this.ShowCalendarMessage = true;
			}
			if (this.ShowCalendarMessage) {
				Startup.SceneState.TickGuarded<App.Gameplay.StateNetworkTransfer>().IsErrorShown = true;
				Startup.SceneState.TickGuarded<App.Gameplay.StateNetworkTransfer>().PendingMessage = App2.StringTable.Translate("StateMenuTrackSelection.MessageRaceCalendar");
				this.PreUpdate<App.Gameplay.StateNetworkTransfer>();
			}
		}
		
		public override void Tick() {
			base.Tick();
			this.cooldown = this.cooldown - UnityEngine.Time.deltaTime;
			// Menu bar visibility is set to the opposite of GetParent(). It is updated only when
			// that value changes, a next sibling exists and no substate is open.
			if (this.GetNextSibling() != null && this.CurrentState() == null && this.hasParent != this.GetParent()) {
				bool q = !this.GetParent();
				this.hasParent = this.GetParent();
				this.menuBar.SetBarVisible(this, q);
			}
		}
		
		protected virtual void OnViewportChanged(int q, int r) {
		}
		
		protected virtual void OnMenuButtonClicked(Button q) {
			// CanvasContent.aRf is cleared before a substate replaces this screen. OnOpened sets
			// it again when going back leaves no substate.
			CanvasContent.aRf = false;
			if (q == this.ButtonSettings) {
				this.ReplaceState(Startup.SceneState.TickGuarded<App.OptionsMenu>());
			} else {
				if (q == this.ButtonAvatar) {
					this.ButtonBack.aRf = true;
					this.ReplaceState(Startup.SceneState.TickGuarded<App.AvatarOptionsMenu>());
				} else {
					if (q == this.ButtonAchievements) {
						this.ButtonBack.aRf = true;
						this.ReplaceState(Startup.SceneState.TickGuarded<App.AchievementsScreen>());
					}
				}
			}
		}
		
		protected virtual List<string> GetStateTags() {
			string q = this.edition.IsFacebookEnabled() ? "facebook" : "non-facebook";
			string r = "default";
			return new List<string>() {
				q,
				r
			};
		}
		
		protected virtual void RefreshHints() {
			// Does nothing unless canRefresh is set, and OnLateEnable clears it.
			if (!this.canRefresh) {
				return;
			}
			this.IsRefreshing = true;
			IEnumerator<TrackSelectionScreen.TrackItem> q = this.trackItems.GetEnumerator();
			try {
				while (q.MoveNext()) {
					TrackSelectionScreen.TrackItem r = q.Current;
					bool s = true;
					int t = s ? r.GameTrack.DevTid : r.GameTrack.LiveTid;
					r.Activator = this.FindActivatorEntry(t);
					r.LeaderboardEntry = null;
					this.UpdateLeaderboardEntry(r);
					this.ShowTrackItem(r);
				}
			} finally {
				if (q != null) {
					q.Dispose();
				}
			}
			TrackSelectionScreen.TrackItem y = Enumerable.FirstOrDefault<TrackSelectionScreen.TrackItem>(this.trackItems);
			this.UserConfig.TrackName = y.TrackName;
		}
		
		protected string GetLatestTrackId() {
			int q = -1;
			// Walks the activation entries from last to first. It keeps the entry with the latest
			// LocalStartDate among non-premium, non-bonus tracks of the current track type and
			// race class that are enabled or already started. On a tie the higher index wins,
			// because it is seen first and replacement needs a strictly later date. Example: if
			// entry 3 has date d1 and entry 1 has a later d2, entry 3 is taken first and entry 1
			// then replaces it.
			for (int r = this.OnAllLoaded().Length - 1; r >= 0; --r) {
				XmlGameEdition s = (XmlGameEdition)Startup.SceneState.TickGuarded<Ads.AppSettings>().edition;
				List<XmlAppTrack> t = s.GetTracksByType(this.UserConfig.TrackTypeIsParallel);
				bool y = Enumerable.Any<XmlAppTrack>(t, delegate(XmlAppTrack j) {
					return j.Id == OnAllLoaded()[r].TrackId && !j.IsPremium && !j.IsBonus;
				});
				if (y && OnAllLoaded()[r].RaceClass == (int)this.GameMode) {
					if (OnAllLoaded()[r].IsEnabled || global::System.DateTime.Now > OnAllLoaded()[r].LocalStartDate) {
						if (q < 0) {
							q = r;
						} else {
							if (OnAllLoaded()[r].LocalStartDate > OnAllLoaded()[q].LocalStartDate) {
								q = r;
							}
						}
					}
				}
			}
			if (q >= 0) {
				return Startup.SceneState.TickGuarded<Ads.AppSettings>().GetTrackName(OnAllLoaded()[q].TrackId);
			}
			// No qualifying entry gives an empty string.
			return string.Empty;
		}
		
		protected virtual void ShowBriefing() {
			this.InvokeAfterPop(this.OpenLevelSelection, true);
		}
		
		protected virtual void OnTrackSelected(TrackSelectionScreen.TrackItem q) {
		}
		
		protected virtual void ShowTrackItem(TrackSelectionScreen.TrackItem q) {
			q.LabelName.aRf = true;
			q.ButtonTrack.a(true);
		}
		
		protected virtual void ApplyPendingTrack() {
			// Does nothing until a track has been chosen. After that, its name is written back to
			// the config without saving.
			if (this.LastSelectedTrack == null) {
				return;
			}
			string q = this.LastSelectedTrack.TrackName;
			this.UserConfig.TrackName = q;
			this.LastSelectedTrack.ButtonTrack.a(true);
		}
		
		private void SelectTrack(TrackSelectionScreen.TrackItem q) {
			this.SelectedTrack = q;
			this.LastSelectedTrack = q;
			bool r = Startup.SceneState.TickGuarded<App.States.ProfileStore>().GetCurrentProfile().IsDefaultProfile;
			bool s = this.SelectedTrack.GameTrack.OnlineOnly;
			bool t = Startup.SceneState.TickGuarded<App.Achievements.PromptController>().LoginPrompt.ShouldShowPrompt();
			// A race starts at once only for the default profile, with no login prompt due and a
			// track that is not online-only. Every other case opens the heal panel, whose result
			// comes back through HandleUserBarEvent.
			if (!r || t || (r && s)) {
				Startup.SceneState.TickGuarded<App.UserBarMenu>().OpenHealPanel();
			} else {
				this.StartRace(false);
			}
		}
		
		private void StartVersionCheck() {
			this.PreUpdate<App.States.VersionCheckState>();
		}
		
		private void RequestTournament() {
			if (this.SelectedTrack == null) {
				return;
			}
			bool q = Startup.SceneState.TickGuarded<App.States.ProfileStore>().GetCurrentProfile().IsDefaultProfile;
			// The default profile skips the server and races normally. Otherwise the tournament id
			// follows the server, with DEV using DevTid and any other server LiveTid. The
			// transfer's removal later reaches OnChildRemoved.
			if (q) {
				this.StartRace(false);
			} else {
				ServerType r = (ServerType)Core.Logger.g().GsServer;
				int s = r == ServerType.DEV ? this.SelectedTrack.GameTrack.DevTid : this.SelectedTrack.GameTrack.LiveTid;
				Core.Logger.A(LogCat.GAMEPLAY, "serverType = " + r + " tournamentId = " + s);
				Startup.SceneState.TickGuarded<App.Gameplay.StateNetworkTransfer>().AddCommand(new H.TournamentInfo(null, s, 0));
				this.PreUpdate<App.Gameplay.StateNetworkTransfer>();
			}
		}
		
		private XmlTrackActivatorEntry FindActivatorEntry(int q) {
			XmlTrackActivatorEntry r = Enumerable.FirstOrDefault<XmlTrackActivatorEntry>(this.OnAllLoaded(), delegate(XmlTrackActivatorEntry j) {
				// Qualifier entries are skipped. No match gives null, which leaves the item
				// without leaderboard data.
				return j.Id == q && !j.IsQualifier;
			});
			return r;
		}
		
		private void StartRace(bool q) {
			if (this.SelectedTrack == null) {
				return;
			}
			// The track's own mode replaces the config's mode before either race type is set.
			this.UserConfig.GameMode = this.SelectedTrack.GameTrack.GameMode;
			if (q) {
				this.UserConfig.RaceType = 3;
				// With no tournament data, only the mode and race type 3 are written; weather,
				// track name and tournament id keep their previous values.
				if (this.tournamentData != null) {
					Core.Logger.B(LogCat.GAMEPLAY, "server tournament info, tournamentId = " + this.tournamentData.aLH, null);
					this.UserConfig.Weather = this.tournamentData.aLl;
					this.UserConfig.TrackName = this.SelectedTrack.TrackName;
					this.UserConfig.TournamentId = this.tournamentData.aLH;
					// Clearing the data here means each transfer's data starts at most one race.
					this.tournamentData = null;
				} else {
					Core.Logger.a("trackselection: server tournament info null", null);
				}
			} else {
				this.UserConfig.RaceType = 0;
				// A normal race always uses weather 3 and the server-specific id, chosen the same
				// way as in RequestTournament.
				this.UserConfig.Weather = 3;
				ServerType r = (ServerType)Core.Logger.g().GsServer;
				int s = r == ServerType.DEV ? this.SelectedTrack.GameTrack.DevTid : this.SelectedTrack.GameTrack.LiveTid;
				this.UserConfig.TournamentId = s;
				this.UserConfig.TrackName = this.SelectedTrack.TrackName;
			}
			// The race setup is complete before control passes to ModeMenu and the log reads it
			// back.
			Startup.SceneState.TickGuarded<App.States.LoadingScreen>().PreviousScreen = this;
			Startup.SceneState.TickGuarded<ModeMenu>().OnModeSelected();
			this.LogTrackLoad();
		}
		
		private void BuildTrackItems() {
			XmlGameEdition q = (XmlGameEdition)Startup.SceneState.TickGuarded<Ads.AppSettings>().edition;
			List<XmlGameTrack> r = q.GetTracks(this.UserConfig.LevelName);
			this.trackItems = new List<TrackItem>();
			// Canvases whose i() starts with CanvasTrack pair by index with the level's tracks.
			// Extra canvases get aRf false, and extra tracks get no item.
			List<Canvas> s = Enumerable.ToList<Canvas>(Enumerable.Where<Canvas>(this.CanvasRootTracks.GetAllControlsByType<Canvas>(), delegate(Canvas j) {
				return j.i().StartsWith("CanvasTrack");
			}));
			for (int t = 0; t < s.Count; ++t) {
				Canvas y = s[t];
				if (t < r.Count) {
					y.aRf = true;
					TrackSelectionScreen.TrackItem z = new TrackItem(y);
					XmlGameTrack aa = r[t];
					int ac = q.GetLevel(this.UserConfig.LevelName).Order;
					int ad = t + 1;
					// The label is the level order and the one-based position, so order 2 on the
					// third canvas gives 2-3.
					z.LabelName.A(ac + "-" + ad);
					z.TrackName = aa.Name;
					z.TrackId = aa.Id;
					z.GameTrack = aa;
					z.SetStarCount(Startup.SceneState.TickGuarded<App.HealthEconomy>().GetLevelTrackStars(UserConfig.LevelName, aa.Name));
					z.ApplyModeStyle(aa.GameMode);
					// z is declared inside the loop, so each button's handler selects its own
					// item.
					z.ButtonTrack.aQm = new global::System.Action<Button>(
						delegate(Button j) { this.SelectTrack(z); }
					);
					// OnTrackSelected is a hook called once per item as it is built, not on click.
					this.OnTrackSelected(z);
					this.trackItems.Add(z);
				} else {
					y.aRf = false;
				}
			}
		}
		
		private void LogTrackLoad() {
			Magic.Game.Common.User.XmlUserConfig q = Startup.SceneState.TickGuarded<App.Gameplay.UserConfigStore>().GetConfig();
			string s = "loadtrack";
			Dictionary<string, string> r = new Dictionary<string, string>();
			r.Add("track", q.TrackName);
			// Stored ints are cast to enums so the log shows names; the tournament id is logged as
			// text.
			r.Add("weather", ((Magic.Game.Common.User.Weather)q.Weather).ToString());
			r.Add("mode", (q.GameMode).ToString());
			r.Add("racetype", ((Magic.Game.Common.User.RaceType)q.RaceType).ToString());
			r.Add("tournament", string.Empty + q.TournamentId);
			Startup.SceneState.LogStateWarning(s, r);
		}
		
		private void UpdateLeaderboardEntry(TrackSelectionScreen.TrackItem q) {
			bool r = this.profileStore.GetCurrentProfile().IsDefaultProfile;
			// The default profile never shows a leaderboard entry.
			if (r) {
				q.LeaderboardEntry = null;
				return;
			}
			if (q.Activator != null) {
				Dictionary<int, Client.AchievementValue> s = Startup.SceneState.TickGuarded<Ads.CompetitionRanks>().GetRanks();
				if (s != null) {
					// A missing id sets the entry to null through TryGetValue. With no ranks or no
					// activator, the old entry stays.
					s.TryGetValue(q.Activator.Id, out q.LeaderboardEntry);
				}
			}
		}
		
		private void OnBackClicked(Button q) {
			this.OnOpened();
		}
		
		private void OnSettingsClicked(Button q) {
			this.OnMenuButtonClicked(q);
		}
		
		private void OnAvatarClicked(Button q) {
			this.OnMenuButtonClicked(q);
		}
		
		private void OnAchievementsClicked(Button q) {
			this.OnMenuButtonClicked(q);
		}
		
		/// <summary>
		/// A duel race keeps the level picked here; the menu screen it returns to opens the duel
		/// screen of its race type. Duels are online only: the default profile is offered the
		/// login first, as for an online-only track.
		/// </summary>
		private void OnDuelClicked(Button q) {
			if (this.profileStore.GetCurrentProfile().IsDefaultProfile) {
				Startup.SceneState.TickGuarded<App.UserBarMenu>().OpenHealPanel();
				return;
			}
			Startup.SceneState.TickGuarded<ModeGameArgs>().Ef = q == this.ButtonPublicDuel ? Magic.Game.Common.User.RaceType.DUEL_PUBLIC : Magic.Game.Common.User.RaceType.DUEL_FRIEND;
			this.EnsureRoot<ModeGameArgs>();
		}
		
		private void OpenLevelSelection() {
			this.EnsureRoot<LevelSelectionMenu>();
		}
		
		/// <summary>
		/// Holds one track canvas: its controls, the track data it was built from and the rank
		/// entry shown for it.
		/// </summary>
		public class TrackItem {
			
			public Button ButtonTrack;
			
			public Canvas Canvas;
			
			public Client.AchievementValue LeaderboardEntry;
			
			public int TrackId;
			
			public Label LabelName;
			
			public string TrackName;
			
			public TrackSelectionScreen.TrackDisplayMode DisplayMode;
			
			public XmlTrackActivatorEntry Activator;
			
			public XmlGameTrack GameTrack;
			
			public Image ImageStar1;
			
			public Image ImageStar2;
			
			public TrackItem(Canvas q) {
				this.Canvas = q;
				// Takes the first Button and the first Label found in the canvas. The canvas needs
				// at least two Images, and the first two are the stars.
				this.ButtonTrack = Enumerable.FirstOrDefault<Button>(this.Canvas.GetAllControlsByType<Button>());
				this.LabelName = Enumerable.FirstOrDefault<Label>(this.Canvas.GetAllControlsByType<Label>());
				List<Image> r = Enumerable.ToList<Image>(this.Canvas.GetAllControlsByType<Image>());
				this.ImageStar1 = r[0];
				this.ImageStar2 = r[1];
			}
			
			public void SetStarCount(int q) {
				// Zero stars sets neither image, one sets only the first, and two or more set
				// both.
				this.ImageStar1.aRf = q > 0;
				this.ImageStar2.aRf = q > 1;
			}
			
			public void ApplyModeStyle(Magic.Game.Common.User.GameMode q) {
				// Circuit races and time attack have their own button image; every other mode uses
				// the default image.
				switch (q) {
				case Magic.Game.Common.User.GameMode.CIRCUITRACE:
					this.ButtonTrack.A("ButtonTrackCircuit", "png");
					break;
				case Magic.Game.Common.User.GameMode.MINIMODE_TIMEATTACK:
					this.ButtonTrack.A("ButtonTrackTimeAttack", "png");
					break;
				default:
					this.ButtonTrack.A("ButtonTrackDefault", "png");
					break;
				}
			}
		}
	}
}
