using System;
using System.Linq;
using App;
using App.Achievements;
using App.Hud;
using App.RaceResults;
using Player;
using Startup;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// A logged-in player's ranked race (entry, submit, leaderboard) and a ghost chosen by rank
    /// from the server.
    /// </summary>
    [Collection("engine")]
    public class RankedTests
    {
        /// <summary>
        /// Registers a new account, starts the tournament race of the track through the race entry
        /// at the server, holds the throttle (after the given frames) to the finish and waits for
        /// the results after the submit.
        /// </summary>
        private Host RankedRace(string name, string track = "1-1", int delay = 0)
        {
            Host host = Start.Account(name, "secret1", true);
            host.StartMenu(track);
            Assert.Equal(Magic.Game.Common.User.RaceType.TOURNAMENT, SceneState.TickGuarded<RaceManager>().GetNextSibling());
            host.TakeEntered();
            Assert.True(host.Tap("Start"), "Start");
            host.WaitFor(() => host.Until<RaceRacingState>(1));
            Assert.Contains("RaceEntryState", host.TakeEntered());
            RaceManager race = SceneState.TickGuarded<RaceManager>();
            GameModeBase rules = host.Drive(700, delay);
            Assert.True(rules.IsCompleted(), "race finished: active=" + race.GetWorld().IsRaceActive + " failed=" + rules.IsFailed() + " elapsed=" + rules.GetElapsedTime() + " entered=" + string.Join(",", host.TakeEntered()));
            host.WaitFor(() => host.Until<RaceResultScreen>(1));
            Assert.Contains("BillingCheckState", host.TakeEntered());
            host.Frames(80);
            return host;
        }

        /// <summary>
        /// From the results: Back to the race start menu, then its Ghosts choice.
        /// </summary>
        private static void OpenGhostChoice(Host host)
        {
            Assert.True(host.Tap("Back"), "Back");
            for (int i = 0; i < 400 && !host.Texts().Contains("Ghosts"); i++)
            {
                host.Frames(1);
            }
            Assert.True(host.Tap("Ghosts"), "Ghosts");
            Assert.True(host.Until<GhostReplayState>(5), "ghost choice");
        }

        /// <summary>
        /// On the ghost choice: the ghost type turned to "By rank" and rank 1 typed.
        /// </summary>
        private static void PickRankOne(Host host)
        {
            while (!host.Texts().Contains("By rank"))
            {
                Assert.True(host.Tap("Ghost"));
                host.Frames(2);
            }
            GUI.DrawCall field = host.Screen.First(c => c.Kind == "TextField");
            host.Tap(field.Rect.center.x, field.Rect.center.y);
            host.Type("1");
        }

        // The logged-in player's tournament race is entered at the server, raced, submitted,
        // and its time stands on the Ranking tab at the rank the server gives it.
        [Fact]
        public void RankedRaceIsSubmittedAndShownOnTheRanking()
        {
            string name = "rk" + Guid.NewGuid().ToString("N").Substring(0, 6);
            Host host = RankedRace(name);
            string time = SceneState.TickGuarded<RaceManager>().SetStartState(SceneState.TickGuarded<RaceManager>().GetWorld().ng.B().GetCheckpointTotal());
            Assert.True(host.Tap("Ranking"), "Ranking tab");
            host.Frames(5);
            var texts = host.Texts();
            int at = texts.IndexOf(name);
            Assert.True(at > 0, "own row");
            GameServer.Board board = Start.Server.Ranking.Data.Boards.Values.First(b => b.Entries.Any(e => e.Player == name));
            Assert.Equal((board.Entries.FindIndex(e => e.Player == name) + 1).ToString(), texts[at - 1]);
            Assert.Equal(time, texts[at + 2]);
        }

        // Two players' results on the Points track 1-2 (negative without a gate passed)
        // stand ranked on its Ranking tab, the lower value first.
        [Fact]
        public void PointsResultsStandRankedOnTheRanking()
        {
            string first = "pa" + Guid.NewGuid().ToString("N").Substring(0, 6);
            string second = "pb" + Guid.NewGuid().ToString("N").Substring(0, 6);
            RankedRace(first, "1-2");
            int firstValue = SceneState.TickGuarded<RaceManager>().GetWorld().ng.B().GetCheckpointTotal();
            Host host = RankedRace(second, "1-2", 40);
            int secondValue = SceneState.TickGuarded<RaceManager>().GetWorld().ng.B().GetCheckpointTotal();
            Assert.NotEqual(firstValue, secondValue);
            Assert.True(host.Tap("Ranking"), "Ranking tab");
            host.Frames(5);
            var texts = host.Texts();
            int firstRank = int.Parse(texts[texts.IndexOf(first) - 1]);
            int secondRank = int.Parse(texts[texts.IndexOf(second) - 1]);
            Assert.Equal(firstValue < secondValue, firstRank < secondRank);
        }

        // On the start menu's Ghosts choice, the ghost of rank 1 is fetched from the
        // server and its run is raced back to the finish with the board's best time.
        [Fact]
        public void GhostByRankIsFetchedAndRaced()
        {
            Host host = RankedRace("gh" + Guid.NewGuid().ToString("N").Substring(0, 6));
            OpenGhostChoice(host);
            PickRankOne(host);
            host.Frames(2);
            Assert.True(host.Tap("Replay"), "Replay");
            host.WaitFor(() => host.Until<RaceRacingState>(1));
            RaceManager race = SceneState.TickGuarded<RaceManager>();
            try
            {
                Assert.True(race.aK(), "the ghost's run plays");
                Assert.True(host.Until<RaceResultScreen>(1200), "finish of the ghost's run");
                Assert.Equal(Start.Server.Ranking.Data.Boards["t:" + race.StartPosition].Entries[0].Time, race.GetWorld().ng.B().GetCheckpointTotal());
            }
            finally
            {
                Time.timeScale = 1f;
            }
        }

        // A logged-in player who raced track 1-1 turns the ghost on, picks the ghost of
        // rank 1 and starts the race again: the server's best run rides beside the rider.
        [Fact]
        public void GhostPickedByRankIsRacedAgainst()
        {
            Host host = RankedRace("gr" + Guid.NewGuid().ToString("N").Substring(0, 6));
            OpenGhostChoice(host);
            host.Frames(2);
            Assert.True(host.Tap("Ghost: off"));
            Assert.Contains("Ghost: on", host.Texts());
            PickRankOne(host);
            Assert.True(host.Tap("Back"), "Back");
            host.Frames(5);
            Assert.True(host.Tap("Start"), string.Join("|", host.Texts()));
            host.WaitFor(() => host.Until<RaceRacingState>(1));
            RaceManager race = SceneState.TickGuarded<RaceManager>();
            Assert.Equal(2, race.GetWorld().Bikers.Count);
            host.Tap(512f, 400f);
            host.Frames(200);
            Assert.True(race.GetWorld().Bikers[1].GetSpeed() > 1f, "ghost rides");
        }
    }
}
