using System;
using System.Collections.Generic;
using System.Linq;
using App;
using App.Achievements;
using App.FriendDuels;
using App.Gameplay;
using App.RaceResults;
using App.States;
using Client;
using Magic.Game.Common.User;
using Player;
using Startup;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Issue 10, what follows a race: jobs 22 (ranked race), 25 (results), 26 (leaderboards),
    /// 27 (replay), 28 (ghosts), 29 (calendar, track activation), 30 and 31 (duels), 39 (achievements).
    /// </summary>
    [Collection("engine")]
    public class AfterTests
    {
        // Job 39: an achievement earned (half of all stars) shows unlocked on the achievements screen
        // the level selection opens, with its name and text.
        [Fact]
        public void EarnedAchievementShowsOnTheAchievementsScreen()
        {
            Host host = Start.Menu();
            HealthEconomy economy = SceneState.TickGuarded<HealthEconomy>();
            foreach (string track in new[] { "Sprint", "Points", "Distance" })
            {
                economy.RecordLevelStars(3, 0, "Level1", track);
            }
            Core.ControlNode.RaiseRootEvent(new RaceResultScreen2.StarsEarnedEvent { LevelName = "Level1", TrackName = "Distance", NewStars = 3, Stars = new List<XmlStar>() }, true);
            Assert.True(SceneState.TickGuarded<OfflineProfileStore>().GetCurrentOfflineProfile().Achievements.HasTriggeredAchievement((int)AchievementChecker.AchievementId.HalfStars));

            Assert.True(host.Tap("Play"));
            Assert.True(host.Until<LevelSelectionMenu>());
            host.Frames(5);
            Assert.True(host.Tap("Achievements"));
            host.Frames(30);
            AchievementsScreen screen = SceneState.TickGuarded<AchievementsScreen>();
            Assert.True(screen.IsActive());
            Assert.Contains("Welcome", host.Texts());
            Assert.Contains("0 x", host.Texts());
            // The half-stars entry is the 5th icon of the first page: tapping it shows it earned.
            host.Tap(85, 305);
            host.Frames(5);
            Assert.Contains("Half way", host.Texts());
            Assert.Contains("1 x", host.Texts());
        }

        // The counting rules: half the stars rounds up, coins spent add up to 2000 (a store gain
        // doesn't count), the stable-run count is cleared on reset.
        [Fact]
        public void AchievementCountingRules()
        {
            Start.Menu();
            AchievementManager manager = SceneState.TickGuarded<AchievementManager>();
            AchievementChecker checker = SceneState.TickGuarded<AchievementChecker>();
            HealthEconomy economy = SceneState.TickGuarded<HealthEconomy>();
            Func<int, bool> triggered = id => SceneState.TickGuarded<OfflineProfileStore>().GetCurrentOfflineProfile().Achievements.HasTriggeredAchievement(id);

            // 18 stars in all: 8 are not half, 9 are.
            economy.RecordLevelStars(3, 0, "Level1", "Sprint");
            economy.RecordLevelStars(3, 0, "Level1", "Points");
            economy.RecordLevelStars(2, 0, "Level1", "Distance");
            Core.ControlNode.RaiseRootEvent(new RaceResultScreen2.StarsEarnedEvent { LevelName = "Level1", TrackName = "Distance", Stars = new List<XmlStar>() }, true);
            Assert.False(triggered(67));
            economy.RecordLevelStars(1, 0, "Level1", "Timed");
            Core.ControlNode.RaiseRootEvent(new RaceResultScreen2.StarsEarnedEvent { LevelName = "Level1", TrackName = "Timed", Stars = new List<XmlStar>() }, true);
            Assert.True(triggered(67));
            Assert.False(triggered(66));

            Core.ControlNode.RaiseRootEvent(Spent(1500, "store"), true);
            Core.ControlNode.RaiseRootEvent(Spent(1500, "x"), true);
            Assert.False(triggered(73));
            Core.ControlNode.RaiseRootEvent(Spent(500, "x"), true);
            Assert.True(triggered(73));

            for (int i = 0; i < 9; i++)
            {
                manager.AddTriggeredProgress(47, 1);
            }
            Assert.Equal(9, manager.GetTriggeredProgress(47));
            checker.ResetStableAchievement();
            Assert.True(manager.GetTriggeredProgress(47) <= 0);
        }

        // Job 29: at the start's sync the competition calendar is fetched once: the server time
        // is kept for the track activation.
        [Fact]
        public void CalendarIsFetchedAtTheSync()
        {
            Host host = Start.Menu();
            Assert.Contains("CompetitionCalendarHandler", host.TakeEntered());
            TrackActivationState activation = SceneState.TickGuarded<TrackActivationState>();
            Assert.True(activation.SecondsSinceCalendarFetch > 0d);
            Assert.InRange((DateTime.Now - activation.CompetitionDate).TotalSeconds, -60d, 60d);
            Assert.InRange(activation.ElapsedMilliseconds, -60000L, 60000L);
        }

        // The activation data must be signed with the maker's key: the server's unsigned calendar is
        // refused and the activation held so far stays.
        [Fact]
        public void UnsignedActivationIsRefused()
        {
            Start.Menu();
            string calendar = new GameServer.Calendar(new GameServer.Server()).CalendarText(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
            XmlTrackActivatorContainer held = new XmlTrackActivatorContainer { Encoded = "held" };
            Assert.False(held.UpdateXml(calendar));
            Assert.Equal("held", held.Encoded);
            Assert.False(held.HasXml);
        }

        // Jobs 22 and 26: what the submit screen sends for a tournament race reaches the server's
        // board; the leaderboard answer ranks the faster of two accounts first and keeps a
        // player's best time.
        [Fact]
        public void RankedResultShowsInTheLeaderboard()
        {
            Host host = Start.Menu();
            int tournament = new Random().Next(100000, 900000);
            string slow = Register(host);
            Assert.True(Send(host, new TournamentEntry(null, Entry(52000)), new QualifyingEntry(null, tournament, 10, QualifyingEntry.EntryLocationFlag.DISABLED)));
            string fast = Register(host);
            TournamentEntry entry = new TournamentEntry(null, Entry(48000));
            QualifyingEntry board = new QualifyingEntry(null, tournament, 10, QualifyingEntry.EntryLocationFlag.DISABLED);
            Assert.True(Send(host, entry, board));
            Assert.Empty(entry.akt);
            Assert.Equal(new[] { fast, slow }, board.ajk.Select(r => r.ajP).ToArray());
            Assert.Equal(new[] { 1, 2 }, board.ajk.Select(r => r.ajQ).ToArray());
            Assert.Equal(48000, board.ajk[0].ajR);

            // a slower run doesn't replace the best one
            board = new QualifyingEntry(null, tournament, 10, QualifyingEntry.EntryLocationFlag.DISABLED);
            Assert.True(Send(host, new TournamentEntry(null, Entry(60000)), board));
            Assert.Equal(48000, board.ajk.Single(r => r.ajP == fast).ajR);
            // the friends' board holds only the player without friends
            Assert.Equal(new[] { fast }, board.ajK.Select(r => r.ajP).ToArray());
        }

        // Job 22: a private tournament is created and deleted by its owner only; a race entry
        // without race data is refused.
        [Fact]
        public void PrivateTournamentBelongsToItsOwner()
        {
            Host host = Start.Menu();
            int id = new Random().Next(100000, 900000);
            Register(host);
            Assert.True(Send(host, new CreatePrivateTournamentRequest(null, DateTime.Now, CreatePrivateTournamentRequest.Duration.MIN_30, id, null)));
            Register(host);
            DeletePrivateTournamentRequest other = new DeletePrivateTournamentRequest(null, id);
            Assert.False(Send(host, other));
            Assert.False(Send(host, new TournamentEntry(null, new TournamentEntry.TournamentEntryData { akV = 1, akv = string.Empty, aLA = 1000 })));
        }

        /// <summary>
        /// A new account, registered through the game's register command; its session is the sender's.
        /// </summary>
        private static string Register(Host host)
        {
            string name = "R" + Guid.NewGuid().ToString("N").Substring(0, 10);
            RegisterData data = new RegisterData { NicknameNew = name, PasswordNew = "secret1", EmailNew = name + "@mail.example", EditionId = "default", LanguageId = "en" };
            RegisterCommand register = new RegisterCommand(null, data);
            Assert.True(Send(host, register), "register " + name);
            return name;
        }

        private static TournamentEntry.TournamentEntryData Entry(int time)
        {
            return new TournamentEntry.TournamentEntryData { akV = 7, akv = Convert.ToBase64String(new byte[] { 1, 2, 3 }), aLA = time, akW = 0 };
        }

        /// <summary>
        /// Sends the commands through the network transfer over the main menu, as the game's
        /// states do; true when all were answered without an error.
        /// </summary>
        private static bool Send(Host host, params i.GhostData[] commands)
        {
            StateNetworkTransfer transfer = SceneState.TickGuarded<StateNetworkTransfer>();
            foreach (i.GhostData command in commands)
            {
                transfer.AddCommand(command);
            }
            SceneState.TickGuarded<MainMenuState>().PreUpdate<StateNetworkTransfer>();
            host.Frames(1);
            for (int n = 0; n < 500 && transfer.IsActive(); n++)
            {
                host.Frames(1);
                System.Threading.Thread.Sleep(2);
            }
            bool ok = !transfer.GetIsErrorState() && commands.All(c => !c.HasError());
            // the error dialog of a refused command
            while (host.Texts().Contains("OK") && host.Tap("OK"))
            {
                host.Frames(5);
            }
            return ok;
        }

        private static H.IViewHost.TransactionEvent Spent(int coins, string gain)
        {
            return new H.IViewHost.TransactionEvent { Transaction = new H.IViewHost.Transaction { CostType = "c", CostAmount = coins, GainType = gain, GainAmount = 1 } };
        }
    }
}
