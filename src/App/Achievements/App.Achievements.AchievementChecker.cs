/*
 * Awards achievements by reacting to game events and screen changes. OnActivate caches the race
 * manager, the achievement manager and the XML edition, and works out three totals from the
 * edition: the sum of each level's maximum stars, the highest level Order, and the number of
 * treasure stars. OnEvent sends star, level-award, inventory and transaction events to the Check
 * methods. Each check either tests a condition once or adds progress in the achievement manager
 * and triggers the achievement when a threshold is reached. OnChildSwapped and Tick handle
 * StableRuns (id 47): a result screen adds one run, while a disqualification or a running race
 * with laps clears the progress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core;
using Startup;
using Ads;
using App2;
using App.Gameplay;
using App.Hud;
using App.RaceResults;
using H;

namespace App.Achievements {
	public class AchievementChecker : SceneState
	{
		public BikerController GetTracker()
		{
			return this.tracker;
		}

		public void SetTracker(BikerController value)
		{
			this.tracker = value;
		}

		public override void OnActivate()
		{
			base.OnActivate();
			// OnChildSwapped reads this field, so it relies on OnActivate having run first.
			this.m_Session = SceneState.Get<RaceManager>();
			// When CreateScriptProxy returns true the checker removes itself from the scene;
			// OnChildSwapped repeats the same test.
			if (this.m_Session.CreateScriptProxy())
			{
				Logger.Log(LogCat.ACHIEVEMENTS, "removing checker because of replay");
				this.RemoveSelf();
			}
			this.achievementManager = SceneState.Get<AchievementManager>();
			this.edition = (SceneState.Get<AppSettings>().edition as XmlGameEdition);
			List<XmlGameLevel> levels = this.edition.GetLevels();
			this.totalStars = 0;
			foreach (XmlGameLevel xmlGameLevel in levels)
			{
				// totalStars is the sum of every level's maximum; for example, three levels with
				// 15 stars each give 45, which CheckAllStars compares with the player's current
				// stars.
				int maxStarsForLevel = XmlGameTrack.GetMaxStarsForLevel(xmlGameLevel.Name);
				this.totalStars += maxStarsForLevel;
			}
			// maxLevelOrder starts at 0, so it ends as the largest Order, or 0 when no level has a
			// positive Order.
			this.maxLevelOrder = 0;
			foreach (XmlGameLevel xmlGameLevel2 in this.edition.GetLevels())
			{
				if (xmlGameLevel2.Order > this.maxLevelOrder)
				{
					this.maxLevelOrder = xmlGameLevel2.Order;
				}
			}
			this.treasureStars = 0;
			foreach (XmlGameLevel xmlGameLevel3 in this.edition.GetLevels())
			{
				List<XmlGameTrack> tracks = this.edition.GetTracks(xmlGameLevel3.Name);
				foreach (XmlGameTrack xmlGameTrack in tracks)
				{
					foreach (XmlStar xmlStar in xmlGameTrack.Stars)
					{
						// A star with Value -1 counts as a treasure star. treasureStars is
						// reset above, so each activation counts afresh.
						if (xmlStar.Value == -1)
						{
							this.treasureStars++;
						}
					}
				}
			}
			Logger.Log(LogCat.ACHIEVEMENTS, "there are " + this.treasureStars + " stars to collect");
		}

		public override void OnEvent(object ed, ref bool ea)
		{
			base.OnEvent(ed, ref ea);
			if (ed is RaceResultTab.StarsEarnedEvent)
			{
				this.CheckAllStars();
				this.CheckHalfStars();
				this.CheckTreasure(ed as RaceResultTab.StarsEarnedEvent);
				this.CheckSingleStar(ed as RaceResultTab.StarsEarnedEvent);
			}
			else if (ed is RaceResultTab.LevelAward)
			{
				this.CheckLastLevel(ed as RaceResultTab.LevelAward);
				this.CheckHalfLevels(ed as RaceResultTab.LevelAward);
				this.CheckPenultimateLevel(ed as RaceResultTab.LevelAward);
			}
			else if (ed is IViewHost.InventoryEmptyEvent)
			{
				this.CheckNoOwnedItem();
				this.CheckOwnedItem();
				this.CheckArmorOwned();
			}
			else if (ed is IViewHost.InventoryChangedEvent)
			{
				this.CheckNoOwnedItem();
				this.CheckOwnedItem();
				this.CheckArmorOwned();
			}
			else if (ed is IViewHost.TransactionEvent)
			{
				// Each transaction feeds three separate counters: coins earned, coins spent and
				// health sales.
				IViewHost.TransactionEvent transaction = ed as IViewHost.TransactionEvent;
				this.CheckCoinsEarned(transaction);
				this.CheckCoinsSpent(transaction);
				this.CheckHealthSales(transaction);
			}
		}

		public override void Tick()
		{
			base.Tick();
			// StableRuns progress is cleared on any tick where the tracker exists and isn't
			// stopped, StableRuns already has progress, and the race mode reports at least one
			// lap.
			if (this.GetTracker() != null && !this.GetTracker().IsStopped && this.achievementManager != null && this.achievementManager.GetTriggeredProgress(47) > 0 && this.GetTracker().GetRaceMode().GetLapCount() > 0)
			{
				this.ResetStableAchievement();
			}
		}

		public void OnChildSwapped(ControlNode previous, ControlNode next)
		{
			if (this.m_Session.CreateScriptProxy())
			{
				Logger.Log(LogCat.ACHIEVEMENTS, "removing checker because of replay");
				this.RemoveSelf();
			}
			// A disqualification screen clears StableRuns progress and skips the result check; a
			// race result screen counts one stable run.
			if (next is DisqualifiedScreen)
			{
				this.ResetStableAchievement();
				return;
			}
			if (next is RaceResultScreen)
			{
				this.CheckStableRun();
			}
		}

		public void Reset()
		{
		}

		/// <summary>
		/// Does nothing when OnActivate hasn't yet cached the achievement manager.
		/// </summary>
		public void ResetStableAchievement()
		{
			Logger.Log(LogCat.ACHIEVEMENTS, "Reset stable10");
			if (this.achievementManager != null)
			{
				this.achievementManager.RemoveTriggeredProgress(47);
			}
		}

		private void CheckAllStars()
		{
			if (this.IsAchieved(66))
			{
				return;
			}
			if (SceneState.Get<HealthEconomy>().CurrentStars >= this.totalStars)
			{
				this.achievementManager.OnAchievementTriggered(66);
			}
		}

		/// <summary>
		/// This check and CheckLastLevel skip IsAchieved, so every matching award triggers again;
		/// for example, with maxLevelOrder 8, an award for Order 7 triggers PenultimateLevel (71).
		/// </summary>
		private void CheckPenultimateLevel(RaceResultTab.LevelAward award)
		{
			if (award.Level.Order == this.maxLevelOrder - 1)
			{
				this.achievementManager.OnAchievementTriggered(71);
			}
		}

		private void CheckCoinsEarned(IViewHost.TransactionEvent transaction)
		{
			// The whole GainAmount of each "c" gain is added to 72, and the achievement triggers
			// once the running total reaches 20000; for example, 15000 then 6000 reaches 21000 and
			// triggers on the second event.
			if (transaction.Transaction.GainType == "c" && transaction.Transaction.GainAmount > 0)
			{
				this.achievementManager.AddTriggeredProgress(72, transaction.Transaction.GainAmount);
				if (this.achievementManager.GetTriggeredProgress(72) >= 20000)
				{
					this.achievementManager.OnAchievementTriggered(72);
				}
			}
		}

		private void CheckOwnedItem()
		{
			if (this.IsAchieved(74))
			{
				return;
			}
			// Triggers OwnedItem (74) as soon as any id in HealthEconomy.BoosterIds is in the
			// inventory.
			if (HealthEconomy.BoosterIds.Any(AchievementChecker.IsItemOwned))
			{
				this.achievementManager.OnAchievementTriggered(74);
			}
		}

		private void CheckNoOwnedItem()
		{
			if (this.IsAchieved(75))
			{
				return;
			}
			// The method returns early if any booster id is missing from the inventory, so 75
			// triggers only when every booster id is owned, or when BoosterIds is empty.
			if (HealthEconomy.BoosterIds.Any(AchievementChecker.IsItemNotOwned))
			{
				return;
			}
			this.achievementManager.OnAchievementTriggered(75);
		}

		private void CheckHalfLevels(RaceResultTab.LevelAward award)
		{
			if (this.IsAchieved(68))
			{
				return;
			}
			// Rounds half of maxLevelOrder up: 7 gives 7/2+1 = 4, and 8 gives 4; an award whose
			// level Order reaches that value triggers HalfLevels (68).
			int num = (this.maxLevelOrder % 2 != 0) ? (this.maxLevelOrder / 2 + 1) : (this.maxLevelOrder / 2);
			Logger.Log(LogCat.ACHIEVEMENTS, "check if user has at least " + num + " levels unlocked");
			if (award.Level.Order >= num)
			{
				this.achievementManager.OnAchievementTriggered(68);
			}
		}

		private void CheckHalfStars()
		{
			if (this.IsAchieved(67))
			{
				return;
			}
			// Uses the same rounding up for stars: 45 total stars give 23, and 44 give 22.
			int num = (this.totalStars % 2 != 0) ? (this.totalStars / 2 + 1) : (this.totalStars / 2);
			Logger.Log(LogCat.ACHIEVEMENTS, "check if user has at least " + num + " stars");
			if (SceneState.Get<HealthEconomy>().CurrentStars >= num)
			{
				this.achievementManager.OnAchievementTriggered(67);
			}
		}

		private void CheckHealthSales(IViewHost.TransactionEvent transaction)
		{
			// Only transactions that gain "c" and cost "hp" count; each adds 1 to both 77 and 78,
			// so the fifth one triggers 77 and the tenth triggers 78.
			if (transaction.Transaction.GainType == "c" && transaction.Transaction.CostType == "hp" && transaction.Transaction.GainAmount > 0)
			{
				this.achievementManager.AddTriggeredProgress(77, 1);
				this.achievementManager.AddTriggeredProgress(78, 1);
				if (this.achievementManager.GetTriggeredProgress(77) >= 5)
				{
					this.achievementManager.OnAchievementTriggered(77);
				}
				if (this.achievementManager.GetTriggeredProgress(78) >= 10)
				{
					this.achievementManager.OnAchievementTriggered(78);
				}
			}
		}

		private void CheckCoinsSpent(IViewHost.TransactionEvent transaction)
		{
			// A "c" cost adds CostAmount to 73 unless the gain type is "store"; the total has to
			// reach 2000.
			if (transaction.Transaction.CostType == "c" && transaction.Transaction.CostAmount > 0 && transaction.Transaction.GainType != "store")
			{
				this.achievementManager.AddTriggeredProgress(73, transaction.Transaction.CostAmount);
				if (this.achievementManager.GetTriggeredProgress(73) >= 2000)
				{
					this.achievementManager.OnAchievementTriggered(73);
				}
			}
		}

		private void CheckArmorOwned()
		{
			if (this.IsAchieved(76))
			{
				return;
			}
			if (SceneState.Get<IViewHost>().GetInventory().HasItem("ar2"))
			{
				this.achievementManager.OnAchievementTriggered(76);
			}
		}

		private void CheckSingleStar(RaceResultTab.StarsEarnedEvent starsEvent)
		{
			// The matcher carries the event into the FindIndex predicate, which compares track
			// names.
			AchievementChecker.TrackMatcher matcher = new AchievementChecker.TrackMatcher();
			matcher.level = starsEvent;
			if (this.GetTracker() != null)
			{
				// Single-star checks run only when a tracker is set and its race mode reports
				// paused.
				if (this.GetTracker().GetRaceMode().IsPaused())
				{
					XmlGameLevel level = this.edition.GetLevel(matcher.level.LevelName);
					int num = level.Tracks.FindIndex(new Predicate<XmlLevelTrack>(matcher.MatchesTrack));
					// FindIndex is zero-based and returns -1 when no track matches, so after
					// adding 1 an unknown track becomes 0 and matches no case below; for example,
					// the fourth "Port" track has index 3, becomes 4, and triggers PortStar (79).
					num++;
					Logger.Log(LogCat.GAMEPLAY, string.Concat(new object[]
					{
						"checking single star: ",
						matcher.level.LevelName,
						" ",
						matcher.level.TrackName,
						" ",
						matcher.level.NewStars,
						" trackidx: ",
						num
					}));
					if (matcher.level.LevelName == "Port" && num == 4)
					{
						this.achievementManager.OnAchievementTriggered(79);
						return;
					}
					if (matcher.level.LevelName == "Oilrig" && num == 3)
					{
						this.achievementManager.OnAchievementTriggered(80);
						return;
					}
					if (matcher.level.LevelName == "Prison" && num == 2)
					{
						this.achievementManager.OnAchievementTriggered(81);
						return;
					}
				}
			}
		}

		private void CheckStableRun()
		{
			// Assumes the tracker is set; a run counts only when its race data has checkpoints and
			// PlayerIndex is 0.
			if (this.GetTracker().GetRaceData().HasCheckpoints() && this.GetTracker().GetRaceData().PlayerIndex == 0)
			{
				this.achievementManager.AddTriggeredProgress(47, 1);
				// Because the test is == 10, only the tenth counted run triggers; later runs push
				// progress past 10 without triggering again.
				if (this.achievementManager.GetTriggeredProgress(47) == 10)
				{
					this.achievementManager.OnAchievementTriggered(47);
				}
			}
		}

		private void CheckTreasure(RaceResultTab.StarsEarnedEvent starsEvent)
		{
			if (this.IsAchieved(69))
			{
				return;
			}
			Logger.Log(LogCat.ACHIEVEMENTS, string.Concat(new object[]
			{
				"check for treasure, collected ",
				SceneState.Get<HealthEconomy>().TotalStars,
				"/",
				this.treasureStars
			}));
			foreach (XmlStar xmlStar in starsEvent.Stars)
			{
				// Each star in the event with Value -1 triggers Treasure when
				// HealthEconomy.TotalStars equals the treasure count from OnActivate, so several
				// such stars trigger several times.
				if (xmlStar != null && xmlStar.Value == -1 && SceneState.Get<HealthEconomy>().TotalStars == this.treasureStars)
				{
					this.achievementManager.OnAchievementTriggered(69);
				}
			}
		}

		private void CheckLastLevel(RaceResultTab.LevelAward award)
		{
			if (award.Level.Order == this.maxLevelOrder)
			{
				this.achievementManager.OnAchievementTriggered(65);
			}
		}

		private bool IsAchieved(int i)
		{
			// When the AlwaysCheckAchievements debug flag is set this returns false, so the
			// guarded checks run again even for ids the manager already reports.
			return !Logger.IsSet(DebugFlags.AlwaysCheckAchievements) && this.achievementManager.GetChildAt(i);
		}

		private static bool IsItemOwned(string id)
		{
			return SceneState.Get<IViewHost>().GetInventory().HasItem(id);
		}

		private static bool IsItemNotOwned(string id)
		{
			return !SceneState.Get<IViewHost>().GetInventory().HasItem(id);
		}

		private XmlGameEdition edition;

		private AchievementManager achievementManager;

		private int totalStars;

		private int treasureStars;

		private int maxLevelOrder;

		private RaceManager m_Session;

		private BikerController tracker;

		private sealed class TrackMatcher
		{
			internal RaceResultTab.StarsEarnedEvent level;

			internal bool MatchesTrack(XmlLevelTrack track)
			{
				return track.Name.Equals(this.level.TrackName);
			}
		}

		/// <summary>
		/// Names the integer ids given to the achievement manager; the methods above use the bare
		/// numbers, so any change here has to be matched there.
		/// </summary>
		public enum AchievementId
		{
			Intro = 46,
			StableRuns = 47,
			FinishLevels = 65,
			AllStars = 66,
			HalfStars = 67,
			HalfLevels = 68,
			Treasure = 69,
			PenultimateLevel = 71,
			Coins = 72,
			Spending = 73,
			OwnedItem = 74,
			NoOwnedItem = 75,
			ArmorOwned = 76,
			Purchases = 77,
			Upgrades = 78,
			PortStar = 79,
			OilrigStar = 80,
			PrisonStar = 81
		}
	}
}
