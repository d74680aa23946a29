/*
 * Loads a race track, builds the race world with the player's biker, runs it every tick and tears
 * it down again. OnActivate turns the saved user config into track, weather, race type and
 * tournament fields, loads the scenes, queues post-load callbacks (OnInitWorld first) and creates
 * the RaceWorld. OnLoadedChanged then resets the world and adds the player's biker and ghost entry
 * from raceRecord and setupInfo, which Begin, SetStartState or SetBikerSetup supply. Tick feeds
 * the control sampler into the world and handles deferred fatal errors and textures marked dirty
 * by a pause. StartRace and StartTrackAndLoad leave through the loading screen and store a
 * pendingAction, which OnChildRemoved runs once that screen has finished.
 */
using System;
using System.Collections.Generic;
using App;
using App.Achievements;
using App.Configuration;
using App.FriendDuels;
using App.Gameplay;
using App.RaceResults;
using App.States;
using App2;
using Ads;
using Client;
using ClientUpdate;
using Core;
using Magic.Game;
using Magic.Game.Common;
using Magic.Game.Common.User;
using Startup;
using UnityEngine;
using Facebook;
using Logger = Core.Logger;

namespace App.Hud
{
	public class RaceManager : RaceState
	{
		public enum GameQuality
		{
			LOW_GPU_CPU,
			LOW_GPU,
			NORMAL,
			HIGH_GPU
		}

		/// <summary>
		/// The constructor's arguments come in the order icon, text, amount, which differs from the
		/// key, icon, text, count order of AddReward.
		/// </summary>
		public class RewardEntry
		{
			public int Amount;

			public string Icon;

			public string Text;

			public RewardEntry(string q, string r, int s)
			{
				Icon = q;
				Text = r;
				Amount = s;
			}
		}

		/// <summary>
		/// Holds the chosen track and its owner so that the name predicates and the deferred menu
		/// switch can be passed as delegates.
		/// </summary>
		private sealed class TrackFilterContext
		{
			internal XmlLevelTrack LevelTrack;

			internal RaceManager owner;

			internal bool MatchesTrack(XmlGameTrack q)
			{
				return q.Name.Equals(LevelTrack.Name);
			}

			internal bool MatchesLevelTrack(XmlGameTrack q)
			{
				return q.Name.Equals(LevelTrack.Name);
			}

			internal void OpenGameMenu()
			{
				owner.ChangeToState((SceneState)SceneState.aM<ModeGameMenu>());
				App.States.LoadingScreen q = SceneState.aM<App.States.LoadingScreen>();
				q.ImmediateLoad = true;
				((ControlNode)owner).AddChild(q);
				q.IsResuming = false;
			}
		}

		public string LevelName;

		public int StartDelay = 3;

		public int RetryLimit = 5;

		public int MaxGhosts = 10;

		public int TrackIdx;

		public bool IsReady;

		/// <summary>
		/// A one-shot continuation, run by OnChildRemoved only when a finished loading screen is
		/// removed; any child removal clears it.
		/// </summary>
		private Action pendingAction;

		public H.DuelStatus raceSession;

		public bool ShowGhost;

		public GameQuality Quality = GameQuality.NORMAL;

		public bool lowQualityMode;

		public RaceInfo ghostManager = new RaceInfo();

		public Dictionary<string, RewardEntry> Rewards = new Dictionary<string, RewardEntry>();

		public Ghost.GhostModes GhostMode;

		public string GhostParam;

		public bool IsDuel()
		{
			return GetNextSibling() == RaceType.DUEL_FRIEND || GetNextSibling() == RaceType.DUEL_PUBLIC;
		}

		private bool textureDirty;

		public bool GetLoadingPhase()
		{
			return GetNextSibling() == RaceType.PRIVATETOURNAMENT;
		}

		protected bool fatalErrorPending;

		public bool OnFixedUpdate()
		{
			return GetNextSibling() == RaceType.TRAINING;
		}

		private RaceRecord raceRecord;

		private ControlSamplerBase controlSampler;

		private RaceWorld world;

		public ControlSamplerBase ResetSubstate()
		{
			return controlSampler;
		}

		protected void SetControlSampler(ControlSamplerBase q)
		{
			controlSampler = q;
		}

		public RaceWorld GetWorld()
		{
			return world;
		}

		protected void SetWorld(RaceWorld q)
		{
			world = q;
		}

