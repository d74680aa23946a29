using System.Linq;
using System.Reflection;
using App;
using App.Achievements;
using App.Gameplay;
using App.Hud;
using App.RaceResults;
using Magic.Game.Common.User;
using Player;
using Startup;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("engine")]
    public class PauseTests
    {
        /// <summary>
        /// Starts a Sprint race, lets it run and pauses it with Esc.
        /// </summary>
        private static Host Paused(out GameModeBase rules)
        {
            Host host = Start.Race();
            host.Tap(512f, 400f);
            host.Frames(60);
            rules = SceneState.TickGuarded<RaceManager>().GetWorld().PlayerBiker.GetRaceMode();
            host.Key(KeyCode.Escape);
            Assert.True(host.Until<RaceSummaryState>(10), "pause menu");
            return host;
        }

        // Esc stops the race clock; Resume counts 3, 2, 1 on real time (the paused race's
        // time scale is 0) and the race goes on.
        [Fact]
        public void ResumeCountsDownAndTheRaceGoesOn()
        {
            GameModeBase rules;
            Host host = Paused(out rules);
            float paused = rules.GetElapsedTime();
            host.Frames(30);
            Assert.Equal(paused, rules.GetElapsedTime());
            Assert.True(host.Tap("Resume"));
            Assert.True(host.Until<RaceResumeScreen>(10), "resume countdown");
            Assert.Contains("3", host.Texts());
            host.Frames(100);
            Assert.False(SceneState.TickGuarded<RaceResumeScreen>().IsActive());
            Assert.Equal(1f, Time.timeScale);
            Assert.True(rules.GetElapsedTime() > paused);
        }

        // Restart builds the race again from its start (the touch controls found anew).
        [Fact]
        public void RestartRunsTheRaceAgain()
        {
            GameModeBase rules;
            Host host = Paused(out rules);
            Assert.True(host.Tap("Restart"));
            Assert.True(host.Until<RaceRacingState>(30), "racing again");
            host.Frames(5);
            host.Tap(512f, 400f);
            host.Frames(60);
            RaceManager race = SceneState.TickGuarded<RaceManager>();
            Assert.True(race.GetWorld().IsRaceActive);
            Assert.InRange(race.GetWorld().PlayerBiker.GetRaceMode().GetElapsedTime(), 0.1f, 1.5f);
        }

        // Quit leaves the race for the menu screen play started from (the track
        // selection), Back for the race start menu.
        [Theory]
        [InlineData("Quit", "1-1")]
        [InlineData("Back", "Start")]
        public void QuitAndBackLeaveTheRace(string button, string shown)
        {
            GameModeBase rules;
            Host host = Paused(out rules);
            Assert.True(host.Tap(button));
            host.Frames(30);
            Assert.Contains(shown, host.Texts());
            Assert.False(SceneState.TickGuarded<RaceRacingState>().IsActive());
            Assert.Equal(1f, Time.timeScale);
        }

        // A race left by Back is sent to the server as unfinished, with the results of the
        // next race, which is sent as finished.
        [Fact]
        public void RaceLeftByBackIsSentAsUnfinished()
        {
            GameModeBase rules;
            Host host = Paused(out rules);
            int sent = Start.Server.Shop.Data.AdStats.Count;
            Assert.True(host.Tap("Back"));
            host.Frames(30);
            Assert.True(host.Tap("Start"), "Start");
            Assert.True(host.Until<RaceRacingState>(), "racing");
            Assert.True(host.Drive().IsCompleted(), "race finished");
            // Field 8 of a race line is its finished flag.
            System.Func<string[]> finished = () => Start.Server.Shop.Data.AdStats.Skip(sent).Where(r => r.Line.StartsWith("race;")).Select(r => r.Line.Split(';')[8]).ToArray();
            host.WaitFor(() => finished().Length >= 2);
            Assert.Equal(new[] { "0", "1" }, finished());
        }

        // The OS pausing the app pauses the race; its return leaves the pause menu up.
        [Fact]
        public void AppPauseOpensThePauseMenu()
        {
            Host host = Start.Race();
            host.Tap(512f, 400f);
            host.Frames(60);
            host.Pause();
            host.Resume();
            Assert.True(SceneState.TickGuarded<RaceSummaryState>().IsActive());
            Assert.Contains("Resume", host.Texts());
            Assert.Equal(0f, Time.timeScale);
        }

        // A race with a starting time limit (every race type but training, here the
        // tournament race of a logged-in player) disqualifies for timeout when it runs out; the
        // screen gives the reason and offers Retry and Back.
        [Theory]
        [InlineData("Retry")]
        [InlineData("Back")]
        public void TimeoutDisqualifies(string button)
        {
            Host host = Start.Account("to" + System.Guid.NewGuid().ToString("N").Substring(0, 8), "secret1", true);
            host.StartMenu("1-1");
            Assert.True(host.Tap("Start"), "Start");
            host.WaitFor(() => host.Until<RaceRacingState>(1));
            host.Tap(512f, 400f);
            Assert.True(host.Until<DisqualifiedScreen>(20500), "disqualified");
            Assert.Equal(DisqualifiedScreen.DisqualifiedReason.REASON_TIMEOUT, SceneState.TickGuarded<DisqualifiedScreen>().reason);
            Assert.Contains("Disqualified: the time to race is over.", host.Texts());
            host.TakeEntered();
            Assert.True(host.Tap(button));
            host.Frames(30);
            if (button == "Retry")
            {
                // RaceRouter restarts a tournament race by entering its round at the server.
                Assert.Contains("RaceEntryState", host.TakeEntered());
            }
            else
            {
                Assert.Contains("Start", host.Texts());
            }
            Assert.False(SceneState.TickGuarded<DisqualifiedScreen>().IsActive());
        }
    }
}
