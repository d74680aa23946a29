using System;
using App;
using App.FriendDuels;
using App.States;
using H;
using Player;
using Plugins.Store;
using Startup;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Health and repair, the coin shop, real-money purchases and the coin gifts.
    /// </summary>
    [Collection("engine")]
    public class EconomyTests
    {
        /// <summary>
        /// A new player at the main menu, once the economy runs (100 coins, full health).
        /// </summary>
        internal static Host Ready(RuntimePlatform platform = RuntimePlatform.Android, string data = null)
        {
            AppStore.Reset();
            Host host = platform == RuntimePlatform.IPhonePlayer ? Start.Init(platform, data) : Start.Menu(platform, data);
            HealthEconomy economy = SceneState.Get<HealthEconomy>();
            for (int i = 0; i < 900 && !(economy.IsRunning() && SceneState.Get<MainMenuState>().IsActive()); i++)
            {
                host.Frames(1);
            }
            Assert.True(economy.IsRunning(), "economy running");
            host.Frames(40);
            return host.Located();
        }

        private static int Count(string item)
        {
            return SceneState.Get<IViewHost>().GetInventory().Items().GetCount(item);
        }

        /// <summary>
        /// Moves the economy's last health update back in time, as if the player had been away.
        /// </summary>
        private static void Elapse(HealthEconomy economy, double hours)
        {
            SyncRecord record = Services.Serializer.Deserialize<SyncRecord>(economy.SerializeState());
            record.Timestamp = record.Timestamp.AddHours(-hours);
            economy.LoadEconomyState(Convert.ToBase64String(Services.Serializer.Serialize(record)));
        }

        private static void OpenShop(Host host)
        {
            Assert.True(host.Tap("Play"), "Play");
            host.Frames(30);
            Assert.True(host.Tap("Shop"), "Shop");
            host.Frames(30);
        }

        // A crash costs health; the user bar's Heal repairs it for coins.
        [Fact]
        public void CrashCostsHealthAndRepairCostsCoins()
        {
            Host host = Ready();
            HealthEconomy economy = SceneState.Get<HealthEconomy>();
            economy.ApplyDamage();
            economy.ApplyDamage();
            Assert.Equal(80, economy.CurrentHealth());

            Assert.True(host.Tap("Play"), "Play");
            host.Frames(30);
            Assert.True(host.Tap("Heal"), "Heal");
            host.Frames(10);
            Assert.Contains("Repair your armour fully", host.Texts());
            Assert.Contains("2", host.Texts());
            Assert.True(host.Tap("OK"), "OK");
            host.Frames(10);
            Assert.Equal(100, economy.CurrentHealth());
            Assert.Equal(98, economy.GetCoins());
        }

        // Health comes back over time up to the armour's max; a clock turned back takes the
        // regenerated points away again; too few coins repair only part.
        [Fact]
        public void HealthComesBackOverTimeAndRepairIsPaidInCoins()
        {
            Host host = Ready();
            HealthEconomy economy = SceneState.Get<HealthEconomy>();
            for (int i = 0; i < 5; i++)
            {
                economy.ApplyDamage();
            }
            Assert.Equal(50, economy.CurrentHealth());
            Assert.True(economy.CanRepair());
            Assert.Equal(9000f, economy.GetRepairTimeSeconds(economy.MaxHealth()));

            // 20 points an hour: half an hour later 10 are back.
            Elapse(economy, 0.5);
            host.Frames(40);
            Assert.Equal(60, economy.CurrentHealth());

            // The clock goes back more than 10 minutes: the regenerated points are taken back.
            economy.SetServerTimeDiff(900000L);
            Assert.Equal(50, economy.CurrentHealth());

            // Eight hours later it is full and stays at max.
            Elapse(economy, 8);
            host.Frames(40);
            Assert.Equal(100, economy.CurrentHealth());

            // Broken armour: 5 coins repair the 100 points; with 3 coins only 3/5 of them.
            for (int i = 0; i < 10; i++)
            {
                economy.ApplyDamage();
            }
            Assert.False(economy.CanRepair());
            Assert.Equal(10, economy.CoinsToFullHeal());
            SceneState.Get<IViewHost>().GetInventory().Items().SetCount(HealthEconomy.CoinsKey, 6);
            Assert.False(economy.CanAffordFullHeal());
            economy.RepairArmor();
            Assert.Equal(0, economy.GetCoins());
            Assert.Equal(60, economy.CurrentHealth());
        }

        // An item bought with coins takes them and is still owned after a restart.
        [Fact]
        public void CoinPurchaseIsKeptAfterRestart()
        {
            string data = Start.NewFolder();
            Host host = Ready(data: data);
            OpenShop(host);
            Assert.Contains("Armour", host.Texts());
            Assert.Contains("80", host.Texts());
            Assert.True(host.Tap("Buy"), "Buy");
            host.Frames(10);
            Assert.True(host.Tap("OK"), "OK on the confirmation");
            host.Frames(10);
            Assert.Contains("Purchased!", host.Texts());
            Assert.Equal(20, SceneState.Get<HealthEconomy>().GetCoins());

            Host again = Start.Init(RuntimePlatform.Android, data);
            Assert.True(again.Until<MainMenuState>(900), "main menu after the restart");
            again.Frames(40);
            Assert.Equal(1, Count("ar1"));
            Assert.Equal(20, Count(HealthEconomy.CoinsKey));
            // The armour counts: its max health is the new max.
            Assert.Equal(150, SceneState.Get<HealthEconomy>().MaxHealth());
        }

        // Each guest install has its own shop account: what one buys reaches the server
        // under its installation, and a second install starts with its own coins, not with those.
        [Fact]
        public void GuestInstallsKeepTheirOwnCoinsAndPurchases()
        {
            Host host = Ready();
            OpenShop(host);
            Assert.True(host.Tap("Buy"), "Buy");
            host.Frames(10);
            Assert.True(host.Tap("OK"), "OK on the confirmation");
            host.Frames(10);
            // leaving the level selection sends the purchase to the server
            Assert.True(host.Tap("Back"), "Back");
            host.Frames(10);
            Assert.True(host.Tap("Back"), "Back");
            host.WaitFor(() => SceneState.Get<IViewHost>().GetInventory().Transfers().Count == 0);

            Ready();
            Assert.Equal(100, Count(HealthEconomy.CoinsKey));
            Assert.Equal(0, Count("ar1"));
        }

        // Too few coins: the level's Buy is refused and nothing is taken.
        [Fact]
        public void TooFewCoinsIsRefused()
        {
            Host host = Ready();
            Assert.True(host.Tap("Play"), "Play");
            host.Frames(30);
            Assert.Contains("150", host.Texts());
            Assert.True(host.Tap("Buy"), "Buy on the locked level");
            host.Frames(10);
            Assert.Contains("Not enough coins.", host.Texts());
            Assert.Equal(100, SceneState.Get<HealthEconomy>().GetCoins());
            Assert.Equal(0, Count("Level2"));
        }

        // The store answers unpaid: nothing arrives and the error shows.
        [Fact]
        public void RealMoneyPurchaseEndsUnpaid()
        {
            Host host = Ready();
            OpenShop(host);
            Assert.Contains("100 coins", host.Texts());
            Assert.True(host.Tap("0.00"), "the coin pack's price");
            host.Frames(10);
            Assert.Contains("The purchase was cancelled.", host.Texts());
            Assert.Equal(100, SceneState.Get<HealthEconomy>().GetCoins());
            Assert.Empty(SceneState.Get<IViewHost>().GetInventory().Purchases());
        }

        // A purchase the store answers paid brings the voucher's coins.
        [Fact]
        public void PaidPurchaseBringsTheCoins()
        {
            Host host = Ready();
            OpenShop(host);
            AppStore.SetNextPurchasePaid(true);
            Assert.True(host.Tap("0.00"), "the coin pack's price");
            host.Frames(10);
            Assert.Contains("Thank you! Your coins have arrived.", host.Texts());
            Assert.Equal(200, SceneState.Get<HealthEconomy>().GetCoins());
        }

        // On iPhone the purchase goes through MobileInventory, with the same unpaid answer.
        [Fact]
        public void IphonePurchaseEndsUnpaid()
        {
            Host host = Ready(RuntimePlatform.IPhonePlayer);
            OpenShop(host);
            Assert.True(host.Tap("0.00"), "the coin pack's price");
            host.Frames(10);
            Assert.Contains("The purchase was cancelled.", host.Texts());
            Assert.Equal(100, SceneState.Get<HealthEconomy>().GetCoins());
        }

        // Without a store connection the wallet shows its error; Retry connects and closes it.
        [Fact]
        public void WalletErrorUntilTheStoreConnects()
        {
            Host host = Ready();
            Assert.True(host.Tap("Play"), "Play");
            host.Frames(30);
            IViewHost store = SceneState.Get<IViewHost>();
            store.Cancel();
            store.ah();
            store.Cancel();
            Assert.Equal(IViewHost.SessionState.aMJ, store.aG());
            Assert.True(host.Tap("Coins"), "wallet");
            host.Frames(5);
            Assert.Contains("The store is not available. Please try again later.", host.Texts());
            Assert.True(host.Tap("Retry"), "Retry");
            host.Frames(10);
            Assert.Equal(IViewHost.SessionState.aMi, store.aG());
            Assert.False(SceneState.Get<App.Screens.WalletErrorScreen>().IsActive());
        }

        // The sign-up gift arrives once.
        [Fact]
        public void SignUpGiftArrivesOnce()
        {
            Host host = Ready();
            ProfileStore profiles = SceneState.Get<ProfileStore>();
            profiles.LoginOrCreate("rider", "secret");
            Assert.Equal(150, SceneState.Get<HealthEconomy>().GetCoins());
            profiles.LoginOrCreate("rider", "secret");
            profiles.UpdateCurrentCredentials("rider2", "secret");
            Assert.Equal(150, SceneState.Get<HealthEconomy>().GetCoins());
        }

        // The other gifts: Facebook connect and post pay once each; race-finish points pay only
        // once they are worth 5 coins, and then only once.
        [Fact]
        public void GiftsPayOnceAndRacePointsPileUp()
        {
            Host host = Ready();
            HealthEconomy economy = SceneState.Get<HealthEconomy>();
            Assert.Equal(30, economy.GetItemCreditsLite("gfc"));
            Assert.Equal(0, economy.GetItemCreditsLite("gfc"));
            Assert.Equal(20, economy.GetItemCreditsLite("gfp"));
            Assert.Equal(150, economy.GetCoins());

            economy.AddGiftPoints(999);
            economy.AddGiftPoints(1000);
            Assert.Equal(0, economy.CollectGift());
            economy.AddGiftPoints(5000);
            int coins = economy.CollectGift();
            Assert.True(coins >= 5, "gift of " + coins);
            Assert.Equal(150 + coins, economy.GetCoins());
            Assert.Equal(0, economy.CollectGift());
        }
    }
}