		public QualifyingEntry.RaceSetupInfo initialState;

		public override void Begin()
		{
			TrackInfo q = new TrackInfo();
			ProfileStore r = SceneState.aM<ProfileStore>();
			q.TrackName = r.GetCurrentProfile().Player.Nickname;
			q.TrackCode = SceneState.aM<AppSettings>().edition.Id;
			q.Version = r.GetCurrentProfile().Player.Location;
			RiderAppearance s = new RiderAppearance(r.GetCurrentProfile().Settings);
			int t = 0;

			// The record's track info comes from the profile's nickname and location and from the
			// edition id, with a zero second argument; setupInfo starts from initialState until
			// SetStartState or SetBikerSetup replaces it.
			raceRecord = new RaceRecord(RaceState.ToDataType(GetNextSibling()), t, q, s, RaceGameMode);
			setupInfo = initialState;
		}

		private QualifyingEntry.RaceSetupInfo setupInfo;

		public override void ReleaseResources()
		{
			ResetWorld();
			base.ReleaseResources();
		}

		public void StartRace()
		{
			// This does nothing while a loading screen is already active, so repeated calls during
			// a load are ignored.
			ResetWorld();
			SceneState.aM<App.States.LoadingScreen>().PreviousScreen = SceneState.aM<MainMenuState>();
			if (!((ControlNode)SceneState.aM<App.States.LoadingScreen>()).IsActive())
			{
				pendingAction = new Action(ReturnToGameMenu);
				((ControlNode)this).GetParent().AddChild(SceneState.aM<App.States.LoadingScreen>());
				SceneState.aM<App.States.LoadingScreen>().IsResuming = false;
				ResourceLoader.Z();
				System.GC.Collect();
				RemoveSelf();
				((RaceState)SceneState.aM<RaceManager>()).SetTimeScale(1f);
				SceneState.aM<ModeGameMenu>().ChangeToState(SceneState.aM<MainMenuState>());
				SceneState.aM<Game>().aH();
				SceneState.aM<MainMenuState>().ShowLevelSelect();
			}
		}

		public void StartTrackAndLoad(XmlGameLevel q, XmlLevelTrack r)
		{
			TrackFilterContext s = new TrackFilterContext();
			s.LevelTrack = r;
			s.owner = this;
			ResetWorld();
			XmlGameUserConfig t = (XmlGameUserConfig)SceneState.aM<UserConfigStore>().GetConfig();
			XmlGameEdition u = (XmlGameEdition)SceneState.aM<AppSettings>().edition;
			t.TrackName = s.LevelTrack.Name;
			t.LevelName = q.Name;
			// The selected track must exist in the level's track list, because Find returns null
			// when no name matches and GameMode is read straight from the result.
			t.GameMode = u.GetTracks(q.Name).Find(new Predicate<XmlGameTrack>(s.MatchesTrack)).GameMode;
			List<XmlGameTrack> v = u.GetTracks(t.LevelName);
			XmlGameTrack af = v.Find(new Predicate<XmlGameTrack>(s.MatchesLevelTrack));
			ServerType ag = (ServerType)Logger.g().GsServer;
			// On a DEV server the track's DevTid becomes the tournament id, and on any other
			// server its LiveTid does.
			int ar = ag == ServerType.DEV ? af.DevTid : af.LiveTid;
			t.TournamentId = ar;
			SceneState.aM<UserConfigStore>().SaveConfig();
			SceneState.aM<App.States.LoadingScreen>().PreviousScreen = SceneState.aM<TrackSelectionScreen>();
			if (!((ControlNode)SceneState.aM<App.States.LoadingScreen>()).IsActive())
			{
				pendingAction = new Action(s.OpenGameMenu);
				((ControlNode)this).GetParent().AddChild(SceneState.aM<App.States.LoadingScreen>());
				SceneState.aM<App.States.LoadingScreen>().IsResuming = false;
				ResourceLoader.Z();
				GC.Collect();
				// The race restarts in its place and reads the next track from the saved config.
				ChangeToState(this);
				SceneState.aM<Game>().H();
			}
		}

		public override void OnChildRemoved(ControlNode q)
		{
			App.States.LoadingScreen r = q as App.States.LoadingScreen;
			// The action runs only when the removed child is a loading screen that reports
			// IsFinished; in every case it is cleared afterwards, so it fires at most once.
			if (r != null && r.IsFinished() && pendingAction != null)
			{
				pendingAction();
			}
			pendingAction = null;
		}

