using System;
using System.Collections.Generic;
using System.Linq;
using App;
using App.Hud;
using App.RaceResults;
using Player;
using Startup;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Escape on the pause menu, the notices and time attack's stars.
    /// </summary>
    [Collection("engine")]
    public class RaceScreenTests
    {
        // Escape (back) on the pause menu resumes the race, as its Resume button does.
        [Fact]
        public void EscapeOnThePauseMenuResumes()
        {
            Host host = Start.Race();
            host.Tap(512f, 400f);
            host.Frames(60);
            host.Key(KeyCode.Escape);
            Assert.True(host.Until<RaceSummaryState>(10), "pause menu");
            host.Key(KeyCode.Escape);
            Assert.True(host.Until<RaceResumeScreen>(10), "resume countdown");
            host.Frames(100);
            Assert.Equal(1f, Time.timeScale);
            Assert.True(SceneState.TickGuarded<RaceManager>().GetWorld().IsRaceActive);
        }

        // The sign-up gift's notice shows at its place and goes; after the race
        // the new stars' and the coins' notices show one after another, each at its place for
        // its 5 s (on the results screen, whose time scale is 0), and go.
        [Fact]
        public void NoticesShowOneAfterAnotherAndGo()
        {
            Host host = Start.Account("nt" + Guid.NewGuid().ToString("N").Substring(0, 6), "secret1", true);
            Assert.EndsWith("coins for signing up!", Assert.Single(Notices(host, 300)).Key);
            host.StartMenu("1-1");
            Assert.True(host.Tap("Start"), "Start");
            host.WaitFor(() => host.Until<RaceRacingState>(1));
            host.Drive();
            List<KeyValuePair<string, int>> shown = Notices(host, 700);
            Assert.Equal(2, shown.Count);
            Assert.EndsWith("new stars!", shown[0].Key);
            Assert.EndsWith("coins for racing!", shown[1].Key);
            Assert.All(shown, n => Assert.InRange(n.Value, 120, 150));
        }

        // Time attack's value is the distance covered, higher is better: a run of a few
        // metres earns the finish star but not the one of 60 m.
        [Fact]
        public void TimeAttackStarNeedsItsDistance()
        {
            Host host = Start.Race(Magic.Game.Common.User.GameMode.MINIMODE_TIMEATTACK);
            Assert.InRange(host.Drive(300).GetDisplayValue(), 1f, 59f);
            host.WaitFor(() => host.Until<RaceResultScreen>(1));
            host.Frames(80);
            Assert.True(host.Tap("Rewards"));
            host.Frames(2);
            Assert.Contains("1/2 stars", host.Texts());
        }

        /// <summary>
        /// Runs the frames and returns the notices' titles in the order they were drawn at their
        /// place (the dialog at the top), each with the frames it stood there; none is drawn at the end.
        /// </summary>
        private static List<KeyValuePair<string, int>> Notices(Host host, int frames)
        {
            List<KeyValuePair<string, int>> shown = new List<KeyValuePair<string, int>>();
            for (int i = 0; i < frames; i++)
            {
                host.Frames(1);
                GUI.DrawCall title = host.Screen.FirstOrDefault(c => c.Rect.x == 322f && c.Rect.y == 20f);
                if (title != null)
                {
                    int at = shown.FindIndex(n => n.Key == title.Text);
                    if (at < 0)
                    {
                        shown.Add(new KeyValuePair<string, int>(title.Text, 1));
                    }
                    else
                    {
                        shown[at] = new KeyValuePair<string, int>(title.Text, shown[at].Value + 1);
                    }
                }
            }
            Assert.DoesNotContain(host.Screen, c => shown.Any(n => n.Key == c.Text));
            return shown;
        }
    }
}
