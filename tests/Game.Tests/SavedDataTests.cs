using System.Linq;
using App;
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
    /// Issue 22: what is saved on the device survives a restart (a new host on the same data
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

        // Job 28 after a restart: the best run stays the training ghost, a slower run after the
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

        // Jobs 15 and 18 after restarts: the flag held on the home-location screen is the one the
        // registration sends; logging out of that only profile leaves the guest, also after a restart.
        [Fact]
        public void HomeFlagIsSentAtRegistrationAndLogoutKeepsTheGuest()
        {
            string data = Start.NewFolder();
            Host host = Start.Init(data: data);
            Assert.True(host.Until<LicenseMenu>());
            host.Ready().Frames(5);
            Assert.True(host.Tap("Accept"));
            Assert.True(host.Until<LocationSelectState>(10));
            host.Frames(2);
            // The flag other than the one drawn at random for the new profile.
            int location = Profile().Player.Location == 2 ? 1 : 2;
            Rect flag = host.Screen.First(c => c.Text == (location == 2 ? "FlagCH" : "FlagAT")).Rect;
            Input.Hold(flag.center.x, flag.center.y);
            host.Frames(2);
            Input.Release();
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
    }
}
