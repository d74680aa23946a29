using System.Linq;
using App;
using App.Achievements;
using App.FriendDuels;
using App.Gameplay;
using App.Hud;
using App.RaceResults;
using App.States;
using Player;
using Startup;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// What is saved on the device survives a restart (a new host on the same data
    /// folder): the offline profile's ghost and achievements, the logout, the home flag; the coin
    /// label, health over time and the quick-help texts.
    /// </summary>
    [Collection("engine")]
    public class SavedDataTests
    {
        /// <summary>
        /// From the main menu: the race of track 1-1, driven (after delay frames) to the results;
        /// returns the run's time.
        /// </summary>
        private static int Run(Host host, int delay)
        {
            host.ToRace("1-1").Drive(700, delay);
            Assert.True(host.Until<RaceResultScreen>(300), "results");
            host.Frames(80);
            return SceneState.TickGuarded<RaceManager>().GetWorld().ng.B().GetCheckpointTotal();
        }

        // After a restart the best run stays the training ghost, a slower run after the
        // restart doesn't replace it, and Replay ghost plays it back with its time.
        [Fact]
        public void BestRunGhostIsKeptAndReplayedAfterARestart()
        {
            string data = Start.NewFolder();
            int best = Run(Start.Menu(data: data), 0);

            Host host = Start.Init(data: data);
            Assert.True(host.Until<MainMenuState>(900), "main menu after the restart");
            host.Ready().Frames(5);
            Assert.True(Run(host, 60) > best, "slower run");
            Assert.True(host.Tap("Back"), "Back");
            for (int i = 0; i < 400 && !host.Texts().Contains("Ghosts"); i++)
            {
                host.Frames(1);
            }
            Assert.True(host.Tap("Ghosts"), "Ghosts");
            Assert.True(host.Until<App.GhostTrainingState>(5), "training ghost");
            host.Frames(2);
            Assert.True(host.Tap("Replay ghost"), "Replay ghost");
            Assert.True(host.Until<RaceRacingState>(30), "replay racing");
            try
            {
                Assert.True(SceneState.TickGuarded<RaceManager>().aK(), "replay session");
                Assert.True(host.Until<RaceResultScreen>(1500), "end of the replay");
                Assert.Equal(best, SceneState.TickGuarded<RaceManager>().GetWorld().ng.B().GetCheckpointTotal());
            }
            finally
            {
                Time.timeScale = 1f;
            }
        }

        private static Magic.Game.Common.Profile.XmlProfile Profile()
        {
            return SceneState.TickGuarded<ProfileStore>().GetCurrentProfile();
        }

        // After restarts the flag held on the home-location screen is the one the
        // registration sends; logging out of that only profile leaves the guest, also after a restart.
        [Fact]
        public void HomeFlagIsSentAtRegistrationAndLogoutKeepsTheGuest()
        {
            string data = Start.NewFolder();
            Host host = Start.LocationScreen(data);
            // The flag other than the one drawn at random for the new profile.
            int location = Profile().Player.Location == 2 ? 1 : 2;
            host.HoldFlag(location == 2 ? "FlagCH" : "FlagAT");
            Assert.True(host.Tap("OK"));
            host.Frames(5);

            host = Start.Init(data: data);
            Assert.True(host.Until<MainMenuState>(900), "main menu after the restart");
            Assert.Equal(location, Profile().Player.RawLocation);
            string name = "H" + System.Guid.NewGuid().ToString("N").Substring(0, 10);
            Start.Account(name, "secret1", true, host);
            Assert.Equal(location, Start.Server.Accounts.Find(name).Location);

            Assert.True(host.Tap("Logout"), string.Join("|", host.Texts()));
            Assert.True(host.TapLast("OK"));
            host.Frames(60);
            Assert.True(Profile().IsDefaultProfile);
            Assert.True(host.Texts().Contains("Login"), string.Join("|", host.Texts()));

            Assert.True(Start.Init(data: data).Until<MainMenuState>(900), "main menu after the restart");
            Assert.True(Profile().IsDefaultProfile);
        }

        /// <summary>
        /// From the main menu: the race of track 1-1, ridden off the road's edge twice (two crashes,
        /// as RaceEndTests does), then on to the finish and the results.
        /// </summary>
        private static void CrashAndFinish(Host host)
        {
            host.ToRace("1-1");
            RaceManager race = SceneState.TickGuarded<RaceManager>();
            host.Tap(512f, 400f);
            GameModeBase rules = race.GetWorld().PlayerBiker.GetRaceMode();
            for (int crash = 1; crash <= 2; crash++)
            {
                host.Crash();
                Assert.Equal(crash, rules.GetLapCount());
                // Back at the gate 0.5 s later.
                host.Frames(20);
            }
            host.Drive();
            Assert.True(host.Until<RaceResultScreen>(300), "results");
        }

        /// <summary>
        /// Runs frames till the health reaches health (at most 6000); returns the frames run.
        /// </summary>
        private static int FramesTill(Host host, int health)
        {
            int frames = 0;
            for (; frames < 6000 && SceneState.TickGuarded<HealthEconomy>().CurrentHealth() < health; frames++)
            {
                host.Frames(1);
            }
            return frames;
        }

        /// <summary>
        /// The user bar's coin label: the label drawn before the wallet button.
        /// </summary>
        private static string Coins(Host host)
        {
            return host.Screen[host.Screen.FindIndex(c => c.Text == "Coins") - 1].Text;
        }

        // After a crash, health comes back in the menus at the armour's 20 points an hour;
        // Heal and an item bought in the shop change the coin label at once; the coins spent
        // count towards the spending achievement, also after a restart.
        [Fact]
        public void HealthComesBackAndTheCoinLabelFollowsRepairAndPurchase()
        {
            string data = Start.NewFolder();
            Host host = Start.Menu(data: data);
            CrashAndFinish(host);
            HealthEconomy economy = SceneState.TickGuarded<HealthEconomy>();
            Assert.Equal(80, economy.CurrentHealth());
            // Back from the results and the race start menu to the track selection.
            for (int i = 0; i < 2; i++)
            {
                host.Frames(160);
                Assert.True(host.Tap("Back"), string.Join("|", host.Texts()));
            }
            Assert.True(host.Until<TrackSelectionScreen>(300), "track selection");
            // An hour to repair: the "repaired" notification waits with its texts.
            Plugins.Notifications.LocalNotifications.Pending repaired = Plugins.Notifications.LocalNotifications.Scheduled.Last();
            Assert.Equal(new[] { "Your armour is repaired", "Armour repaired" }, new[] { repaired.Ticker, repaired.Title });
            FramesTill(host, 81);
            // A point every 180 s: 5400 frames, give or take the economy's update once a second.
            Assert.InRange(FramesTill(host, 82), 5370, 5430);

            int coins = economy.GetCoins();
            int cost = economy.CoinsToFullHeal();
            Assert.Equal(coins.ToString(), Coins(host));
            Assert.True(host.Tap("Heal"), "Heal");
            host.Frames(10);
            Assert.True(host.Tap("OK"), "OK");
            host.Frames(2);
            Assert.Equal(100, economy.CurrentHealth());
            Assert.Equal((coins - cost).ToString(), Coins(host));
            Assert.DoesNotContain(repaired, Plugins.Notifications.LocalNotifications.Scheduled);
            Assert.True(host.Tap("Shop"), "Shop");
            host.Frames(30);
            Assert.True(host.Tap("Buy"), "Buy");
            host.Frames(10);
            Assert.True(host.Tap("OK"), "OK on the confirmation");
            host.Frames(10);
            Assert.Equal((coins - cost - 80).ToString(), Coins(host));

            Assert.True(Start.Init(data: data).Until<MainMenuState>(900), "main menu after the restart");
            Assert.Equal(cost + 80, SceneState.TickGuarded<AchievementManager>().GetTriggeredProgress(73));
        }

        // The quick help ("?") of each menu screen that offers it shows that screen's text.
        [Fact]
        public void QuickHelpShowsTextOnEveryMenuScreen()
        {
            Host host = Start.Menu();
            string[] taps = { "Play", "Level 1", "Settings", "Rider", "Shop" };
            string[] helps = { "Pick a level", "Pick a track", "Set the language", "Your bikes", "Buy coins" };
            for (int i = 0; i < taps.Length; i++)
            {
                // Rider and Shop are opened after Back from the screen before.
                if (i > 2)
                {
                    Assert.True(host.Tap("Back"), "Back");
                    host.Frames(30);
                }
                Assert.True(host.Tap(taps[i]), taps[i]);
                host.Frames(30);
                Assert.True(host.Tap("?"), "? after " + taps[i]);
                Assert.True(host.Until<QuickHelpScreen>(5), "quick help after " + taps[i]);
                Assert.Contains(host.Texts(), t => t.StartsWith(helps[i]));
                Assert.True(host.Tap("OK"));
                host.Frames(5);
            }
        }
    }
}
