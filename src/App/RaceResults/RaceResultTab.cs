/*
 * Builds the race result panel. On activation, and again on a locale change, it reads the user
 * config, race manager and edition, works out which of the track's two stars the last run earned,
 * and records and announces any new ones. It then fills the star, record and result controls. A
 * star award can also announce a newly unlocked level and adds entries to the race manager's
 * rewards. The Next button moves to the following track, moving into the next unlocked level or
 * restarting on the very last track. The Share button builds a Facebook message, posting at once
 * for new stars or after a screenshot coroutine for a new record.
 */
namespace App.RaceResults
{
	using Ads;
	using App.Achievements;
	using App.Gameplay;
	using App.Hud;
	using App.States;
	using App2;
	using Core;
	using Magic.Gui.Unity.Controls;
	using Startup;
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;
	using UnityEngine;

	public class RaceResultTab : SceneState
	{
		public Magic.Gui.Unity.Controls.Canvas CanvasRoot;
		/// <summary>
		/// Public flag that shows the highscore image and selects the new-record share text;
		/// OnDeactivate clears it, so it has to be set again for each result.
		/// </summary>
		public bool IsNewRecord;
		/// <summary>
		/// Two slots indexed by a star's Order minus one; a null slot means that star was not
		/// earned in this run. CountEarnedStars fills it and UpdateLayout reads it.
		/// </summary>
		private List<XmlStar> earnedStars;
		private XmlGameUserConfig userConfig;
		private XmlGameEdition gameEdition;
		private Magic.Gui.Unity.Controls.Image imageHighscore;
		private Magic.Gui.Unity.Controls.Image imageStar1;
		private Magic.Gui.Unity.Controls.Image imageStar2;
		private Magic.Gui.Unity.Controls.Label labelStar1;
		private Magic.Gui.Unity.Controls.Label labelStar2;
		/// <summary>
		/// Stars gained beyond those already stored for this track, used in the popup, reward and
		/// share texts.
		/// </summary>
		private int newStarCount;
		private RaceManager raceManager;
		/// <summary>
		/// Handed from the CaptureScreenshot coroutine to PostScreenshot.
		/// </summary>
		private FbPluginManager.ScreenShotData screenShotData;
		/// <summary>
		/// Star total captured before new stars are recorded, so CheckLevelUnlock can tell which
		/// unlock thresholds lie between it and the current total.
		/// </summary>
		private int previousStars;
		private Magic.Gui.Unity.Controls.Text textResult;

		public override void OnDeactivate()
		{
			this.IsNewRecord = false;
			base.OnDeactivate();
		}

		public override void OnActivate()
		{
			base.OnActivate();
			this.userConfig = (XmlGameUserConfig)TickGuarded<UserConfigStore>().GetConfig();
			this.raceManager = TickGuarded<RaceManager>();
			this.gameEdition = (XmlGameEdition)TickGuarded<AppSettings>().edition;
			// All three references are read by UpdateLayout, so they must be assigned before it
			// runs.
			this.UpdateLayout();
		}

		public override void OnEvent(object message, ref bool handled)
		{
			base.OnEvent(message, ref handled);
			// A locale change rebuilds the layout so every translated text is produced again.
			if (message is App2.Locale.LocaleTag)
			{
				this.UpdateLayout();
			}
		}

		private int CountEarnedStars()
		{
			// The run's checkpoint total is the value compared with each star target.
			RaceRecord record = TickGuarded<RaceManager>().GetWorld().ng.B();
			int result = record.GetCheckpointTotal();
			XmlGameEdition xmlGameEdition = (XmlGameEdition)TickGuarded<AppSettings>().edition;
			// The track is matched by name, ignoring case, among the configured level's tracks;
			// when none matches, both slots stay null and the count is 0.
			List<XmlGameTrack> tracks = xmlGameEdition.GetTracks(this.userConfig.LevelName);
			XmlGameTrack track = tracks.Find(new System.Predicate<XmlGameTrack>(this.MatchesConfigTrack));
			// Reset on every call so stars from an earlier evaluation don't carry over.
			this.earnedStars = new List<XmlStar>
			{
				null,
				null
			};
			if (track != null)
			{
				foreach (XmlStar current in track.Stars)
				{
					if (this.IsStarReached(result, current.Value) && current != null)
					{
						// A star's Order picks its slot, so only Orders 1 and 2 fit; a second star
						// with the same Order overwrites the first.
						this.earnedStars[current.Order - 1] = current;
					}
				}
			}
			// Counting filled slots gives 0 to 2; for example, reaching only the second star gives
			// 1.
			int count = 0;
			foreach (XmlStar star in this.earnedStars)
			{
				count += (star != null) ? 1 : 0;
			}
			return count;
		}

