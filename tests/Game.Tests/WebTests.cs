using System.IO;
using System.Linq;
using App;
using App.FriendDuels;
using App.Gameplay;
using App.States;
using Ads;
using ClientUpdate;
using H;
using Player;
using Plugins.Store;
using Startup;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The web player (RuntimePlatform.WindowsWebPlayer): its start, its purchases through the
    /// Facebook canvas and its saved data in PlayerPrefs.
    /// </summary>
    [Collection("engine")]
    public class WebTests
    {
        private const RuntimePlatform Web = RuntimePlatform.WindowsWebPlayer;

        /// <summary>
        /// Runs frames until the state of type T is active, in real time too: the web player
        /// boots only once the update server's version history has arrived.
        /// </summary>
        private static bool Until<T>(Host host) where T : SceneState
        {
            for (int i = 0; i < 3000; i++)
            {
                if (UnityEngine.Object.FindObjectsOfType<T>().Any(s => s.IsActive()))
                {
                    return true;
                }
                host.Frames(1);
                System.Threading.Thread.Sleep(2);
            }
            return false;
        }

        /// <summary>
        /// Starts the web player and accepts the licence, as Start.Menu does.
        /// </summary>
        private static Host Menu(string data = null)
        {
            Host host = Start.Init(Web, data);
            Assert.True(Until<LicenseMenu>(host), "licence screen");
            host.Ready().Frames(5);
            Assert.True(host.Tap("Accept"), "Accept on the licence screen");
            host.Frames(10);
            return host.Located();
        }

        /// <summary>
        /// A new web player at the main menu, once the economy runs.
        /// </summary>
        private static Host Ready(string data = null)
        {
            AppStore.Reset();
            Host host = Menu(data);
            HealthEconomy economy = SceneState.Get<HealthEconomy>();
            for (int i = 0; i < 900 && !economy.IsRunning(); i++)
            {
                host.Frames(1);
            }
            Assert.True(economy.IsRunning(), "economy running");
            host.Frames(40);
            return host;
        }

        // The web player has no cached version history: it boots on the one the update
        // server answers, and keeps no update cache.
        [Fact]
        public void WebPlayerBootsToTheMainMenu()
        {
            string data = Start.NewFolder();
            Host host = Menu(data);
            Assert.True(SceneState.Get<MainMenuState>().IsActive(), string.Join("|", host.Texts()));
            Assert.Contains("Play", host.Texts());
            Assert.DoesNotContain("Accept", host.Texts());
            Assert.True(SceneState.Get<UpdateManager>().GetParent(), "version history downloaded");
            Assert.False(Directory.Exists(Path.Combine(data, "UpdateManager")));
            Assert.IsType<ServiceBehaviour>(SceneState.Get<IViewHost>());
        }

        // The products come from their Facebook pages; canvas pay never pays.
        [Fact]
        public void WebPurchaseEndsUnpaid()
        {
            Host host = Ready();
            Assert.True(host.Tap("Play"), "Play");
            host.Frames(30);
            Assert.True(host.Tap("Shop"), "Shop");
            host.Frames(30);
            Assert.Contains("100 coins", host.Texts());
            int coins = SceneState.Get<HealthEconomy>().GetCoins();
            Assert.True(host.Tap("EUR 0.99"), string.Join("|", host.Texts()));
            host.Frames(10);
            Assert.Contains("The purchase was not completed.", host.Texts());
            Assert.Equal(coins, SceneState.Get<HealthEconomy>().GetCoins());
            Assert.Empty(SceneState.Get<IViewHost>().GetInventory().Purchases());
        }

        // A product whose Facebook page the server doesn't have: the store is not available and the
        // wallet shows its error.
        [Fact]
        public void UnlistedFacebookProductGivesTheWalletError()
        {
            UpdateTests.Serve(folder => File.Delete(Path.Combine(folder, "fb", "products", "coins_small.html")), () =>
            {
                Host host = Ready();
                Assert.Equal(IViewHost.SessionState.aMJ, SceneState.Get<IViewHost>().aG());
                Assert.True(host.Tap("Play"), "Play");
                host.Frames(30);
                Assert.True(host.Tap("Coins"), "wallet");
                host.Frames(5);
                Assert.Contains("The store is not available. Please try again later.", host.Texts());
            });
        }

        // The profiles and settings are kept in PlayerPrefs, not in files, across a restart.
        [Fact]
        public void ProfileAndSettingsSurviveARestartInPlayerPrefs()
        {
            string data = Start.NewFolder();
            Host host = Menu(data);
            string name = "web" + System.Guid.NewGuid().ToString("N").Substring(0, 8);
            Start.Account(name, "secret1", true, host);
            Assert.True(host.Tap("Settings"), string.Join("|", host.Texts()));
            Assert.True(host.Until<OptionsMenu>(30));
            host.Frames(5);
            Assert.True(host.Tap("Vibration: off"), string.Join("|", host.Texts()));
            host.Key(KeyCode.Escape);
            host.Frames(10);
            Assert.Empty(Directory.GetFiles(data, "*.xml"));
            Assert.True(PlayerPrefs.HasKey("XmlUserConfig") && PlayerPrefs.HasKey("XmlProfiles"));

            Assert.True(Until<MainMenuState>(Start.Init(Web, data)));
            Assert.Equal(name, SceneState.TickGuarded<ProfileStore>().GetCurrentProfile().Player.Nickname);
            Assert.True(((XmlGameUserConfig)SceneState.TickGuarded<UserConfigStore>().GetConfig()).Vibration);
            Assert.True(((XmlGameUserConfig)SceneState.TickGuarded<UserConfigStore>().GetConfig()).AcceptedLicense);
        }
    }
}
