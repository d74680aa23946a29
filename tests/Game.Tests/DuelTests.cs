using System;
using System.Collections.Generic;
using System.Linq;
using App.FriendDuels;
using App.Gameplay;
using App.States;
using Client;
using Magic.Game.Common.User;
using Player;
using Startup;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Friend duels, public duels, leaderboards and the ranked race submit,
    /// against the server stand-in with accounts made through the UI.
    /// </summary>
    [Collection("engine")]
    public class DuelTests
    {
        // B challenges A by name (player search, then the challenge); A logs in, sees the
        // challenge on B's line and accepts it, which starts loading the duel race.
        [Fact]
        public void FriendDuelChallengeIsSeenAndAccepted()
        {
            string a = NewName("A");
            string b = NewName("B");
            Start.Account(a, "secret1", true);

            Host host = Start.Account(b, "secret1", true);
            OpenDuels(host, RaceType.DUEL_FRIEND);
            Assert.True(SceneState.TickGuarded<FriendDuelMenu>().IsActive());
            TypeName(host, a.ToLowerInvariant());
            Assert.True(host.Tap("Challenge"));
            Settle(host);
            Assert.Contains("StateSearchPlayers", host.TakeEntered());
            Assert.Contains(Start.Server.Duels.Data.Duels, d => d.Inviter == b && d.Invitee == a && d.State == 0);

            host = Start.Account(a, "secret1", false);
            OpenDuels(host, RaceType.DUEL_FRIEND);
            Assert.True(host.Texts().Contains(b), string.Join("|", host.Texts()) + " / " + string.Join(",", host.TakeEntered()));
            // B's line: the badge counts one open challenge sent to A, its button accepts it
            Assert.Contains("1", host.Texts());
            Assert.True(host.Tap("Duel"));
            Settle(host);
            Assert.Contains("LoadingScreen", host.TakeEntered());
            H.DuelStatus duel = (H.DuelStatus)SceneState.TickGuarded<App.Hud.RaceManager>().raceSession;
            Assert.Equal(b, duel.alq.ajP);
            Assert.Equal(10, ((XmlGameUserConfig)SceneState.TickGuarded<UserConfigStore>().GetConfig()).RaceType);
            Assert.Contains(Start.Server.Duels.Data.Duels, d => d.Inviter == b && d.Invitee == a && d.State == 1 && d.Id == duel.aLY);
        }

        // The challenger B races the duel first from the duel start screen; A accepts it,
        // races the same duel against B's ghost, faster (B's throttle waits 40 frames), and the
        // duel result shows A as the winner.
        [Fact]
        public void AcceptedFriendDuelIsRacedAndWon()
        {
            string a = NewName("W");
            string b = NewName("L");
            Host host = Challenged(a, b);
            Assert.False(SceneState.TickGuarded<App.Hud.RaceManager>().raceSession.ala);

            host = Start.Account(a, "secret1", false);
            OpenDuels(host, RaceType.DUEL_FRIEND);
            Assert.True(host.Tap("Duel"));
            Settle(host);
            RaceDuel(host, 0);
            H.DuelStatus duel = SceneState.TickGuarded<App.Hud.RaceManager>().raceSession;
            Assert.True(duel.ala);
            host.WaitFor(() => host.Texts().Contains(a));
            // the result: A (player 1, winner) with one win against B, B with none
            Assert.Equal(new[] { a, "1", b, "0" }, host.Texts().Where(t => t == a || t == b || t == "1" || t == "0").Take(4));
            Assert.Contains(Start.Server.Duels.Data.Duels, d => d.Id == duel.aLY && d.State == 2 && d.InviteeTime < d.InviterTime);
        }

        // The challenge is refused before any request for the own nick (any case); a search that
        // finds nobody says so and challenges no one.
        [Fact]
        public void ChallengeOfSelfOrUnknownPlayerIsRefused()
        {
            string a = NewName("S");
            Host host = Start.Account(a, "secret1", true);
            OpenDuels(host, RaceType.DUEL_FRIEND);
            host.TakeEntered();

            TypeName(host, a.ToUpperInvariant());
            Assert.True(host.Tap("Challenge"));
            Settle(host);
            Assert.Contains("You cannot challenge yourself.", host.Texts());
            Assert.DoesNotContain("StateSearchPlayers", host.TakeEntered());
            Assert.True(host.TapLast("OK"));
            host.Frames(10);

            TypeName(host, "zz" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Assert.True(host.Tap("Challenge"));
            Settle(host);
            Assert.Contains("No player found.", host.Texts());
            Assert.DoesNotContain(Start.Server.Duels.Data.Duels, d => d.Inviter == a);
        }

        // The public duel screen asks the server for the duel ranking and shows it; the
        // player is ranked among the players with public-duel wins.
        [Fact]
        public void PublicDuelScreenShowsTheServerRanking()
        {
            string a = NewName("P");
            Host host = Start.Account(a, "secret1", true);
            OpenDuels(host, RaceType.DUEL_PUBLIC);
            Assert.True(SceneState.TickGuarded<PublicDuelState>().IsActive());
            List<QualifyingEntry.RaceSetupInfo> ranking = SceneState.TickGuarded<PublicDuelState>().OnAllLoaded();
            Assert.NotNull(ranking);
            QualifyingEntry.RaceSetupInfo own = ranking.Single(r => r.ajP == a);
            Assert.True(own.ajQ > 0);
            Assert.Contains(a, host.Texts());
            Assert.Contains(own.ajQ.ToString(), host.Texts());
        }

        // Duels are online only: on a guest's track selection a duel button offers the login
        // instead of the duel screen.
        [Fact]
        public void GuestIsOfferedTheLoginForDuels()
        {
            Host host = Start.Menu();
            Assert.True(host.Tap("Play"));
            Assert.True(host.Until<LevelSelectionMenu>());
            host.Frames(5);
            OpenDuels(host, RaceType.DUEL_FRIEND);
            Assert.Contains("Log in or register to race online.", host.Texts());
            Assert.DoesNotContain("FriendDuelMenu", host.TakeEntered());
        }

        // Another player's run kept by the server (here a challenger's friend-duel run)
        // is the public duel's opponent: Start duel races it, the server keeps the result and
        // the duel's finish shows the player, its public-duel wins and the opponent.
        [Fact]
        public void PublicDuelIsRaced()
        {
            string a = NewName("Q");
            string b = NewName("C");
            Host host = Challenged(a, b);

            host = Start.Account(a, "secret1", false);
            OpenDuels(host, RaceType.DUEL_PUBLIC);
            Assert.True(host.Tap("Start duel"));
            Settle(host);
            RaceDuel(host, 0);
            Assert.Equal(RaceType.DUEL_PUBLIC, SceneState.TickGuarded<App.Hud.RaceManager>().GetNextSibling());
            host.WaitFor(() => host.Texts().Contains(a));
            GameServer.PublicDuel played = Assert.Single(Start.Server.Duels.Data.PublicDuels, d => d.Player == a);
            Assert.True(played.Played);
            List<string> texts = host.Texts();
            Assert.Equal(new[] { a, played.Won ? "1" : "0", played.Opponent }, texts.Skip(texts.IndexOf(a)).Take(3));
        }

        // Two accounts whose Facebook users are friends each race track 1-1; on the
        // Ranking tab, Friends connects the profile to Facebook and then shows the Facebook-friends
        // board (FacebookRankingHandler: the friends' ids to the server's friendranking). The
        // second, slower, sees the first's result above its own.
        [Fact]
        public void FacebookFriendsSeeEachOtherOnTheRanking()
        {
            string tag = Guid.NewGuid().ToString("N").Substring(0, 8);
            string a = NewName("F");
            string b = NewName("G");
            Assert.Equal(new[] { a }, FacebookFriendsBoard(a, "1" + tag + ",Fay;2" + tag + ",Gus,installed", 0));
            Assert.Equal(new[] { a, b }, FacebookFriendsBoard(b, "2" + tag + ",Gus;1" + tag + ",Fay,installed", 40));
        }

        private static string NewName(string prefix)
        {
            return prefix + Guid.NewGuid().ToString("N").Substring(0, 9);
        }

        /// <summary>
        /// Registers the account, races track 1-1 (the throttle held after the given frames) to the
        /// results, connects to Facebook as the start program's Facebook user (its setting) through
        /// the Ranking tab's Friends button and returns the names on the Facebook-friends board, top down.
        /// </summary>
        private static List<string> FacebookFriendsBoard(string name, string facebook, int delay)
        {
            Host host = Start.Account(name, "secret1", true);
            host.Facebook(facebook);
            string user = facebook.Split(';')[0].Split(',')[1];
            host.StartMenu("1-1");
            Assert.True(host.Tap("Start"));
            host.WaitFor(() => host.Until<App.RaceResults.RaceRacingState>(1));
            host.Drive(700, delay);
            host.WaitFor(() => host.Until<App.RaceResults.RaceResultScreen>(1));
            host.Frames(80);
            Assert.True(host.Tap("Ranking"));
            host.Frames(5);
            Assert.True(host.Tap("Friends"));
            host.Frames(5);
            Assert.True(host.TapLast("OK"), "connect to Facebook");
            host.WaitFor(() => host.Texts().Any(t => t.Contains("connected with Facebook as " + user)));
            Assert.True(host.TapLast("OK"), "connected");
            host.WaitFor(() => SceneState.TickGuarded<Ads.FacebookRankingHandler>().IsConnected());
            Assert.True(SceneState.TickGuarded<Ads.FacebookRankingHandler>().IsConnected(), "Facebook-friends board");
            // the board the tab draws is the one the handler brought from the server
            List<string> names = SceneState.TickGuarded<Ads.FacebookRankingHandler>().RankedFriends.Select(r => r.ajP).ToList();
            Assert.All(names, n => Assert.Contains(n, host.Texts()));
            return names;
        }

        /// <summary>
        /// Picks Level 1 (the race settings a duel race loads with keep the level) and, on the
        /// track selection, taps the duel button of that race type.
        /// </summary>
        private static void OpenDuels(Host host, RaceType type)
        {
            Assert.True(host.Tap("Level 1"));
            Assert.True(host.Until<TrackSelectionScreen>());
            host.Frames(5);
            Assert.True(host.Tap(type == RaceType.DUEL_PUBLIC ? "Public duel" : "Friend duel"));
            Settle(host);
        }

        /// <summary>
        /// Registers A and B; B challenges A from the friend duels and races the duel first (B's
        /// throttle waits 40 frames).
        /// </summary>
        private static Host Challenged(string a, string b)
        {
            Start.Account(a, "secret1", true);
            Host host = Start.Account(b, "secret1", true);
            OpenDuels(host, RaceType.DUEL_FRIEND);
            TypeName(host, a);
            Assert.True(host.Tap("Challenge"));
            Settle(host);
            RaceDuel(host, 40);
            return host;
        }

        /// <summary>
        /// From the loading duel race: the duel start screen, Start duel, the throttle held (after
        /// the given frames) to the finish, then the submitted duel's finish screen.
        /// </summary>
        private static void RaceDuel(Host host, int delay)
        {
            Assert.True(host.Until<App.Achievements.DuelStartScreen>(900), "duel start screen");
            host.WaitFor(() => host.Texts().Contains("Start duel"));
            Assert.True(host.Tap("Start duel"));
            host.WaitFor(() => host.Until<App.RaceResults.RaceRacingState>(1));
            App.Achievements.GameModeBase rules = host.Drive(700, delay);
            Assert.True(rules.IsCompleted(), "race finished");
            host.WaitFor(() => host.Until<App.Achievements.RaceFinishedState>(1));
            host.Frames(20);
        }

        private static void TypeName(Host host, string name)
        {
            GUI.DrawCall field = host.Screen.First(c => c.Kind == "TextField");
            host.Tap(field.Rect.center.x, field.Rect.center.y);
            host.Type(name);
        }

        /// <summary>
        /// Runs frames, giving the server time, until no transfer is open.
        /// </summary>
        private static void Settle(Host host)
        {
            host.Frames(5);
            host.WaitFor(() => !SceneState.TickGuarded<StateNetworkTransfer>().IsActive());
        }
    }
}
