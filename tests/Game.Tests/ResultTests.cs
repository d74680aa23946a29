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
    /// After the race: results, stars, rewards, next track, replay and ghosts.
    /// </summary>
    [Collection("engine")]
    public class ResultTests
    {
        /// <summary>
        /// Taps the screen to start the loaded race, holds the throttle till the mode ends (letting
        /// go of it for coast frames after the first 100) and runs on to the results screen.
        /// </summary>
        private static Rect Finish(Host host, int coast = 0)
        {
            RaceManager race = SceneState.TickGuarded<RaceManager>();
            host.Tap(512f, 400f);
            Rect throttle = (race.ResetSubstate() as ControlSchemeSelector).MarkDirty().GetThrottleButton().Bounds;
            Input.Hold(throttle.center.x, Screen.height - throttle.center.y);
            GameModeBase rules = race.GetWorld().PlayerBiker.GetRaceMode();
            for (int i = 0; i < 700 + coast && !rules.IsCompleted(); i++)
            {
                if (i == 100 && coast > 0)
                {
                    Input.Release();
                }
                if (i == 100 + coast && coast > 0)
                {
                    Input.Hold(throttle.center.x, Screen.height - throttle.center.y);
                }
                host.Frames(1);
            }
            Input.Release();
            Assert.True(rules.IsCompleted(), "race finished");
            host.WaitFor(() => host.Until<RaceResultScreen>(1));
            Assert.True(host.Until<RaceResultScreen>(1), "results");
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

        // The finished Sprint shows its time and both stars (finish, under 60 s), the
        // stars are kept in the profile and the rewards tab lists them and the race's coin gift.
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
            Assert.Contains("2/2 stars", host.Texts());
            Assert.Contains(host.Texts(), t => t.EndsWith(" coins"));
        }

        // Replay on the results plays the recorded input back: the replay reaches the
        // finish with the run's own time and returns to the results; it can be watched again,
        // and watching brings no gift points.
        [Fact]
        public void ReplayPlaysTheRunBackWithItsTimeAndNoGiftPoints()
        {
            Host host = Start.Race();
            Finish(host);
            int time = SceneState.TickGuarded<RaceManager>().GetWorld().ng.B().GetCheckpointTotal();
            Ads.ItemCounts items = SceneState.Get<H.IViewHost>().GetInventory().Items();
            int gift = items.GetCount(HealthEconomy.GiftPendingKey);
            try
            {
                for (int replay = 0; replay < 2; replay++)
                {
                    // The gift notice of the finish leaves after its 5 s.
                    host.Frames(160);
                    Assert.True(host.Tap("Replay"));
                    Assert.True(host.Until<RaceRacingState>(30), "replay racing");
                    host.Frames(60);
                    Assert.True(SceneState.TickGuarded<RaceManager>().aK(), "replay session");
                    Assert.True(host.Until<RaceResultScreen>(800), "results after the replay");
                    Assert.Equal(time, SceneState.TickGuarded<RaceManager>().GetWorld().ng.B().GetCheckpointTotal());
                    Assert.Equal(gift, items.GetCount(HealthEconomy.GiftPendingKey));
                }
            }
            finally
            {
                Time.timeScale = 1f;
            }
        }

        // The best run is kept in the profile as the training ghost of its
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

        // Next on the results loads the level's next track (1-2) and its race starts.
        [Fact]
        public void NextStartsTheNextTrack()
        {
            Host host = Start.Race();
            Finish(host);
            Assert.True(host.Tap("Next"));
            StartAgain(host);
            Assert.Equal("Points", SceneState.TickGuarded<RaceManager>().TrackId);
        }

        // With the ghost shown, the track reloaded for a new run (as Next does) brings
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

        /// <summary>
        /// On the race start menu, opens the Ghosts choice and waits
        /// for the ghost state T.
        /// </summary>
        private static void OpenGhosts<T>(Host host) where T : SceneState
        {
            for (int i = 0; i < 400 && !host.Texts().Contains("Ghosts"); i++)
            {
                host.Frames(1);
            }
            Assert.True(host.Tap("Ghosts"), "Ghosts");
            Assert.True(host.Until<T>(5), "ghost choice");
            host.Frames(2);
        }

        /// <summary>
        /// Registers a new account and opens the race start menu of track 1-1 (a tournament race);
        /// with race, starts the race.
        /// </summary>
        private static Host RankedStart(string name, bool race)
        {
            Host host = Start.Account(name, "secret1", true);
            host.StartMenu("1-1");
            if (race)
            {
                Assert.True(host.Tap("Start"), "Start");
                host.WaitFor(() => host.Until<RaceRacingState>(1));
            }
            return host;
        }

        /// <summary>
        /// On the race start menu: Ghosts, the ghost type of that label, the typed text, then
        /// Replay; returns the time of the fetched ghost's run, played back to the finish.
        /// </summary>
        private static int FetchGhost(Host host, string label, string text)
        {
            OpenGhosts<GhostReplayState>(host);
            while (!host.Texts().Contains(label))
            {
                Assert.True(host.Tap("Ghost"));
                host.Frames(2);
            }
            GUI.DrawCall field = host.Screen.First(c => c.Kind == "TextField");
            host.Tap(field.Rect.center.x, field.Rect.center.y);
            host.Type(new string('\b', 8) + text);
            Assert.True(host.Tap("Replay"), "Replay");
            host.WaitFor(() => host.Until<RaceRacingState>(1));
            RaceManager race = SceneState.TickGuarded<RaceManager>();
            try
            {
                Assert.True(race.aK(), "the ghost's run plays");
                Assert.True(host.Until<RaceResultScreen>(1500), "finish of the ghost's run");
                return race.GetWorld().ng.B().GetCheckpointTotal();
            }
            finally
            {
                Time.timeScale = 1f;
            }
        }

        // Another player's run (slower than the player's own) is submitted; typed "By name"
        // on the ghost choice, it is fetched from the server and raced back to the finish with its
        // time. "By time" with that time (rounded up to tenths) fetches the same run.
        [Fact]
        public void GhostByNameIsFetchedAndRaced()
        {
            string other = "gn" + Guid.NewGuid().ToString("N").Substring(0, 6);
            Finish(RankedStart(other, true), 60);
            int time = SceneState.TickGuarded<RaceManager>().GetWorld().ng.B().GetCheckpointTotal();
            Host host = RankedStart("gm" + Guid.NewGuid().ToString("N").Substring(0, 6), true);
            Finish(host);
            Assert.True(SceneState.TickGuarded<RaceManager>().GetWorld().ng.B().GetCheckpointTotal() < time, "own run is faster");
            Assert.True(host.Tap("Back"), "Back");
            Assert.Equal(time, FetchGhost(host, "By name", other));
            int tenths = (time + 99) / 100;
            host = RankedStart("gt" + Guid.NewGuid().ToString("N").Substring(0, 6), false);
            Assert.Equal(time, FetchGhost(host, "By time", tenths / 600 + ":" + (tenths / 10 % 60).ToString("00") + "." + tenths % 10));
        }

        // Delete on the training ghost screen removes the best run kept as ghost, and
        // its replay can no longer be started.
        [Fact]
        public void TrainingGhostIsDeleted()
        {
            Host host = Start.Race();
            Finish(host);
            RaceManager race = SceneState.TickGuarded<RaceManager>();
            XmlGameOfflineProfile profile = (XmlGameOfflineProfile)SceneState.TickGuarded<App.States.OfflineProfileStore>().GetCurrentOfflineProfile();
            Assert.NotNull(profile.GetTrainingGhost("Sprint", race.Weather, GameMode.DEFAULT));
            Assert.True(host.Tap("Back"), "Back");
            OpenGhosts<GhostTrainingState>(host);
            Assert.True(host.Tap("Delete ghost"), "Delete ghost");
            host.Frames(2);
            Assert.Null(profile.GetTrainingGhost("Sprint", race.Weather, GameMode.DEFAULT));
            Assert.False(SceneState.TickGuarded<GhostTrainingState>().ButtonReplayOwnGhost.IsEnabled());
        }

        // Taps on the replay panel's Faster and Slower buttons change the replay speed.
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