		private void PostScreenshot()
		{
			// The handler takes the screenshot from its own property, so it is assigned before
			// PreUpdate.
			TickGuarded<FacebookPostHandler>().Screenshot = this.screenShotData;
			this.PreUpdate<FacebookPostHandler>();
		}

		private void AwardNewStars()
		{
			// Read before RecordLevelStars so CheckLevelUnlock compares against the total from
			// before this award.
			this.previousStars = TickGuarded<HealthEconomy>().CurrentStars;
			int storedStars = TickGuarded<HealthEconomy>().GetLevelTrackStars(this.userConfig.LevelName, this.userConfig.TrackName);
			int earned = this.CountEarnedStars();
			// Only a run that beats the stored star count awards anything. Example: stored 1 and
			// earned 2 gives newStarCount 1 and the singular texts; stored 2 and earned 2 does
			// nothing.
			if (earned > 0 && earned > storedStars)
			{
				this.newStarCount = earned - storedStars;
				// Counts the earned stars whose Value is -1, passed to the economy alongside the
				// new-star count.
				int collectedStars = this.earnedStars.FindAll((XmlStar star) => star != null && star.Value == -1).Count;
				TickGuarded<HealthEconomy>().RecordLevelStars(this.newStarCount, collectedStars, this.userConfig.LevelName, this.userConfig.TrackName);
				ControlNode.RaiseRootEvent(new StarsEarnedEvent
				{
					NewStars = this.newStarCount,
					Stars = this.earnedStars,
					TrackName = this.userConfig.TrackName,
					LevelName = this.userConfig.LevelName
				}, true);
				StateNotificationPopup.NotificationItem item = new StateNotificationPopup.NotificationItem();
				// Title, description and icon use the plural keys when more than one star is new,
				// and %s% is replaced with that count.
				item.Title = StringTable.Translate((this.newStarCount > 1) ? "StateNotificationPopup.LabelTitle.NewStars" : "StateNotificationPopup.LabelTitle.NewStar");
				item.Title = item.Title.Replace("%s%", string.Empty + this.newStarCount);
				item.Description = StringTable.Translate((this.newStarCount > 1) ? "StateNotificationPopup.TextDesc.NewStars" : "StateNotificationPopup.TextDesc.NewStar");
				item.Description = item.Description.Replace("%s%", string.Empty + this.newStarCount);
				item.IconPath = StringTable.Translate((this.newStarCount > 1) ? "StateNotificationPopup.IconPath.NewStars" : "StateNotificationPopup.IconPath.NewStar");
				TickGuarded<StateNotificationPopup>().Enqueue(item);
				// Example: 1 stored plus 1 new with a track maximum of 3 gives the reward text
				// "2/3 Stars".
				int totalStars = storedStars + this.newStarCount;
				int maxStarsForTrack = XmlGameTrack.GetMaxStarsForTrack(this.userConfig.TrackName);
				string expression = totalStars + "/" + maxStarsForTrack + " " + StringTable.Translate("Stars");
				// The "newstar" key is also what ShareResult checks to choose the star message.
				this.raceManager.AddReward("newstar", item.IconPath, expression, 1);
				this.CheckLevelUnlock();
			}
		}

		private void CheckLevelUnlock()
		{
			int currentStars = TickGuarded<HealthEconomy>().CurrentStars;
			List<XmlGameLevel> levels = this.gameEdition.GetLevels();
			// Picks the first level whose positive unlock threshold lies above the earlier star
			// total and at or below the current one. Example: previous 4 and current 6 picks a
			// level needing 5, but not one needing 4, which was already reached before.
			XmlGameLevel xmlGameLevel = 
				(from q in levels.FindAll((XmlGameLevel level) => level.StarsForUnlock > 0 && level.StarsForUnlock > this.previousStars && level.StarsForUnlock <= currentStars)
				 select q).FirstOrDefault<XmlGameLevel>();
			// A level the economy already holds as an item is not announced again.
			if (xmlGameLevel != null && !TickGuarded<HealthEconomy>().HasItem(xmlGameLevel.Name))
			{
				StateNotificationPopup.NotificationItem item = new StateNotificationPopup.NotificationItem();
				item.Title = StringTable.Translate("StateNotificationPopup.LabelTitle.NewLevel");
				item.Description = StringTable.Translate("StateNotificationPopup.TextDesc.NewLevel");
				item.Description = item.Description.Replace("%t%", StringTable.Translate(xmlGameLevel.Name));
				item.IconPath = StringTable.Translate("StateNotificationPopup.IconPath.NewLevel");
				TickGuarded<StateNotificationPopup>().Enqueue(item);
				// Reward text is the translated word plus the level's Order, for instance "Level
				// 3".
				string parameters = StringTable.Translate("Level") + " " + xmlGameLevel.Order;
				this.raceManager.AddReward("newlevel", item.IconPath, parameters, 1);
				ControlNode.RaiseRootEvent(new LevelAward
				{
					Level = xmlGameLevel
				}, true);
			}
		}

