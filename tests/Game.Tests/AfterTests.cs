using System;
using System.Collections.Generic;
using System.Linq;
using App;
using App.Achievements;
using App.FriendDuels;
using App.Gameplay;
using App.Hud;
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
    /// What follows a race: the calendar and track activation, and the achievements.
    /// </summary>
    [Collection("engine")]
    public class AfterTests
    {
        // No achievement is earned by one race from a new profile (a track gives at most
        // 2 of the 18 stars), so the player has 7 stars of other tracks when the Sprint is raced to
        // the finish: its 2 stars reach half of all, the results award it (half stars) with its notice,
        // and it shows earned on the achievements screen the track selection opens, with its name and
        // text; a swipe shows the second page.
        // (A guest's are not sent: the code sends them only with a logged-in player's race credit.)
        [Fact]
        public void EarnedAchievementShowsOnTheAchievementsScreen()
        {
            Host host = Start.Race();
            HealthEconomy economy = SceneState.TickGuarded<HealthEconomy>();
            foreach (string track in new[] { "Points", "Distance", "Timed", "Circuit" })
            {
                economy.RecordLevelStars(track == "Circuit" ? 1 : 2, 0, "Level1", track);
            }
            AchievementManager manager = SceneState.TickGuarded<AchievementManager>();
            Assert.False(manager.GetChildAt((int)AchievementChecker.AchievementId.HalfStars));
            RaceManager race = SceneState.TickGuarded<RaceManager>();
            host.Tap(512f, 400f);
            UnityEngine.Rect throttle = (race.ResetSubstate() as ControlSchemeSelector).MarkDirty().GetThrottleButton().Bounds;
            UnityEngine.Input.Hold(throttle.center.x, UnityEngine.Screen.height - throttle.center.y);
            bool finished = host.Until<RaceResultScreen>(900);
            UnityEngine.Input.Release();
            Assert.True(finished, "results");
            host.Frames(80);
            Assert.True(manager.GetChildAt((int)AchievementChecker.AchievementId.HalfStars), "earned at the results");
            Assert.Contains("Achievement: Half way", host.Texts());
            Assert.True(host.Tap("Back"), "Back to the start menu");
            host.Frames(60);
            Assert.True(host.Tap("Back"), "Back to the track selection");
            Assert.True(host.Until<TrackSelectionScreen>());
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
            // A swipe to the left shows the second page, whose first icon is "Rich".
            host.Down(500, 300);
            for (float x = 450; x >= 300; x -= 50)
            {
                host.Move(x, 300);
            }
            host.Up();
            host.Tap(65, 165);
            Assert.Contains("Rich", host.Texts());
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
            Func<int, bool> triggered = manager.GetChildAt;

            // 18 stars in all: 8 are not half, 9 are.
            economy.RecordLevelStars(3, 0, "Level1", "Sprint");
            economy.RecordLevelStars(3, 0, "Level1", "Points");
            economy.RecordLevelStars(2, 0, "Level1", "Distance");
            Core.ControlNode.RaiseRootEvent(new RaceResultTab.StarsEarnedEvent { LevelName = "Level1", TrackName = "Distance", Stars = new List<XmlStar>() }, true);
            Assert.False(triggered(67));
            economy.RecordLevelStars(1, 0, "Level1", "Timed");
            Core.ControlNode.RaiseRootEvent(new RaceResultTab.StarsEarnedEvent { LevelName = "Level1", TrackName = "Timed", Stars = new List<XmlStar>() }, true);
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

        // At the start's sync the competition calendar is fetched once: the server time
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

        private static H.IViewHost.TransactionEvent Spent(int coins, string gain)
        {
            return new H.IViewHost.TransactionEvent { Transaction = new H.IViewHost.Transaction { CostType = "c", CostAmount = coins, GainType = gain, GainAmount = 1 } };
        }
    }
}