		public override void OnLoadedChanged(bool q)
		{
			base.OnLoadedChanged(q);
			// Nothing is set up until a ready world exists, because the biker, ghost and tracker
			// steps below all need it.
			if ((GetWorld() == null) ||
				!GetWorld().IsReady)
			{
				return;
			}
			ghostManager.ClearSkiers();
			GetWorld().Reset();
			Ghost.GhostEntryData r;
			r = new Ghost.GhostEntryData();
			r.ajH = setupInfo;
			r.ajg = raceRecord.CreateSerializedString();

			// AddBiker returns the biker's index, and a negative value means it failed, so the
			// ghost entry and control sampler are skipped.
			int s = GetWorld().AddBiker(raceRecord, false);
			if (s < 0)
			{
				Logger.a("create biker failed", null);
				return;
			}
			ghostManager.AddSkier(r, s, true);
			// When q is true no sampler is created; otherwise the virtual CreateDefaultScene
			// supplies one, and the base version returns null.
			SetControlSampler(q ? null : CreateDefaultScene());
			SceneState.aM<RaceHud>().OnFinish();
			OnSceneChanged(ResetSubstate());
			// The achievement tracker is bound to the new biker only when a sampler exists, and it
			// is reset only when it is already active.
			if (ResetSubstate() != null)
			{
				AchievementChecker t = SceneState.aM<AchievementChecker>();
				t.SetTracker(GetWorld().Bikers[s]);
				if (((ControlNode)t).IsActive())
				{
					t.Reset();
				}
			}
			// Rewards gathered in the previous run are dropped once the new race has been set up.
			Rewards.Clear();
		}

		public virtual void OnSceneChanged(ControlSamplerBase q)
		{
		}

		public override void PreLateUpdate()
		{
			base.PreLateUpdate();
		}

		protected override void OnChildSwapped(ControlNode q, ControlNode r)
		{
			base.OnChildSwapped(q, r);
			if (((ControlNode)SceneState.aM<AchievementChecker>()).IsActive())
			{
				SceneState.aM<AchievementChecker>().OnChildSwapped(q, r);
			}
		}

		public override void OnDeactivate()
		{
			ghostManager.Clear();
			raceRecord = null;
			ResetWorld();
			fatalErrorPending = false;
			textureDirty = false;
			//cleanup, destroy objects that should not be used in other scenes
			UnityEngine.Object.Destroy(GameObject.Find("Track"));
			UnityEngine.Object.Destroy(GameObject.Find("HudScene"));
			base.OnDeactivate();
		}