		/// <summary>
		/// Outputs the track after the current one in the same level. After the level's last track
		/// it moves to the first track of the level with the next Order, but only when that level
		/// is unlocked by stars, held as an item, or the debug flag is set. Both outputs are null
		/// when no such track exists.
		/// </summary>
		private void FindNextTrack(out XmlGameLevel level, out XmlLevelTrack track)
		{
			XmlGameEdition xmlGameEdition = (XmlGameEdition)TickGuarded<AppSettings>().edition;
			RaceManager manager = TickGuarded<RaceManager>();
			level = xmlGameEdition.GetLevel(manager.LevelName);
			int trackIndex = level.Tracks.FindIndex((XmlLevelTrack levelTrack) => levelTrack.Name.Equals(manager.TrackId));
			// If the current track name is not found, FindIndex gives -1 and the first track of
			// the level is chosen.
			if (trackIndex < level.Tracks.Count - 1)
			{
				trackIndex = trackIndex + 1;
				track = level.Tracks[trackIndex];
				return;
			}
			int nextOrder = level.Order + 1;
			level = xmlGameEdition.GetLevels().Find((XmlGameLevel nextLevel) => nextLevel.Order == nextOrder);
			if (level != null)
			{
				int currentStars = TickGuarded<HealthEconomy>().CurrentStars;
				bool unlocked = currentStars >= level.StarsForUnlock || TickGuarded<HealthEconomy>().HasItem(level.Name) || Core.Logger.A(DebugFlags.aas);
				if (unlocked && level.Tracks.Count > 0)
				{
					track = level.Tracks[0];
					return;
				}
			}
			level = null;
			track = null;
		}

		/// <summary>
		/// True only when FindNextTrack produced both a level and a track.
		/// </summary>
		private bool HasNextTrack()
		{
			XmlGameLevel xmlGameLevel;
			XmlLevelTrack xmlLevelTrack;
			this.FindNextTrack(out xmlGameLevel, out xmlLevelTrack);
			return xmlGameLevel != null && xmlLevelTrack != null;
		}

		/// <summary>
		/// True when the current level has the highest Order in the edition and the current track
		/// is its last entry.
		/// </summary>
		private bool IsLastTrack()
		{
			XmlGameLevel level = this.gameEdition.GetLevel(this.raceManager.LevelName);
			int maxOrder = 0;
			foreach (XmlGameLevel current in this.gameEdition.GetLevels())
			{
				if (current.Order > maxOrder)
				{
					maxOrder = current.Order;
				}
			}
			int trackIndex = level.Tracks.FindIndex((XmlLevelTrack levelTrack) => levelTrack.Name.Equals(this.raceManager.TrackId));
			return level.Order == maxOrder && trackIndex == level.Tracks.Count - 1;
		}

		private void GoToNextTrack()
		{
			// On the final track, Next restarts the same race instead of searching onward; with no
			// next track and not the last one, nothing happens.
			if (this.IsLastTrack())
			{
				this.raceManager.StartRace();
				return;
			}
			XmlGameLevel xmlGameLevel;
			XmlLevelTrack xmlLevelTrack;
			this.FindNextTrack(out xmlGameLevel, out xmlLevelTrack);
			if (xmlLevelTrack != null && xmlGameLevel != null)
			{
				this.raceManager.StartTrackAndLoad(xmlGameLevel, xmlLevelTrack);
			}
		}

		/// <summary>
		/// In time-attack mode the value is divided by 1000, shown with two decimals and followed
		/// by the translated Meter word, so 12340 gives "12.34 Meter". Every other mode divides by
		/// 1000 and formats the result with FormatTime.
		/// </summary>
		private string FormatResult(int value)
		{
			string text = string.Empty;
			if (this.raceManager.RaceGameMode == Magic.Game.Common.User.GameMode.MINIMODE_TIMEATTACK)
			{
				text = ((float)value / 1000f).ToString("0.00");
				text = text + " " + StringTable.Translate("Meter");
			}
			else
			{
				text = this.FormatTime((float)value / 1000f);
			}
			return text;
		}

