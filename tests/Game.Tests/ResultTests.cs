using System;
using System.Collections.Generic;
using System.Linq;
using App;
using App.Achievements;
using App.Hud;
using App.RaceResults;
using Magic.Game.Common.User;
using Player;
using Startup;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Issue 10, after the race: jobs 25 (results, stars, rewards, next track), 27 (replay), 28 (ghosts).
    /// </summary>
    [Collection("engine")]
    public class ResultTests
    {
        /// <summary>
        /// Taps the screen to start the loaded race, holds the throttle till the mode ends and
        /// runs on to the results screen.
        /// </summary>
        private static Rect Finish(Host host)
        {
            RaceManager race = SceneState.TickGuarded<RaceManager>();
            host.Tap(512f, 400f);
            Rect throttle = (race.ResetSubstate() as ControlSchemeSelector).MarkDirty().GetThrottleButton().Bounds;
            Input.Hold(throttle.center.x, Screen.height - throttle.center.y);
            GameModeBase rules = race.GetWorld().PlayerBiker.GetRaceMode();
            for (int i = 0; i < 700 && !rules.IsCompleted(); i++)
            {
                host.Frames(1);
            }
            Input.Release();
            Assert.True(rules.IsCompleted(), "race finished");
            Assert.True(host.Until<RaceResultScreen>(120), "results");
            host.Frames(80);
            return throttle;
        }

        /// <summary>
        /// Waits for the reloaded race's start menu and starts the race.
        /// </summary>
        private static void StartAgain(Host host)
        {
            for (int i = 0; i < 400 && !host.Texts().Contains("Start"); i++)
            {
                host.Frames(1);
            }
            Assert.True(host.Tap("Start"), "start menu of the reloaded race");
            Assert.True(host.Until<RaceRacingState>(30), "racing again");
        }

        // Job 25: the finished Sprint shows its time and both stars (finish, under 60 s), the
        // stars are kept in the profile and the rewards tab lists them.
        [Fact]
        public void FinishedRaceShowsResultStarsAndRewards()
        {
            Host host = Start.Race();
            Finish(host);
            List<string> texts = host.Texts();
            Assert.Contains("Level 1 1-1", texts);
            Assert.Contains(texts, t => t.StartsWith("0:1"));
            Assert.Equal(2, SceneState.TickGuarded<HealthEconomy>().GetLevelTrackStars("Level1", "Sprint"));
            Assert.True(host.Tap("Rewards"));
            host.Frames(2);
            Assert.Contains("2/2 Stars", host.Texts());
        }

        // Job 27: Replay on the results plays the recorded input back: the replay reaches the
        // finish with the run's own time and returns to the results.
        [Fact]
        public void ReplayPlaysTheRunBackAtTheOfferedSpeeds()
        {
            Host host = Start.Race();
            Finish(host);
            int time = SceneState.TickGuarded<RaceManager>().GetWorld().ng.B().GetCheckpointTotal();
            Assert.True(host.Tap("Replay"));
            Assert.True(host.Until<RaceRacingState>(30), "replay racing");
            try
            {
                host.Frames(60);
                Assert.True(SceneState.TickGuarded<RaceManager>().aK(), "replay session");
                Assert.True(host.Until<RaceResultScreen>(800), "results after the replay");
                Assert.Equal(time, SceneState.TickGuarded<RaceManager>().GetWorld().ng.B().GetCheckpointTotal());
            }
            finally
            {
                Time.timeScale = 1f;
            }
        }

        // Job 28 (part): the best run is kept in the profile as the training ghost of its
        // track, weather and mode, with its time.
        [Fact]
        public void BestRunIsKeptAsTrainingGhost()
        {
            Host host = Start.Race();
            Finish(host);
            RaceManager race = SceneState.TickGuarded<RaceManager>();
            XmlGameOfflineProfile profile = (XmlGameOfflineProfile)SceneState.TickGuarded<App.States.OfflineProfileStore>().GetCurrentOfflineProfile();
            XmlGameOfflineProfile.GhostDataPair ghost = profile.GetTrainingGhost("Sprint", race.Weather, GameMode.DEFAULT);
            Assert.NotNull(ghost);
            Assert.Equal(race.GetWorld().ng.B().GetCheckpointTotal(), ghost.Time);
            RaceRecord record;
            Assert.True(RaceRecord.TryLoad(ghost.Data, out record), "saved run reads back");
            Assert.Equal(ghost.Time, record.GetCheckpointTotal());
        }

        // Job 25: Next on the results loads the level's next track (1-2) and its race starts.
        [Fact]
        public void NextStartsTheNextTrack()
        {
            Host host = Start.Race();
            Finish(host);
            Assert.True(host.Tap("Next"));
            StartAgain(host);
            Assert.Equal("Points", SceneState.TickGuarded<RaceManager>().TrackId);
        }

        // Job 28: with the ghost shown, the track reloaded for a new run (as Next does) brings
        // the best run back as a ghost biker that races beside the rider.
        [Fact]
        public void BestRunRacesAsGhostBesideTheRider()
        {
            Host host = Start.Race();
            Finish(host);
            ((XmlGameUserConfig)SceneState.TickGuarded<App.Gameplay.UserConfigStore>().GetConfig()).ShowGhost = true;
            RaceManager race = SceneState.TickGuarded<RaceManager>();
            XmlGameLevel level = ((XmlGameEdition)SceneState.TickGuarded<Ads.AppSettings>().edition).GetLevel("Level1");
            race.StartTrackAndLoad(level, level.Tracks[0]);
            StartAgain(host);
            Assert.Equal(2, race.GetWorld().Bikers.Count);
            host.Tap(512f, 400f);
            host.Frames(200);
            Assert.True(race.GetWorld().Bikers[1].GetSpeed() > 1f, "ghost rides");
        }

        // Job 27: taps on the replay panel's Faster and Slower buttons change the replay speed.
        [Fact]
        public void ReplaySpeedFollowsTheFasterAndSlowerTaps()
        {
            Host host = Start.Race();
            Finish(host);
            Assert.True(host.Tap("Replay"));
            Assert.True(host.Until<RaceRacingState>(30), "replay racing");
            try
            {
                host.Frames(10);
                float speed = Time.timeScale;
                // The replay panel's Faster button (bottom right), then Slower (bottom left).
                host.Tap(938f, 706f);
                host.Frames(2);
                Assert.Equal(2f * speed, Time.timeScale);
                host.Tap(82f, 706f);
                host.Frames(2);
                Assert.Equal(speed, Time.timeScale);
            }
            finally
            {
                Time.timeScale = 1f;
            }
        }
    }
}