		public override void OnActivate()
		{
			base.OnActivate();
			DetectQuality();
			XmlGameUserConfig q = SceneState.aM<UserConfigStore>().GetConfig() as XmlGameUserConfig;
			if (q == null)
			{
				Logger.A("corrupt user config");
				return;
			}
			TrackId = q.TrackName;
			// Weather NONE is changed to DEFAULT, and StartPosition stays -1 unless the race type
			// is TOURNAMENT or PRIVATETOURNAMENT, in which case it takes the config's tournament
			// id.
			Position = SceneState.aM<AppSettings>().GetTrackId(TrackId);
			Weather = (Weather)q.Weather;
			if (Weather == Weather.NONE)
			{
				Weather = Weather.DEFAULT;
			}
			base.SetRaceType((RaceType)q.RaceType);
			RaceGameMode = q.GameMode;
			LevelName = q.LevelName;
			XmlGameEdition r = (XmlGameEdition)SceneState.aM<AppSettings>().edition;
			XmlGameTrack s = (XmlGameTrack)r.GetTrack(TrackId);
			TrackIdx = s.Idx;
			StartPosition = -1;
			if (GetNextSibling() == RaceType.TOURNAMENT || GetNextSibling() == RaceType.PRIVATETOURNAMENT)
			{
				Logger.A(LogCat.GAMEPLAY, "assigning tournament id: " + q.TournamentId);
				StartPosition = q.TournamentId;
			}
			Logger.A(LogCat.GAMEPLAY, string.Concat(new object[]
				{
					"loading track: ",
					LevelName,
					" ",
					TrackId,
					" trackIdx:",
					TrackIdx,
					" ",
					GetNextSibling(),
					" ",
					RaceGameMode,
					" TournamentId: ",
					StartPosition
				}));
			base.SetStartState(0);
			base.SetCountdownEndTime(0f);
			ApplyGhostSettings();
			string t = GetUnityTrackName();
			Logger.B(LogCat.PHYSICS, "start loading track " + t);
			DumpTree("TrackCommon");
			LoadScene2(t, false);
			DumpTree("Physic" + t);
			DumpTree(t + "Lightmaps");
			// The biker scene is loaded only when no BikerScene object exists; OnInitWorld marks
			// it DontDestroyOnLoad, so a later activation finds it and does not load it again.
			GameObject u = GameObject.Find("BikerScene");
			if (!u)
			{
				LoadScene2("Biker", true);
			}
			LoadScene2("Hud", true);
			App.States.LoadingScreen af = SceneState.aM<App.States.LoadingScreen>();
			if (!((ControlNode)af).IsActive())
			{
				((ControlNode)this).AddChild(af);
				af.IsResuming = false;
			}
			// The callbacks are queued in order: world setup first, then swatches spawned and
			// cleared again on every ShaderDatabase.
			QueuePostLoadingAction("InitWorld", new Callbacks.Callback(OnInitWorld));
			QueuePostLoadingAction("CookShadersEnable", new Callbacks.Callback(SpawnShaderSwatches));
			QueuePostLoadingAction("CookShadersDisable", new Callbacks.Callback(ClearShaderSwatches));
			// The last RaceWorld argument is true on any build target other than iPhone and
			// Android.
			bool ag = (Logger.C() != MagicBuildTarget.iPhone && Logger.C() != MagicBuildTarget.Android);
			SetWorld(new RaceWorld(LevelName, TrackId, RaceGameMode, TrackIdx, ag));
			// A duel keeps the opponent's ghost and starts on the duel screen, whose countdown
			// runs for the race time limit.
			if (IsDuel())
			{
				StartCountdown(GetStartState(), PreUpdate());
				ak<App.Achievements.DuelStartScreen>();
				return;
			}
			ak<RaceStartMenu>();
		}

		public override void OnPauseChanged(bool q)
		{
			base.OnPauseChanged(q);
			if (!q)
			{
				return;
			}
			// The call acts only when pausing. It takes a snapshot with ToArray and stops every
			// biker camera's sounds and then the ambient sound.
			BikerController[] r = GetWorld().Bikers.ToArray();
			foreach (BikerController biker in r)
			{
				if (biker.GetRiderCamera() != null)
				{
					biker.GetRiderCamera().StopAllSounds();
				}
			}
			if (GetWorld().AmbientSound != null)
			{
				GetWorld().AmbientSound.Stop();
			}
		}

		public override void Tick()
		{
			base.Tick();
			// While a fatal error waits for the loading screen to close, each tick retries it and
			// skips the world update.
			if (fatalErrorPending)
			{
				HandleFatalError();
				return;
			}
			if (!AddSingletonChild() && GetWorld() != null && GetWorld().IsReady)
			{
				if (ResetSubstate() != null && GetWorld().IsRaceActive)
				{
					// The sampler writes into the record's Telemetry by reference, and only while
					// the race is active, before the world itself advances.
					ResetSubstate().Update(ref raceRecord.Telemetry, GetWorld().TickClock.aUW);
				}
				GetWorld().Update();
			}
			// Set by OnApplicationPause and consumed here only once a ready world exists; if no
			// world exists, the flag waits.
			if (textureDirty && GetWorld() != null && GetWorld().IsReady)
			{
				Logger.B("Dirty texture, renewing");
				GetWorld().OnIdle();
				textureDirty = false;
			}
		}

		public RewardEntry AddReward(string q, string r, string s, int t = 1)
		{
			RewardEntry u = new RewardEntry(r, s, t);
			// A new key stores the new entry. For an existing key the stored entry is reused: its
			// icon and text are overwritten and its amount is increased.
			if (!Rewards.ContainsKey(q))
			{
				Rewards.Add(q, u);
				Logger.A(LogCat.ACHIEVEMENTS, "adding new reward " + q + " with a count of " + t);
			}
			else
			{
				u = Rewards[q];
				Rewards[q].Icon = r;
				Rewards[q].Text = s;
				Rewards[q].Amount += t;
				Logger.A(LogCat.ACHIEVEMENTS, string.Concat(new object[]
					{
						"adding to reward ",
						q,
						" a count of ",
						t,
						", overall count = ",
						Rewards[q].Amount
					}));
			}
			// For "coins" the text is rebuilt from the total amount; for example, two calls with
			// counts 5 and 3 give an amount of 8, formatted by HealthEconomy and followed by the
			// translated "Coins".
			if (q == "coins")
			{
				u.Text = SceneState.aM<HealthEconomy>().FormatCurrency(u.Amount, false) + " " + StringTable.Translate("Coins");
			}
			return u;
		}