		private void ShareResult()
		{
			// Sharing only does anything for a Facebook profile.
			bool isFacebookUser = TickGuarded<ProfileStore>().GetCurrentProfile().Player.SocialNetworkType == (int)Magic.Game.Common.Profile.SocialNetworkType.FACEBOOK;
			if (isFacebookUser)
			{
				FacebookPostHandler postHandler = TickGuarded<FacebookPostHandler>();
				postHandler.StartMessage = null;
				XmlGameLevel level = this.gameEdition.GetLevel(this.raceManager.LevelName);
				int trackIndex = level.Tracks.FindIndex(new System.Predicate<XmlLevelTrack>(this.MatchesRaceTrack));
				// Builds "Order-position", so the third track of level 2 gives "2-3".
				string trackNumber = string.Concat(new object[]
				{
					level.Order,
					"-",
					trackIndex + 1
				});
				string levelText = StringTable.Translate(level.Name) + " " + trackNumber;
				// A new star takes precedence over a new record. The star post goes out at once
				// without a screenshot, while the record post is sent by CaptureScreenshot once it
				// finishes. With neither, nothing is posted.
				if (this.raceManager.Rewards.ContainsKey("newstar"))
				{
					postHandler.MessageTemplate = StringTable.Translate("StateGameRaceResult.TextShare.NewStar");
					postHandler.MessageTemplate = postHandler.MessageTemplate.Replace("%n%", string.Empty + this.newStarCount);
					postHandler.MessageTemplate = postHandler.MessageTemplate.Replace("%level%", levelText);
					TickGuarded<FacebookPostHandler>().Screenshot = null;
					this.PreUpdate<FacebookPostHandler>();
				}
				else if (this.IsNewRecord)
				{
					postHandler.MessageTemplate = StringTable.Translate("StateGameRaceResult.TextShare.NewRecord");
					postHandler.MessageTemplate = postHandler.MessageTemplate.Replace("%v%", this.FormatResult((int)this.raceManager.GetWorld().ng.B().CheckpointTotal));
					postHandler.MessageTemplate = postHandler.MessageTemplate.Replace("%level%", levelText);
					base.StartCoroutine(this.CaptureScreenshot());
				}
			}
		}

		/// <summary>
		/// Returns the translated text for the star's target kind, or the formatted target for a
		/// time target; any other kind yields an empty string.
		/// </summary>
		private string GetStarTargetText(int order)
		{
			string result = string.Empty;
			int target;
			XmlGameTrack.StarTarget starTarget = XmlGameTrack.GetStarTarget(this.userConfig.TrackName, order, out target);
			switch (starTarget)
			{
			case XmlGameTrack.StarTarget.REACH_FINISH:
				result = StringTable.Translate("StateGameRaceResult.ReachFinish");
				break;
			case XmlGameTrack.StarTarget.COLLECT_STAR:
				result = StringTable.Translate("StateGameRaceResult.CollectStar");
				break;
			case XmlGameTrack.StarTarget.REACH_TIME:
				result = this.FormatResult(target);
				break;
			}
			return result;
		}

		private IEnumerator CaptureScreenshot()
		{
			// Waiting for the end of the frame lets ReadPixels copy the fully rendered screen.
			yield return new WaitForEndOfFrame();
			int width = Screen.width;
			int height = Screen.height;
			Texture2D texture = new Texture2D(width, height, TextureFormat.RGB24, false);
			texture.ReadPixels(new Rect(0f, 0f, (float)width, (float)height), 0, 0);
			texture.Apply();
			byte[] pngBytes = texture.EncodeToPNG();
			// The file name varies with the game time at capture.
			string fileName = "TourChallenge_" + Time.time + ".png";
			this.screenShotData = new FbPluginManager.ScreenShotData();
			this.screenShotData.ImageBytes = pngBytes;
			this.screenShotData.FileName = fileName;
			this.PostScreenshot();
		}

