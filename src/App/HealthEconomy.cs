/*
 * Tracks a player's armor health, coins, stars and one-time coin gifts on top of the shared
 * inventory, and keeps its own clock and debt counters in a serialized record that is written
 * together with the inventory. Health is split into free points, which regenerate over time, and
 * paid points bought with coins. The record's Version is a debt subtracted from their sum, and
 * Revision counts regenerated points that are taken back when the clock jumps backwards.
 * Initialize must run before anything reads the armor table, and SetRunning(true) must run before
 * Tick, gifts or stars do any work. Once a second outside a race, Tick clamps health to the
 * current armor's maximum, regenerates it and schedules a local notification for the end of a full
 * repair.
 */
namespace App
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Linq;
	using Ads;
	using App.Configuration;
	using App.Gameplay;
	using App.Hud;
	using App.RaceResults;
	using App.States;
	using App2;
	using Core;
	using H;
	using Services;
	using Startup;
	using Magic.Gui.Unity.Controls;

	public class HealthEconomy : EconomyBase
	{
		#region struct

		public const string StarsTotalKey = "cs";
		public const string CoinsKey = "c";
		public const string PrimaryKey = "a";
		public const string GiftFinishCoinsKey = "gfc";
		public const string GiftFinishPointsKey = "gfp";
		public const string GiftOfferKey = "go";
		public const string GiftPendingKey = "gm";
		public const string FreeHealthKey = "hf";
		public const string PaidHealthKey = "hp";
		public const string TutorialKey = "tu";
		/// <summary>
		/// Star keys are built as "st" + level order + "-" + track id, so they can be summed per
		/// level or over all levels by prefix.
		/// </summary>
		public const string LevelStarsPrefix = "st";
		public const string GiftLevelKey = "tm";
		public const string Armor1Id = "ar1";
		public const string Armor2Id = "ar2";
		public const string Armor3Id = "ar3";
		public const string SuperArmorKey = "ars";
		public const string DefaultArmorKey = "default";
		public const string Booster1Id = "b1";
		public const string Booster2Id = "b2";
		public const string Booster3Id = "b3";
		public const string Booster4Id = "b4";
		public const string DoubleBoosterId = "bd";
		public const string FullHealthItemId = "fhf";
		/// <summary>
		/// The same id is used to schedule and to cancel, so at most one repair notification is
		/// pending.
		/// </summary>
		private const string RepairedNotificationId = "repaired";
		public const string PackageName = "com.bratenor.mtb14.megapack";
		public const string EconomyStateKey = "e";
		/// <summary>
		/// In seconds; a repair notification is scheduled only when a full repair takes strictly
		/// longer than this.
		/// </summary>
		private const float RepairNotificationThreshold = 1800f;

		/// <summary>
		/// Unlike IsArmorId, this list leaves out the default armor key.
		/// </summary>
		public static List<string> ArmorIds = new List<string>
			{
				Armor1Id,
				Armor2Id,
				Armor3Id,
				SuperArmorKey
			};

		/// <summary>
		/// Leaves out the double booster, which IsBoosterId does accept.
		/// </summary>
		public static List<string> BoosterIds = new List<string>
			{
				Booster1Id,
				Booster2Id,
				Booster3Id,
				Booster4Id
			};

		public static XmlInAppItem FullHealthItem = new XmlInAppItem
				{
					Id = FullHealthItemId,
					Image = string.Empty,
					Type = XmlInAppProduct.InAppType.CONSUMABLE
				};

		#endregion

		private Button resetButton;
		private string currencySeparator;
		private Canvas economyCanvas;
		private EconomyDebugMenu debugMenu;
		/// <summary>
		/// Persisted under EconomyStateKey: Timestamp is the last regeneration time, Version is the
		/// health debt, and Revision holds regenerated points that a backward clock jump turns back
		/// into debt.
		/// </summary>
		private SyncRecord state;
		private DisqualifiedScreen disqualifiedScreen;
		private RaceResultScreen raceResultScreen;
		private RaceStartMenu raceStartMenu;
		/// <summary>
		/// Snapshot taken by the last ApplyDamage as free plus paid health, without the debt.
		/// </summary>
		private int healthAfterDamage;
		private int healthBeforeDamage;
		/// <summary>
		/// Cached copies of the inventory's free and paid health counts; Tick re-reads them, and
		/// ApplyDamage, UpdateHealth and the debug sliders write them back.
		/// </summary>
		private int freeHealth;
		private int paidHealth;
		private IViewHost viewHost;
		private bool running;
		/// <summary>
		/// Set by each UpdateHealth; it gates Tick to once a second and measures the elapsed time
		/// used for debug time speed.
		/// </summary>
		private float lastUpdateTime;
		private float lastSaveTime;
		private RaceManager raceManager;
		private bool repairNotificationScheduled;
		private bool debugPanelVisible;
		private Slider speedSlider;
		private Slider freeHealthSlider;
		private Slider paidHealthSlider;
		private Text timeText;
		private Text healthText;
		/// <summary>
		/// Seconds added to the local clock while debug time is enabled.
		/// </summary>
		private float timeOffset;
		private XmlEconomy economy;
		/// <summary>
		/// -1 means the level has not been computed since the economy was last started.
		/// </summary>
		private int armorLevel = -1;
		/// <summary>
		/// Debug slider position from -1 to 1; 0.5 means realtime.
		/// </summary>
		private float speedSliderValue = 0.5f;
		private float timeSpeed = 1f;

		#region API

		public int TotalStars
		{
			get
			{
				InAppInventory inventory = Host.GetInventory();
				if (inventory == null)
				{
					return 0;
				}
				// Sums every inventory key starting with "cs", where RecordLevelStars puts extra
				// stars.
				return inventory.Items().SumByPrefix(StarsTotalKey);
			}
		}

		public bool HasSuperArmor
		{
			get
			{
				InAppInventory inventory = Host.GetInventory();
				if (inventory == null)
				{
					return false;
				}
				return inventory.Items().GetCount(SuperArmorKey) > 0;
			}
		}

		public int CurrentStars
		{
			get
			{
				InAppInventory inventory = Host.GetInventory();
				if (inventory == null)
				{
					return 0;
				}
				// Sums every key starting with "st", which covers all level and track star
				// entries.
				return inventory.Items().SumByPrefix(LevelStarsPrefix);
			}
		}

		/// <summary>
		/// Built from the user's language and the edition culture on first use, then cached for the
		/// life of this object.
		/// </summary>
		private string CurrencySeparator
		{
			get
			{
				if (currencySeparator != null)
				{
					return currencySeparator;
				}
				string language = SceneState.Get<UserConfigStore>().GetConfig().Language;
				string culture = SceneState.Get<AppSettings>().edition.Culture;
				CultureInfo cultureInfo = Locale.CreateCulture(culture, language);
				currencySeparator = cultureInfo.NumberFormat.CurrencyGroupSeparator;
				return currencySeparator;
			}
		}

		private IViewHost Host
		{
			get { return viewHost ?? (viewHost = SceneState.Get<IViewHost>()); }
		}

		/// <summary>
		/// Does nothing when the value is unchanged, so the sync listener is never added or removed
		/// twice.
		/// </summary>
		public override void SetRunning(bool value)
		{
			if (value == running)
			{
				return;
			}

			SyncManager syncManager = SceneState.Get<SyncManager>();

			running = value;
			if (running)
			{
				// Resets the level so the next UpdateArmorLevel only records it and does not treat
				// it as an armor change that refills health.
				armorLevel = -1;
				syncManager.OnChildRemoved(OnSync);
				syncManager.OnAllLoaded();
			}
			else
			{
				syncManager.RemoveSyncListener(OnSync);
			}
		}

		public override bool IsRunning()
		{
			return running;
		}

		public override void LoadEconomyState(string serializedState)
		{
			// A null result keeps the current record in place.
			SyncRecord loaded = Serializer.Deserialize<SyncRecord>(serializedState);
			if (loaded != null)
			{
				state = loaded;
				Logger.Info(LogCat.IN_APP_PURCHASE, "new economy state", null);
			}
		}

		/// <summary>
		/// Returns the configured credits for key "a&lt;type&gt;", or "a&lt;type&gt;-&lt;level&gt;"
		/// when level is 0 or more, at gift level amount, without granting them; it returns 0 when
		/// stopped or when that gift is already marked.
		/// </summary>
		public override int GetArmorCount(int type, int amount = 0, int level = -1)
		{
			return GrantItemOnce("a" + type, level < 0 ? string.Empty : "-" + level, amount);
		}

		/// <summary>
		/// With "," as separator, 1234567 gives "1,234,567", and addSign makes it "+ 1,234,567".
		/// </summary>
		public override string FormatCurrency(int amount, bool addSign = false)
		{
			var text = FormatThousands((double) amount, CurrencySeparator);

			if (!addSign)
			{
				return text;
			}

			return "+ " + text;
		}

		public override ItemCounts GetInitialInventory()
		{
			return economy.InitialInventory;
		}

		/// <summary>
		/// Order matters: the armor table and screens must exist before Tick or any health method
		/// runs.
		/// </summary>
		public override void Initialize()
		{
			base.Initialize();
			economy = AppConfigLoader.GetSection<XmlEconomy>();
			raceStartMenu = SceneState.Get<RaceStartMenu>();
			raceManager = SceneState.Get<RaceManager>();
			raceResultScreen = SceneState.Get<RaceResultScreen>();
			disqualifiedScreen = SceneState.Get<DisqualifiedScreen>();
			// If no record is stored, a fresh one starts with no debt and no timestamp.
			state = Host.Storage.Read<SyncRecord>(EconomyStateKey) ?? new SyncRecord();
			debugMenu = SceneState.Get<EconomyDebugMenu>();
			// Clears any notification left from a previous session and resets the scheduled flag
			// so Tick can schedule a new one.
			CancelRepairNotification();
		}

		public override void OnEvent(object eventActionArgs, ref bool unregister)
		{
			base.OnEvent(eventActionArgs, ref unregister);

			if (eventActionArgs is LiveAssets.LiveAssetsUpdated)
			{
				// Re-reads the economy section so prices and armor values follow updated live
				// assets.
				economy = AppConfigLoader.GetSection<XmlEconomy>();
			}
			else if (eventActionArgs is EconomyDebugMenu.EconomyMenuEvent)
			{
				ToggleDebugPanel();
			}
		}

		/// <summary>
		/// Unlike GetArmorCount, this goes through GrantGift, so the coins are actually added and
		/// the gift is marked as granted.
		/// </summary>
		public override int GetArmorCountByKey(int type, int value, int level)
		{
			return GrantGift("a" + type, level < 0 ? string.Empty : "-" + level, value);
		}

		public override string SerializeState()
		{
			// Base64 text of the serialized record.
			return Convert.ToBase64String(Serializer.Serialize(state));
		}

		public override void Tick()
		{
			base.Tick();

			if (debugPanelVisible)
			{
				UpdateDebugPanel();
			}

			if (!IsRunning())
			{
				return;
			}

			// lastUpdateTime is refreshed by UpdateHealth, so this block runs at most about once a
			// second.
			if (Logger.Now() - lastUpdateTime > 1f)
			{
				// Health is only adjusted outside a running race: on the start, result or
				// disqualified screens, or when the race manager is inactive.
				if (raceStartMenu.IsActive() || raceResultScreen.IsActive()
				    || disqualifiedScreen.IsActive() || !raceManager.IsActive())
				{
					// With super armor this may refill to maximum before the counts below are
					// read.
					EnsureMaxHealthForSuperArmor();

					freeHealth = Host.GetInventory().Items().GetCount(FreeHealthKey);
					paidHealth = Host.GetInventory().Items().GetCount(PaidHealthKey);

					UpdateArmorLevel(false);

					// Example: max 100, paid 120 and Version 30 turn into Version 10 and paid 100;
					// a free count of 5 then drops to 0.
					var max = MaxHealth();
					var changed = false;
					if (paidHealth > max)
					{
						// Excess paid health first pays off debt, and the debt is floored at 0.
						state.Version -= paidHealth - max;
						if (state.Version < 0)
						{
							state.Version = 0;
						}
						paidHealth = max;
						changed = true;
					}

					if (paidHealth + freeHealth > max)
					{
						freeHealth = max - paidHealth;
						changed = true;
					}

					if (changed)
					{
						// Writes only when a clamp changed something; regeneration below saves on
						// its own, with throttling.
						Save(false);
					}
					UpdateHealth();
					ScheduleRepairNotification();
				}
			}
		}

		/// <summary>
		/// Ignored when stopped; otherwise it logs a "stars" event and stores stars under the level
		/// and track key at no price.
		/// </summary>
		public void RecordLevelStars(int stars, int extraStars, string level, string track)
		{
			if (!IsRunning())
			{
				return;
			}

			var gameEdition = (XmlGameEdition) SceneState.Get<AppSettings>().edition;
			var trackId = gameEdition.GetTrack(track).Id;
			var levelId = gameEdition.GetLevel(level).Order;
			var key = LevelStarsPrefix + levelId + "-" + trackId;

			var eventName = "stars";
			var parameters = new Dictionary<string, string>();
			parameters.Add("track", track);
			parameters.Add("level", level);
			parameters.Add("stars", string.Empty + stars);
			SceneState.LogStateMessage(eventName, parameters);

			Host.GetInventory().AddItem(string.Empty, 0, key, stars, true);

			if (extraStars > 0)
			{
				// Extra stars go to the "cs" total that TotalStars sums.
				Host.GetInventory().AddItem(string.Empty, 0, StarsTotalKey, extraStars, true);
			}

			Save(false);
		}

		/// <summary>
		/// Integer division drops any part below 1000, so 2500 adds 2 pending units and 999 adds
		/// none.
		/// </summary>
		public void AddGiftPoints(int value)
		{
			var count = Host.GetInventory().Items().GetCount(GiftPendingKey);
			Host.GetInventory().Items().SetCount(GiftPendingKey, count + (value / 1000));
		}

		/// <summary>
		/// The price is looked up by product id at gift level 0. The inventory call gets the coin
		/// key and price as cost and the product id and count as the item, and its success decides
		/// the return value.
		/// </summary>
		public bool PurchaseHealthItem(XmlInAppItem product, int count, string caller)
		{
			var value = GetItemCredits(product.Id, string.Empty, 0, true);
			var success = viewHost.GetInventory().AddItem(CoinsKey, value, product.Id, count, true);
			if (success)
			{
				var param = BuildTrackingParams();
				param.Add("item", product.Id);
				param.Add("coins", string.Empty + value);
				param.Add("parent", caller);
				SceneState.LogStateMessage("vpurchase", param);
				Save(false);
				// Raises an inventory event with the bought product id after saving.
				ControlNode.RaiseRootEvent(new IViewHost.InventoryEmptyEvent {ItemId = product.Id}, true);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Compares the full-heal price with the coins held; it is true when the price is 0.
		/// </summary>
		public bool CanAffordFullHeal()
		{
			return CoinsToFullHeal() <= Host.GetInventory().Items().GetCount(CoinsKey);
		}

		/// <summary>
		/// True when current health, after debt, covers at least one crash of the current armor.
		/// </summary>
		public bool CanRepair()
		{
			return CurrentHealth() >= CurrentArmor().HealthPointsPerCrash;
		}

		/// <summary>
		/// Only the stored record is deleted and replaced; inventory counts stay as they are.
		/// </summary>
		public void ResetEconomy()
		{
			Host.Storage.Delete(EconomyStateKey);
			state = new SyncRecord();
		}

		/// <summary>
		/// Indexes the armor table by ArmorLevel, so it uses entry 0 until the level has been
		/// computed.
		/// </summary>
		public XmlEconomyArmor CurrentArmor()
		{
			return economy.Armors[ArmorLevel()];
		}

		public int ArmorLevel()
		{
			if (armorLevel < 0)
			{
				Logger.Log("armor level yet not updated");
				return 0;
			}
			return armorLevel;
		}

		public int GetCoins()
		{
			if (!IsRunning())
			{
				return 0;
			}
			return viewHost.GetInventory().Items().GetCount(CoinsKey);
		}

		/// <summary>
		/// A gift counts as used once its inventory count exceeds limit; MarkGranted sets it to
		/// limit + 1. Until then this returns the configured credits without changing anything.
		/// </summary>
		protected int GrantItemOnce(string giftId, string end, int limit)
		{
			if (!IsRunning())
			{
				return 0;
			}

			if (HasReachedLimit(giftId + end, limit))
			{
				return 0;
			}

			return GetItemCredits(giftId, end, limit, false);
		}

		public int CoinsToFullHeal()
		{
			return CostToHeal(CurrentArmor().HealthPointsMax);
		}

		/// <summary>
		/// Rounds up: 25 missing points at 10 points per credit cost 3 coins.
		/// </summary>
		public int CostToHeal(int repairPoints)
		{
			var armor = CurrentArmor();
			return CeilToInt((double) MissingHealth(repairPoints)/armor.HealthPointsPerCredit);
		}

		public int CurrentHealth()
		{
			// Debt is subtracted and the result is floored at 0.
			var health = freeHealth + paidHealth - state.Version;
			if (health < 0)
			{
				return 0;
			}
			return health;
		}

		public int GetFreeHealth()
		{
			return freeHealth;
		}

		public int MaxHealth()
		{
			return CurrentArmor().HealthPointsMax;
		}

		public int HealthPerCrash()
		{
			return CurrentArmor().HealthPointsPerCrash;
		}

		public int GetPaidHealth()
		{
			return paidHealth;
		}

		public int HealthThreshold()
		{
			return CurrentArmor().HealthPointsThreshold;
		}

		public int GetItemCredits(string event_, string source, int outAmount = 0, bool reportErrors = true)
		{
			XmlEconomyItem item;
			var fullId = event_ + source;

			// Looks first for an exact id with the suffix at the given level, then for the bare id
			// at that level.
			item = economy.Items.FirstOrDefault(tmp => tmp.Id == fullId && tmp.Level == outAmount)
			                  ?? economy.Items.FirstOrDefault(tmp => tmp.Id == event_ && tmp.Level == outAmount);
			if (item == null)
			{
				if (reportErrors)
				{
					Logger.Error(string.Format("item '{0}' not found", fullId), null);
				}
				return 0;
			}

			return item.Credits;
		}

		public void GetHealthSnapshot(out int healthBefore, out int healthAfter)
		{
			healthBefore = healthBeforeDamage;
			healthAfter = healthAfterDamage;
		}

		/// <summary>
		/// Sums the unlock credits of every level up to the named one (matched ignoring case) that
		/// the player has not unlocked by stars or by owning its item; for levels ordered 1 to 5
		/// with level 1 unlocked, level 3 sums levels 2 and 3.
		/// </summary>
		public int GetTotalLevelCredits(string levelId)
		{
			var gameEdition = (XmlGameEdition) SceneState.Get<AppSettings>().edition;

			var levels = gameEdition.GetLevels().ToList();

			var target = levels.Find(e => e.Name.Equals(levelId, StringComparison.CurrentCultureIgnoreCase));

			levels.RemoveAll(e => e.Order > target.Order);
			levels.RemoveAll(e => CurrentStars >= e.StarsForUnlock || HasItem(e.Name));

			var credits = 0;

			foreach (var l in levels)
			{
				credits += GetItemCredits(l.Name, string.Empty, 0, true);
			}

			return credits;
		}

		public float GetRepairTimeSeconds(int repairPoints)
		{
			var armor = CurrentArmor();
			// 30 missing points at 60 points per hour give 0.5 hours, or 1800 seconds.
			var hours = (float) MissingHealth(repairPoints)/(float) armor.HealthPointsPerHour;
			return hours*3600f;
		}

		public int GetItemCreditsById(string giftId)
		{
			// Checks a bare gift id at level 0 without granting it.
			return GrantItemOnce(giftId, string.Empty, 0);
		}

		public int GetLevelTrackStars(string level, string track)
		{
			var inventory = Host.GetInventory();
			if (inventory == null)
			{
				return 0;
			}

			var gameEdition = (XmlGameEdition) SceneState.Get<AppSettings>().edition;
			var trackId = gameEdition.GetTrack(track).Id;
			var levelNumber = gameEdition.GetLevel(level).Order;
			var key = LevelStarsPrefix + levelNumber + "-" + trackId;
			return inventory.Items().GetCount(key);
		}

		public int GetLevelStarsPrefix(string levelId)
		{
			var inventory = Host.GetInventory();
			if (inventory == null)
			{
				return 0;
			}

			var gameEdition = (XmlGameEdition) SceneState.Get<AppSettings>().edition;
			var levelNumber = gameEdition.GetLevel(levelId).Order;

			// The trailing "-" keeps level 1's prefix "st1-" from matching level 10's "st10-"
			// keys.
			var key = LevelStarsPrefix + levelNumber + "-";
			return inventory.Items().SumByPrefix(key);
		}

		/// <summary>
		/// Common tracking values: country, total and session race time, remaining coins and the
		/// profile nickname.
		/// </summary>
		public Dictionary<string, string> BuildTrackingParams()
		{
			var config = (XmlGameUserConfig) SceneState.Get<UserConfigStore>().GetConfig();
			var country = SceneState.Get<CountryCheckState>().CountryCode;
			var coins = viewHost.GetInventory().Items().GetCount(CoinsKey);

			var parameters = new Dictionary<string, string>();
			parameters.Add("country", country);
			parameters.Add("racetimetotal", string.Empty + config.TotalRaceTime);
			parameters.Add("racetimesession", string.Empty + SceneState.Get<Game>().SessionRaceTime);
			parameters.Add("coinsremaining", string.Empty + coins);
			parameters.Add("player", SceneState.Get<ProfileStore>().GetCurrentProfile().Player.Nickname);
			return parameters;
		}

		public bool HasItem(string level)
		{
			var inventory = Host.GetInventory();
			if (inventory == null)
			{
				return false;
			}

			return inventory.Items().GetCount(level) > 0;
		}

		/// <summary>
		/// Buys back all missing health, debt included, or the share the player's coins can pay
		/// for, as paid health.
		/// </summary>
		public void RepairArmor()
		{
			var repairCoins = CoinsToFullHeal();
			// Includes the debt, so after a full repair CurrentHealth equals the maximum; any paid
			// health above the maximum is trimmed by Tick, which first lowers the debt.
			var healthDiff = MaxHealth() - freeHealth - paidHealth + state.Version;

			// checks wether the player has enough coins to fully repair the armor
			if (!CanAffordFullHeal())
			{
				var userCoins = Host.GetInventory().Items().GetCount(CoinsKey);
				// new target =  full repair * available coins / total reapir coins
				var part = (float) userCoins/repairCoins;
				// new health diff = health diff * part
				healthDiff = (int) (healthDiff*part);
				repairCoins = userCoins;
			}
			// The coin key and price are passed as cost and the paid-health key and amount as the
			// item.
			Host.GetInventory().AddItem(CoinsKey, repairCoins, PaidHealthKey, healthDiff, true);

			var param = BuildTrackingParams();
			param.Add("armorlevel", string.Empty + armorLevel);
			param.Add("health", string.Empty + CurrentHealth());
			param.Add("coins", string.Empty + repairCoins);
			SceneState.LogStateMessage("repair", param);
			// Re-reads paid health from the inventory instead of adding locally.
			paidHealth = Host.GetInventory().Items().GetCount(PaidHealthKey);
			UpdateHealth();
			Save(false);

			// The repair notification is cancelled; the next Tick schedules a new one if repair
			// time is still above the threshold.
			CancelRepairNotification();
		}

		public static bool IsArmorId(string event_)
		{
			return event_ == Armor1Id
			       || event_ == Armor2Id
			       || event_ == Armor3Id
			       || event_ == SuperArmorKey
			       || event_ == DefaultArmorKey;
		}

		public static bool IsBoosterId(string event_)
		{
			return event_ == DoubleBoosterId
			       || event_ == Booster1Id
			       || event_ == Booster2Id
			       || event_ == Booster3Id
			       || event_ == Booster4Id;
		}

		/// <summary>
		/// Uses the server clock normally; with debug time it uses the local clock shifted by the
		/// offset built up from the speed slider.
		/// </summary>
		public DateTime GetCurrentTime()
		{
			if (!Logger.IsEnabled(DebugFlags.DebugTime))
			{
				return AssetLoader.ServerClock.GetTime();
			}

			return DateTime.Now.AddSeconds(timeOffset);
		}

		/// <summary>
		/// Does nothing unless the base reports this component active; otherwise it applies one
		/// crash of damage, which is zero with super armor.
		/// </summary>
		public void ApplyDamage()
		{
			if (!IsActive())
			{
				return;
			}

			healthBeforeDamage = freeHealth + paidHealth;

			var damage = CurrentArmor().HealthPointsPerCrash;
			if (HasSuperArmor)
			{
				damage = 0;
			}

			var config = (XmlGameUserConfig) SceneState.Get<UserConfigStore>().GetConfig();
			var parameters = config.GetTrackingParameters();
			parameters.Add("armorlevel", string.Concat(string.Empty, armorLevel));
			parameters.Add("damage", string.Concat(string.Empty, damage));
			parameters.Add("health", string.Concat(string.Empty, CurrentHealth()));
			SceneState.LogStateMessage("damage", parameters);

			// first free points are subtracted
			if (freeHealth < damage)
			{
				damage = damage - freeHealth;
				freeHealth = 0;
			}
			else
			{
				freeHealth = freeHealth - damage;
				damage = 0;
			}

			// now the cost will be subtracted
			paidHealth = paidHealth - damage;
			if (paidHealth < 0)
			{
				paidHealth = 0;
			}

			healthAfterDamage = freeHealth + paidHealth;

			// Counts go to the inventory here but are not saved to storage by this method.
			Host.GetInventory().Items().SetCount(FreeHealthKey, freeHealth);
			Host.GetInventory().Items().SetCount(PaidHealthKey, paidHealth);

			UpdateHealth();
			// Cancelling first clears the scheduled flag, so the notification is rescheduled for
			// the new repair time.
			CancelRepairNotification();
			ScheduleRepairNotification();
		}

		/// <summary>
		/// Turns pending gift units into coins, raises the gift level by them and returns the
		/// coins; it returns 0 when stopped.
		/// </summary>
		public int CollectGift()
		{
			if (!IsRunning())
			{
				return 0;
			}

			var pending = Host.GetInventory().Items().GetCount(GiftPendingKey);
			var level = Host.GetInventory().Items().GetCount(GiftLevelKey);
			// Gift level and pending units are divided by 1000 again in ComputeGiftCoins, so level
			// 0 with 3 pending compares curve points 1.0 and 1.003.
			var value = (int) ComputeGiftCoins(level, level + pending);

			// Below 5 coins nothing changes, so pending units keep building up until they are
			// worth collecting.
			if (value < 5)
			{
				return 0;
			}

			level += pending;
			Host.GetInventory().Items().SetCount(GiftPendingKey, 0);
			Host.GetInventory().Items().SetCount(GiftLevelKey, level);
			Host.GetInventory().AddItem(GiftPendingKey, 0, CoinsKey, value, true);

			var product = "gift";

			var parameters = new Dictionary<string, string>();
			parameters.Add("item", GiftPendingKey);
			parameters.Add("suffix", string.Empty);
			parameters.Add("level", string.Empty + level);
			parameters.Add("coins", string.Empty + value);
			SceneState.LogStateMessage(product, parameters);

			Save(false);

			return value;
		}

		public int GetItemCreditsLite(string itemId)
		{
			return GrantGift(itemId, string.Empty, 0);
		}

		/// <summary>
		/// Clears the debt and fills free health up to the maximum beside the current paid health.
		/// </summary>
		public void FullyHeal()
		{
			var max = MaxHealth();
			state.Version = 0;
			freeHealth = max - paidHealth;
			Host.GetInventory().Items().SetCount(FreeHealthKey, freeHealth);
			Save(false);
		}

		/// <summary>
		/// diff is in milliseconds. A positive value is treated as the clock having gone back and
		/// is passed on in seconds; otherwise Revision is cleared, so points regenerated so far can
		/// no longer be taken back.
		/// </summary>
		public void SetServerTimeDiff(long diff)
		{
			if (!IsRunning())
			{
				return;
			}

			Logger.Info(LogCat.IN_APP_PURCHASE, "server time diff set " + diff, null);
			if (diff > 0L)
			{
				OnNegativeTime(diff/1000d);
			}
			else
			{
				state.Revision = 0;
			}
			Save(false);
		}

		/// <summary>
		/// Forces the armor refill whenever super armor is owned but health is not exactly at
		/// maximum.
		/// </summary>
		public void EnsureMaxHealthForSuperArmor()
		{
			if (HasSuperArmor && CurrentHealth() != MaxHealth())
			{
				Logger.Log(LogCat.IN_APP_PURCHASE, "we have the super armor but not max health, setting health to max. This should only be called once!!");
				UpdateArmorLevel(true);
			}
		}

		#endregion

		#region internal

		/// <summary>
		/// Both gift levels are scaled by 1/1000 and offset by 1 before the curve is evaluated at
		/// each end.
		/// </summary>
		private double ComputeGiftCoins(int source, int target)
		{
			var first = 1d + source/1000d;
			var last = 1d + target/1000d;

			return GiftCurve(first) - GiftCurve(last);
		}

		private void CancelRepairNotification()
		{
			SceneState.Get<NotificationScheduler>().Cancel(RepairedNotificationId);
			repairNotificationScheduled = false;
		}

		private int CeilToInt(double m)
		{
			var iSafe = (int) m;
			if (iSafe < m)
			{
				iSafe++;
			}
			return iSafe;
		}

		/// <summary>
		/// With L = ln 10 and D = ln(FinishGiftDecay), this returns -Km0 * L * x * x^(-D/L) / (L -
		/// D), where x^(-D/L) equals x to the power of minus log10 of the decay.
		/// </summary>
		private double GiftCurve(double distance)
		{
			var logNatTen = Math.Log(10d);
			var logDistance = Math.Log(distance);
			var logDecay = Math.Log(economy.FinishGiftDecay);

			return -economy.FinishGiftKm0*logNatTen*distance*Math.Exp(-logDecay*logDistance/logNatTen)
			       /(logNatTen - logDecay);
		}

		/// <summary>
		/// Recurses on the thousands and zero-pads each lower group, so 1005 becomes "1" + sep +
		/// "005"; values under 1000, negatives included, are returned as plain integers.
		/// </summary>
		private string FormatThousands(double m, string sep)
		{
			if (m < 1000d)
			{
				return string.Empty + (int) m;
			}

			var d = Math.Floor(m/1000d);
			var n = string.Empty + (int) (m - d*1000d);
			while (n.Length < 3)
			{
				n = "0" + n;
			}
			return string.Empty + FormatThousands(d, sep) + sep + n;
		}

		/// <summary>
		/// Points needed to reach repairPoints after debt, never negative.
		/// </summary>
		private int MissingHealth(int repairPoints)
		{
			var health = freeHealth + paidHealth - state.Version;
			if (health > repairPoints)
			{
				return 0;
			}

			return repairPoints - health;
		}

		/// <summary>
		/// Maps the slider to a clock speed: near 0.5 (within 0.05) it is 1; -1 gives -1000; 0 to
		/// 0.5 follows 4^v - 1, from 0 up to just under 1; 1 gives 1000.
		/// </summary>
		private float ComputeTimeSpeed()
		{
			if (Math.Abs(speedSliderValue - 0.5) < 0.05f)
			{
				return 1f;
			}

			var start = 1000f;
			var logNatMax = Math.Log((double) (start + 1f));
			if (speedSliderValue < 0f)
			{
				// backwards
				return (float) -(Math.Exp(-speedSliderValue*logNatMax) - 1d);
			}
			if (speedSliderValue < 0.5f)
			{
				// slow
				return (float) Math.Exp(speedSliderValue*2f*Math.Log(2d)) - 1f;
			}
			// fast
			return (float) Math.Exp((speedSliderValue - 0.5f)*2f*logNatMax) - 1f;
		}

		/// <summary>
		/// Strictly greater than limit, which matches MarkGranted setting limit + 1.
		/// </summary>
		private bool HasReachedLimit(string giftId, int limit)
		{
			return Host.GetInventory().Items().GetCount(giftId) > limit;
		}

		/// <summary>
		/// Looks up the panel controls again on every toggle and wires the reset button to a full
		/// economy reset.
		/// </summary>
		private void ToggleDebugPanel()
		{
			debugPanelVisible = !debugPanelVisible;
			economyCanvas = SceneState.Get<EconomyDebugMenu>().CanvasEconomy;
			timeText = economyCanvas.GetControlById<Text>("Text1");
			healthText = economyCanvas.GetControlById<Text>("Text2");
			speedSlider = economyCanvas.GetControlById<Slider>("Slider1");
			freeHealthSlider = economyCanvas.GetControlById<Slider>("Slider2");
			paidHealthSlider = economyCanvas.GetControlById<Slider>("Slider3");
			resetButton = economyCanvas.GetControlById<Button>("ButtonReset");
			resetButton.SetText("Reset");
			resetButton.Clicked = OnResetClicked;
		}

		private void UpdateDebugPanel()
		{
			if (!debugPanelVisible)
			{
				return;
			}

			var now = GetCurrentTime();
			var text = "time " + now.ToShortDateString() + " " + now.ToLongTimeString() + " - ";
			if (timeSpeed < 0f)
			{
				text = text + "running backward " + timeSpeed;
			}
			else if (timeSpeed < 1f)
			{
				text = text + "slow down " + timeSpeed;
			}
			else if (timeSpeed == 1f)
			{
				text += "realtime";
			}
			else if (timeSpeed > 1f)
			{
				text = text + "fast forward " + timeSpeed;
			}
			timeText.SetText(text);

			speedSlider.MinValue = -1f;
			speedSlider.MaxValue = 1f;
			speedSlider.Value = speedSliderValue;
			// Handlers and ranges are reassigned on every tick while the panel is visible.
			speedSlider.ValueChanged = slider =>
			{
				speedSliderValue = speedSlider.Value;
				timeSpeed = ComputeTimeSpeed();
			};

			var maxHealth = MaxHealth();
			healthText.SetText(string.Format("health free {0}, paid {1}, max {2}\n{3}",
				freeHealth, paidHealth, maxHealth, SceneState.Get<IViewHost>().GetInventory()));

			freeHealthSlider.MinValue = 0f;
			freeHealthSlider.MaxValue = maxHealth;
			freeHealthSlider.Value = freeHealth;
			// The free value is trimmed so free plus paid never exceeds the maximum, then stored
			// and saved right away.
			freeHealthSlider.ValueChanged = slider =>
			{
				freeHealth = (int) freeHealthSlider.Value;
				if (paidHealth + freeHealth > maxHealth)
				{
					freeHealth = maxHealth - paidHealth;
				}
				Host.GetInventory().Items().SetCount(FreeHealthKey, freeHealth);
				Save(false);
			};

			paidHealthSlider.MinValue = 0f;
			paidHealthSlider.MaxValue = maxHealth;
			paidHealthSlider.Value = paidHealth;
			paidHealthSlider.ValueChanged = slider =>
			{
				paidHealth = (int) paidHealthSlider.Value;
				if (paidHealth + freeHealth > maxHealth)
				{
					paidHealth = maxHealth - freeHealth;
				}
				Host.GetInventory().Items().SetCount(PaidHealthKey, paidHealth);
				Save(false);
			};
		}

		/// <summary>
		/// Clock jumps back of under 600 seconds are ignored; larger ones turn every point
		/// regenerated since the last clear into debt.
		/// </summary>
		private void OnNegativeTime(double sec)
		{
			if (sec < 600d)
			{
				Logger.Log(LogCat.IN_APP_PURCHASE, "negative time detected, but 10 mins are tolerated");
				return;
			}

			state.Version += state.Revision;
			state.Revision = 0;
			Logger.Info(LogCat.IN_APP_PURCHASE, "negative time detected " + sec + ", " + state.Version, null);

			Save(false);
			CancelRepairNotification();
		}

		/// <summary>
		/// Grants a one-time gift: it logs it, marks it as used, adds its coins and saves; it
		/// returns 0 when nothing is granted.
		/// </summary>
		private int GrantGift(string giftId, string suffix, int limit)
		{
			var reward = GrantItemOnce(giftId, suffix, limit);
			if (reward == 0)
			{
				return 0;
			}

			var prod = "gift";

			var parameters = new Dictionary<string, string>();
			parameters.Add("item", giftId);
			parameters.Add("suffix", suffix);
			parameters.Add("level", string.Empty + limit);
			parameters.Add("coins", string.Empty + reward);
			SceneState.LogStateMessage(prod, parameters);

			// Marking before adding coins means a repeat call for the same gift returns 0.
			MarkGranted(giftId, suffix, limit);
			Host.GetInventory().AddItem(giftId, 0, CoinsKey, reward, true);

			Save(false);

			return reward;
		}

		/// <summary>
		/// While the init state is active this only logs a warning. Otherwise it stops the economy,
		/// clears the inventory and record, clears the shop registration flag and restarts the init
		/// state with an inventory reset.
		/// </summary>
		private void Reset()
		{
			EconomyInitState initState = SceneState.Get<EconomyInitState>();
			if (initState.IsActive())
			{
				Logger.Warn("2", null);
			}
			else
			{
				SetRunning(false);
				Host.GetInventory().Clear2();
				state = new SyncRecord();
				Save(false);
				var config = SceneState.Get<UserConfigStore>().GetConfig();
				config.ShopServerRegistered = false;
				SceneState.Get<UserConfigStore>().SaveConfig();
				initState.resetInventory = true;
				SceneState.Get<Game>().AddChild(initState);
			}
		}

		/// <summary>
		/// With delay set, the write is skipped if the last save was under 30 seconds ago;
		/// Save(false) always writes both record and inventory.
		/// </summary>
		private void Save(bool delay = false)
		{
			if (delay && lastSaveTime + 30f > Logger.Now())
			{
				return;
			}

			Host.Storage.Write<SyncRecord>(EconomyStateKey, state);
			Host.GetInventory().Save();
			lastSaveTime = Logger.Now();
		}

		private void MarkGranted(string giftId, string suffix, int limit)
		{
			Host.GetInventory().Items().SetCount(giftId + suffix, limit + 1);
		}

		/// <summary>
		/// Runs the registration, inventory-transfer and config-sync checks in this order, and each
		/// may switch the sync manager to another state.
		/// </summary>
		private void OnSync(SyncManager syncManager)
		{
			CheckRegistration(syncManager);
			CheckInventoryTransfers(syncManager);
			CheckConfigSync(syncManager);
		}

		private void CheckRegistration(SyncManager syncManager)
		{
			if (!SceneState.Get<EconomyBase>().Registered)
			{
				syncManager.ChangeToState(SceneState.Get<RegistrationState>());
			}
		}

		private void CheckInventoryTransfers(SyncManager syncManager)
		{
			IViewHost host = SceneState.Get<IViewHost>();
			if (host.GetInventory() == null || host.GetInventory().Transfers().Count == 0)
			{
				return;
			}

			InventoryCommandState commandState = SceneState.Get<InventoryCommandState>();
			syncManager.ChangeToState(commandState);
		}

		private void CheckConfigSync(SyncManager syncManager)
		{
			if (Host == null || Host.GetInventory() == null)
			{
				Logger.LogStackTrace();
				return;
			}

			if (Host.GetInventory().IsDirty)
			{
				syncManager.ChangeToState(SceneState.Get<ConfigCommandState>());
			}
		}

		/// <summary>
		/// Picks the highest armor index from 1 up whose item is owned, or 0 if none is owned.
		/// </summary>
		private void UpdateArmorLevel(bool force = false)
		{
			var previousLevel = armorLevel;
			armorLevel = 0;
			var armorId = economy.Armors[0].Id;
			for (var i = 1; i < economy.Armors.Count; i++)
			{
				var count = Host.GetInventory().Items().GetCount(economy.Armors[i].Id);
				if (count > 0)
				{
					armorId = economy.Armors[i].Id;
					armorLevel = i;
				}
			}

			// The && binds tighter than ||: a forced call always refills, and otherwise a refill
			// happens only on a change from an already known level.
			if (previousLevel >= 0 && armorLevel != previousLevel || force)
			{
				Logger.Log(LogCat.IN_APP_PURCHASE, "armor level changed");
				// Free health is zeroed and paid health is raised to the maximum, credited to the
				// armor id, with the debt cleared.
				var refill = MaxHealth() - paidHealth;
				Host.GetInventory().Items().SetCount(FreeHealthKey, 0);
				Host.GetInventory().AddItem(armorId, 0, PaidHealthKey, refill, true);
				state.Version = 0;
				paidHealth = Host.GetInventory().Items().GetCount(PaidHealthKey);
				freeHealth = Host.GetInventory().Items().GetCount(FreeHealthKey);
				UpdateHealth();
				CancelRepairNotification();
				Save(false);
			}
		}

		/// <summary>
		/// Advances the regeneration clock. It is called only from Tick, ApplyDamage, RepairArmor
		/// and UpdateArmorLevel, so regeneration catches up in one step for the whole interval
		/// since the last call.
		/// </summary>
		private void UpdateHealth()
		{
			if (Logger.IsEnabled(DebugFlags.DebugTime))
			{
				var elapsed = Logger.Now() - lastUpdateTime;
				// At speed 10, one real second adds 9 seconds of offset; at speed 1 the offset is
				// unchanged.
				timeOffset += elapsed*(timeSpeed - 1f);
			}
			lastUpdateTime = Logger.Now();

			var now = GetCurrentTime();
			// The first run only sets the timestamp, so no time is credited for the period before
			// it.
			if (state.Timestamp == DateTime.MinValue)
			{
				state.Timestamp = now;
			}
			var seconds = now.Subtract(state.Timestamp).TotalSeconds;
			state.Timestamp = now;

			var max = CurrentArmor().HealthPointsMax;
			// The timestamp is already set to now, so after a backward jump regeneration restarts
			// from the new time.
			if (seconds < 0d)
			{
				OnNegativeTime(-seconds);
				return;
			}

			if (freeHealth + paidHealth - state.Version < max)
			{
				// At 60 points per hour and 150 seconds, 2 points regenerate; the timestamp moves
				// to now - 30 seconds, so those 30 seconds count toward the next point.
				var regenerated = (int) (CurrentArmor().HealthPointsPerHour/3600d*seconds);
				// Only the time turned into points is used up; the rest counts towards the next point.
				state.Timestamp = now.AddSeconds(regenerated*3600d/CurrentArmor().HealthPointsPerHour - seconds);
				var remaining = regenerated;
				// Regenerated points pay off debt before they add any free health.
				if (state.Version > 0)
				{
					if (remaining > state.Version)
					{
						remaining -= state.Version;
						state.Version = 0;
					}
					else
					{
						state.Version -= remaining;
						remaining = 0;
					}
				}

				// Whatever does not fit under the maximum is left over and not counted as applied.
				var room = max - freeHealth - paidHealth;
				if (remaining > room)
				{
					remaining -= room;
					freeHealth = max - paidHealth;
				}
				else
				{
					freeHealth += remaining;
					remaining = 0;
				}

				var applied = regenerated - remaining;
				if (applied > 0)
				{
					// Debt repayment counts as applied too, so a later clock jump back can restore
					// that debt.
					state.Revision += applied;
				}

				Host.GetInventory().Items().SetCount(FreeHealthKey, freeHealth);
				// Throttled to one write per 30 seconds; the inventory count is updated every
				// time.
				Save(true);
			}
		}

		private void ScheduleRepairNotification()
		{
			var seconds = GetRepairTimeSeconds(MaxHealth());
			// Schedules at most once until cancelled, rounding the full-repair time up to whole
			// seconds.
			if (!repairNotificationScheduled && seconds > RepairNotificationThreshold)
			{
				SceneState.Get<NotificationScheduler>().Schedule(RepairedNotificationId, UnityEngine.Mathf.CeilToInt(seconds));
				repairNotificationScheduled = true;
			}
		}

		private void OnResetClicked(Button button)
		{
			Reset();
		}

		#endregion
	}
}