		public virtual ControlSamplerBase CreateDefaultScene()
		{
			return null;
		}

		protected void ResetWorld()
		{
			if (GetWorld() != null)
			{
				// The sampler is cleared even when there is no world, so it never outlives the
				// world it drove.
				GetWorld().RestartWorld();
				SetWorld(null);
			}
			SetControlSampler(null);
		}

		public void HandleFatalError()
		{
			App.States.LoadingScreen q = SceneState.aM<App.States.LoadingScreen>();
			// When no loading screen is active, the error is handled at once; otherwise the flag
			// is set so that Tick calls this again.
			if (!((ControlNode)q).IsActive())
			{
				fatalErrorPending = false;
				Logger.a("FatalError, returning to MainMenu", null);
				SceneState.aM<CleanupScreen>().ReleaseResources();
				return;
			}
			fatalErrorPending = true;
		}

		public void FixedUpdate()
		{
		}

		public virtual int GetLapLimit()
		{
			if (SceneState.aM<AdMobPluginManager>().aH())
			{
				return 5;
			}
			return 5;
		}

		protected virtual void ApplyGhostSettings()
		{
			XmlGameUserConfig q = (XmlGameUserConfig)SceneState.aM<UserConfigStore>().GetConfig();
			ShowGhost = q.ShowGhost;
			if (GetNextSibling() != RaceType.TRACK_EDIT && !q.MultiGhost)
			{
				GhostParam = q.GhostParam;
				// If Logger.A returns false for the stored mode string, GhostMode falls back to
				// NEXT; track editing and multi-ghost configs leave both ghost fields unchanged.
				if (!Logger.A<Ghost.GhostModes>(q.GhostMode, ref GhostMode))
				{
					GhostMode = Ghost.GhostModes.NEXT;
				}
			}
		}

		public void RefreshGhosts(bool q)
		{
			for (int r = 0; r < ghostManager.activeEntries.Count; r++)
			{
				// Entries with an empty serialized record, or whose record fails to load, are
				// skipped. The rest get a world ghost biker only when q is true, and otherwise
				// they are registered with index -1.
				string s = ghostManager.activeEntries[r].ajg;
				if (!string.IsNullOrEmpty(s))
				{
					RaceRecord t;
					RaceRecord.TryLoad(s, out t);
					if (t != null)
					{
						int u = -1;
						if (q)
						{
							u = GetWorld().AddBiker(t, true);
						}
						ghostManager.AddSkier(ghostManager.activeEntries[r], u, false);
					}
				}
			}
		}

		public void OnApplicationPause()
		{
			if (!((ControlNode)this).IsActive())
			{
				return;
			}
			textureDirty = true;
		}

		public void ReinitWorld()
		{
			GetWorld().ApplyPlacement(GetStartState(), CreateScriptProxy());
			GetWorld().RebindGhosts();
		}

		public void SetStartState(QualifyingEntry.RaceSetupInfo q)
		{
			ghostManager.SetLeaderRank(q);
			setupInfo = q;
		}

		public void SetBikerSetup(RaceRecord q, QualifyingEntry.RaceSetupInfo r)
		{
			raceRecord = q;
			setupInfo = r;
		}

		public static string AddChildStateAt(int q)
		{
			// The sign is captured before the value is passed through MathUtil.A, and the minutes
			// part appears only when it is positive.
			string r = q < 0 ? "-" : "+";
			q = (int)MathUtil.A((float)q);
			float s = (float)q / 1000f;
			int t = (int)(s / 60f);
			s -= t * 60;
			if (t > 0)
			{
				return string.Concat(new object[]
					{
						r,
						t,
						":",
						s.ToString("00.000")
					});
			}
			return r + s.ToString("0.000");
		}

