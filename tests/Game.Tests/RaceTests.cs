/*
 * Drives the game from the main menu through level and track selection into a race, then checks
 * what the race is built with. Picking a level lists its tracks, and the picked track sets the
 * config's level, track and game mode. A locked level names the stars still missing and opens once
 * enough stars are recorded. A loaded race waits for the first tap before it runs, and each game
 * mode puts its own rules class on the player's rider.
 */
using System.Linq;
using App;
using App.FriendDuels;
using App.Hud;
using App.RaceResults;
using App.Screens;
using Magic.Game.Common.User;
using Player;
using Startup;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The shared "engine" collection stops xUnit from running these tests in parallel with the
    /// other classes, which use the same static SceneState and Time.
    /// </summary>
    [Collection("engine")]
    public class RaceTests
    {
        /// <summary>
        /// The 5 frames let the level list draw its buttons before the caller taps one. Because it
        /// returns the same host, it can wrap Start.Menu() or be called again after going back to
        /// the main menu.
        /// </summary>
        private static Host LevelSelection(Host host)
        {
            Assert.True(host.Tap("Play"), "Play");
            Assert.True(host.Until<LevelSelectionMenu>(), "level selection");
            host.Frames(5);
            return host;
        }

        // A level opens its tracks; the track picked is the one the race loads.
        [Fact]
        public void PicksLevelAndTrack()
        {
            Host host = LevelSelection(Start.Menu());
            Assert.True(host.Tap("Level 1"));
            Assert.True(host.Until<TrackSelectionScreen>(), "track selection");
            host.Frames(5);
            // The "1-" prefix picks out the track buttons, and the null check skips draw calls
            // that have no text.
            Assert.Equal(new[] { "1-1", "1-2", "1-3", "1-4", "1-5", "1-6", "1-7", "1-8" }, host.Texts().Where(t => t != null && t.StartsWith("1-")).ToArray());
            // The config is read once here and checked again after the track tap, so the test
            // relies on the store updating this same object.
            XmlGameUserConfig config = (XmlGameUserConfig)SceneState.TickGuarded<App.Gameplay.UserConfigStore>().GetConfig();
            Assert.Equal("Level1", config.LevelName);

            Assert.True(host.Tap("1-3"));
            // Track "1-3" is the Distance track, so the config's mode becomes POINTLIMIT.
            Assert.True(host.Until<RaceManager>(), "the race mode");
            Assert.Equal("Distance", config.TrackName);
            Assert.Equal(GameMode.POINTLIMIT, config.GameMode);
        }

        // Levels unlock with the stars earned on the tracks (StarsForUnlock of Level 2 is 6): a
        // locked level tells the stars still missing.
        [Fact]
        public void LevelUnlocksWithStars()
        {
            Host host = LevelSelection(Start.Menu());
            HealthEconomy economy = SceneState.TickGuarded<HealthEconomy>();
            // A fresh menu has 0 stars, so Level 2 (6 needed) opens its info popup instead of its
            // tracks.
            Assert.Equal(0, economy.CurrentStars);
            Assert.True(host.Tap("Level 2"));
            Assert.True(host.Until<LevelInfoScreen>(30), "locked level popup");
            host.Frames(2);
            Assert.Contains("Collect 6 more stars to unlock this level.", host.Texts());
            Assert.True(host.Tap("Close"));
            host.Frames(5);

            // Three tracks at 2 stars each make the 6 that Level 2 needs.
            foreach (string track in new[] { "Sprint", "Points", "Distance" })
            {
                economy.RecordLevelStars(2, 0, "Level1", track);
            }
            // The level list reads the stars when it opens.
            Assert.True(host.Tap("Back"));
            // Leaving for the main menu and opening the level list again makes it read the new
            // stars.
            Assert.True(host.Until<MainMenuState>(), "main menu");
            host.Frames(5);
            LevelSelection(host);
            Assert.True(host.Tap("Level 2"));
            Assert.True(host.Until<TrackSelectionScreen>(), "Level 2's tracks");
            host.Frames(5);
            Assert.Contains("2-1", host.Texts());
            Assert.False(SceneState.TickGuarded<LevelInfoScreen>().IsActive());
        }

        // The picked track loads (scenes, physics, rider, HUD), the start menu starts the
        // race, and the first tap sets it running.
        [Fact]
        public void RaceLoadsAndStarts()
        {
            Host host = Start.Race();
            RaceManager race = SceneState.TickGuarded<RaceManager>();
            Assert.True(SceneState.TickGuarded<RaceFlowState>().IsActive());
            Assert.True(race.GetWorld().IsReady);
            Assert.Equal("Sprint", race.TrackId);
            Assert.NotNull(race.GetWorld().PlayerBiker);
            // The world is loaded and ready, but the race stays inactive until a tap.
            Assert.False(race.GetWorld().IsRaceActive);

            // The first touch at (512, 400) starts the race, and the 5 frames let the control hint
            // close.
            host.Tap(512f, 400f);
            host.Frames(5);
            Assert.True(race.GetWorld().IsRaceActive);
            Assert.False(SceneState.TickGuarded<ControlHintState>().IsActive());
            // The race camera follows the rider from above.
            Assert.True(UnityEngine.GameObject.Find("Camera").transform.position.y > race.GetWorld().PlayerBiker.CamTarget.position.y);
        }

        // The track's game mode picks the rider's mode rules.
        [Theory]
        [InlineData(GameMode.DEFAULT, "SprintGameMode")]
        [InlineData(GameMode.POINTRACE, "PointsGameMode")]
        [InlineData(GameMode.POINTLIMIT, "DistanceGameMode")]
        [InlineData(GameMode.TIMELIMIT, "TimedGameMode")]
        [InlineData(GameMode.CIRCUITRACE, "CircuitGameMode")]
        [InlineData(GameMode.BEACON, "BeaconGameMode")]
        [InlineData(GameMode.MINIMODE_TIMEATTACK, "TimeAttackMode")]
        [InlineData(GameMode.MINIMODE_ARCADE, "ArcadeTrackMode")]
        public void TrackModePicksTheModeRules(GameMode mode, string rules)
        {
            // The returned host is not needed; the race manager is read from SceneState instead.
            Start.Race(mode);
            RaceManager race = SceneState.TickGuarded<RaceManager>();
            Assert.Equal(mode, race.RaceGameMode);
            Assert.Equal(rules, race.GetWorld().PlayerBiker.GetRaceMode().GetType().Name);
        }
    }
}