		/// <summary>
		/// A target of 0 is always met, and -1 defers to the game mode's IsPaused result. Otherwise
		/// score modes need the value at or above the target and other modes at or below it. For
		/// example, target 60000 with value 58000 is met in a non-score mode but not in a score
		/// mode.
		/// </summary>
		private bool IsStarReached(int value, int target)
		{
			GameModeBase gameMode = this.raceManager.GetWorld().ni.G();
			if (target == 0)
			{
				return true;
			}
			if (target == -1)
			{
				return gameMode.IsPaused();
			}
			if (gameMode.GetScoreKind() == global::App.Achievements.GameModeBase.ModeKind.Score)
			{
				return value >= target;
			}
			return value <= target;
		}

		/// <summary>
		/// Example: 75.5 gives 1 minute with 15.5 left, formatted as "1:15.500"; minutes are not
		/// padded.
		/// </summary>
		private string FormatTime(float seconds)
		{
			int minutes = (int)(seconds / 60f);
			seconds -= (float)(minutes * 60);
			return string.Concat(new object[]
			{
				minutes,
				":",
				seconds.ToString("00.000")
			});
		}

		private void UpdateLayout()
		{
			// The share canvas is optional; when present, it is shown only if the edition enables
			// Facebook.
			Magic.Gui.Unity.Controls.Canvas canvas = this.CanvasRoot.GetControlById<Magic.Gui.Unity.Controls.Canvas>("CanvasShare");
			if (canvas != null)
			{
				Button controlById = this.CanvasRoot.GetControlById<Button>("ButtonShare");
				canvas.aRf = this.gameEdition.IsFacebookEnabled();
				controlById.aQm = delegate(Button button)
				{
					this.ShareResult();
				};
			}
			// The price label is filled only when the item costs more than 0.
			int price = TickGuarded<HealthEconomy>().GetItemCreditsById("gfp");
			if (price > 0)
			{
				Label controlById2 = this.CanvasRoot.GetControlById<Label>("LabelPrice");
				if (controlById2 != null)
				{
					controlById2.A(TickGuarded<HealthEconomy>().FormatCurrency(price, true));
				}
			}
			Button controlById3 = this.CanvasRoot.GetControlById<Button>("ButtonNext");
			Magic.Gui.Unity.Controls.Canvas canvas2 = this.CanvasRoot.GetControlById<Magic.Gui.Unity.Controls.Canvas>("CanvasNext");
			controlById3.aQm = delegate(Button button)
			{
				this.GoToNextTrack();
			};
			// Next is visible whenever there is a following track or this is the last track, where
			// it restarts the race.
			canvas2.aRf = (this.HasNextTrack() || this.IsLastTrack());
			this.imageHighscore = this.CanvasRoot.GetControlById<Magic.Gui.Unity.Controls.Image>("ImageHighscore");
			this.imageStar1 = this.CanvasRoot.GetControlById<Magic.Gui.Unity.Controls.Image>("ImageStar1");
			this.imageStar2 = this.CanvasRoot.GetControlById<Magic.Gui.Unity.Controls.Image>("ImageStar2");
			this.textResult = this.CanvasRoot.GetControlById<Magic.Gui.Unity.Controls.Text>("TextResult");
			this.labelStar1 = this.CanvasRoot.GetControlById<Label>("LabelStar1");
			this.labelStar2 = this.CanvasRoot.GetControlById<Label>("LabelStar2");
			// Must run before the star images are set, because it fills earnedStars.
			this.AwardNewStars();
			this.imageHighscore.aRf = this.IsNewRecord;
			this.imageStar1.aRf = (this.earnedStars[0] != null);
			this.imageStar2.aRf = (this.earnedStars[1] != null);
			this.textResult.A(this.FormatResult((int)this.raceManager.GetWorld().ng.B().CheckpointTotal));
			this.labelStar1.A(this.GetStarTargetText(1));
			this.labelStar2.A(this.GetStarTargetText(2));
		}

		private bool MatchesConfigTrack(XmlGameTrack track)
		{
			// Case-insensitive under the current culture, while MatchesRaceTrack compares names
			// exactly.
			return track.Name.Equals(this.userConfig.TrackName, System.StringComparison.CurrentCultureIgnoreCase);
		}

		private bool MatchesRaceTrack(XmlLevelTrack track)
		{
			return track.Name.Equals(this.raceManager.TrackId);
		}

		/// <summary>
		/// Raised as a root event when a star award reaches a level's unlock threshold.
		/// </summary>
		public class LevelAward
		{
			public XmlGameLevel Level;
		}

		/// <summary>
		/// Raised as a root event with the new-star count and both star slots after the stars are
		/// recorded.
		/// </summary>
		public class StarsEarnedEvent
		{
			public string LevelName;
			public int NewStars;
			public List<XmlStar> Stars;
			public string TrackName;
		}
	}
}