		public static string FormatTime(int q)
		{
			// The value is read as thousandths of a second; for example, 83456 gives r = 83.456
			// and s = 1, which leaves 23.456 and produces "1:23.456".
			float r = (float)q / 1000f;
			int s = (int)(r / 60f);
			r -= s * 60;
			return string.Concat(new object[]
				{
					s,
					":",
					r.ToString("00.000")
				});
		}

		public string SetStartState(int q)
		{
			string r = string.Empty;
			if (RaceGameMode == GameMode.MINIMODE_TIMEATTACK)
			{
				// In time-attack mode the value is shown as a distance, for example 1234 → "1.23
				// m"; in any other mode it uses FormatTime.
				r = ((float)q / 1000f).ToString("0.00") + " m";
			}
			else
			{
				r = FormatTime(q);
			}
			return r;
		}

		public static string GetChildAt(int q)
		{
			float r = (float)q * 0.001f;
			int s = (int)(r / 60f);
			r -= s * 60;
			// The seconds are truncated, not rounded, to tenths; for example, 83456 gives 23.456 →
			// 23.4 and produces "1:23.4".
			r = (int)(r * 10f) * 0.1f;
			return string.Concat(new object[]
				{
					s,
					":",
					r.ToString("00.0")
				});
		}

		public void GetDepth()
		{
			if (raceRecord == null)
			{
				return;
			}
			// The record is refreshed with the profile's current location and appearance and then
			// pushed to the focused biker, but only when the world is ready.
			int q = SceneState.aM<ProfileStore>().GetCurrentProfile().Player.Location;
			raceRecord.Track.Version = q;
			RiderAppearance r = new RiderAppearance(SceneState.aM<ProfileStore>().GetCurrentProfile().Settings);
			raceRecord.Physics = r;
			if (GetWorld() != null && GetWorld().IsReady)
			{
				if (GetWorld().FocusBiker != null)
				{
					GetWorld().FocusBiker.RefreshRaceData(raceRecord);
				}
				GetWorld().OnIdle();
			}
		}

		private void CreateShadowBlobs(GameObject q)
		{
			GameObject r = new GameObject("ShadowBlobs (DecalMesh)");
			r.transform.parent = q.transform;
			DecalMesh s = r.AddComponent<DecalMesh>();
			s.MaxVertexCount = 40;
			s.MaxTriangles = 20;
		}

		private void CreateSkidmarks(GameObject q)
		{
			GameObject r = new GameObject("Skidmarks (DecalMesh)");
			r.transform.parent = q.transform;
			DecalMesh s = r.AddComponent<DecalMesh>();
			s.MaxVertexCount = 1000;
			s.MaxTriangles = 1000;
		}

		private bool ClearShaderSwatches()
		{
			// Both swatch callbacks return true even when no ShaderDatabase is found, so the
			// queued step never reports failure.
			ShaderDatabase[] q = UnityEngine.Object.FindObjectsOfType(typeof(ShaderDatabase)) as ShaderDatabase[];
			if (q == null || q.Length == 0)
			{
				return true;
			}
			ShaderDatabase[] array = q;
			foreach (ShaderDatabase r in array)
			{
				r.ClearSwatches();
			}
			return true;
		}

		private bool SpawnShaderSwatches()
		{
			ShaderDatabase[] q = UnityEngine.Object.FindObjectsOfType(typeof(ShaderDatabase)) as ShaderDatabase[];
			if (q == null || q.Length == 0)
			{
				return true;
			}
			ShaderDatabase[] array = q;
			foreach (ShaderDatabase r in array)
			{
				r.SpawnSwatches();
			}
			return true;
		}

		private string GetUnityTrackName()
		{
			XmlGameEdition q = (XmlGameEdition)SceneState.aM<AppSettings>().edition;
			XmlGameTrack r = (XmlGameTrack)q.GetTrack(TrackId);
			// The edition's UnityTrack name takes precedence, and LevelName is used only when
			// UnityTrack is empty.
			if (!string.IsNullOrEmpty(r.UnityTrack))
			{
				return r.UnityTrack;
			}
			return LevelName;
		}

		private void DetectQuality()
		{
			Quality = GameQuality.NORMAL;
			lowQualityMode = false;
			int q = -1;
			int r = -1;
			XmlGameQuality s = global::i.iC.aPn as XmlGameQuality;
			if (s != null)
			{
				Quality = (GameQuality)s.Level;
				q = s.FpsLimit;
				r = s.UseLowMaterial;
			}
			Logger.B(LogCat.PHYSICS, "HW: quality=" + Quality);
			Logger.B(LogCat.PHYSICS, "HW: fpsLimit=" + q);
			Logger.B(LogCat.PHYSICS, "HW: useLowMaterial=" + r);
			// LOW_GPU_CPU and LOW_GPU come before NORMAL, so both turn on low quality mode; a
			// UseLowMaterial of 0 or 1 then overrides that choice either way, for example LOW_GPU
			// with 0 ends with lowQualityMode false.
			if (Quality <= GameQuality.LOW_GPU)
			{
				lowQualityMode = true;
			}
			if (r > -1)
			{
				lowQualityMode = (r == 1);
			}
		}

		/// <summary>
		/// Switches the audio listener under the named scene object on or off; returns it, or null
		/// when the object or its listener is missing.
		/// </summary>
		private static AudioListener EnableAudioListener(string q, bool r)
		{
			GameObject s = GameObject.Find(q);
			if (s == null)
			{
				return null;
			}
			AudioListener t = s.GetComponentInChildren<AudioListener>();
			if (t != null)
			{
				t.enabled = r;
			}
			return t;
		}

		private bool OnInitWorld()
		{
			// The menu's listener is switched off before the world's listener is switched on; a
			// missing world listener is only logged and does not stop setup.
			EnableAudioListener("Menu", false);
			AudioListener q = EnableAudioListener("World", true);
			if (q == null)
			{
				Logger.a("EnableAudioListener: listener not found in World.", null);
			}
			GameObject r = GameObject.Find("/World");
			if (r == null)
			{
				Logger.a("world root is missing", null);
				return false;
			}
			// A World root that has a parent fails the step, and OnInitWorld returns false.
			if (r.transform.parent != null)
			{
				Logger.a("World node is not root. Maybe there are 2 or more nodes named World! Please check the scene.", null);
				return false;
			}
			GameObject s = GameObject.Find("BikerScene");
			if (s != null)
			{
				UnityEngine.Object.DontDestroyOnLoad(s);
			}

            SceneState.aM<RaceHud>().Initialize();
			ApplyLowEndSettings(r);
			GetWorld().IsDebugMode = true;
			GetWorld().InitWorld(r);
			CreateShadowBlobs(r);
			CreateSkidmarks(r);
			string t = GetUnityTrackName();
			ResourceLoader u = SceneState.aM<ResourceLoader>();
			if (u != null)
			{
				// These are the same three names that OnActivate passes to DumpTree, now passed to
				// u.H after the world has been built.
				u.H("Physic" + t);
				u.H(t + "Lightmaps");
				u.H("TrackCommon");
			}
			else
			{
				Logger.a("Could not get AssetBundleManager");
			}
			ResourceLoader.Z();
			GC.Collect();
			Resources.UnloadUnusedAssets();
			return true;
		}

		private void ApplyLowEndSettings(GameObject q)
		{
			// Only LOW_GPU_CPU and LOW_GPU set both camera far clip planes to 1000 and destroy
			// every object tagged DisableOnLowEndGPU.
			if (Quality <= GameQuality.LOW_GPU)
			{
				Transform r = q.transform.Find("Camera");
				Transform s = r.Find("CameraInternal");
				if (s != null)
				{
					s.gameObject.GetComponent<Camera>().farClipPlane = 1000f;
					Transform t = s.FindChild("TransparencyCamera");
					if (t != null)
					{
						t.gameObject.GetComponent<Camera>().farClipPlane = 1000f;
					}
				}
				GameObject[] u = GameObject.FindGameObjectsWithTag("DisableOnLowEndGPU");
				if (u != null)
				{
					GameObject[] array = u;
					foreach (GameObject af in array)
					{
						UnityEngine.Object.Destroy(af);
					}
				}
			}
		}

		private void ReturnToGameMenu()
		{
			// This is the continuation StartRace stores: it switches to the game menu and attaches
			// an immediate-load loading screen.
			ChangeToState((SceneState)SceneState.aM<ModeGameMenu>());
			App.States.LoadingScreen q = SceneState.aM<App.States.LoadingScreen>();
			q.ImmediateLoad = true;
			((ControlNode)this).AddChild(q);
			q.IsResuming = false;
		}
	}
}
