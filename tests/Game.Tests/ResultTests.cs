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
        /// Starts the mode's race (or, with host given, the race already loaded), holds the
        /// throttle till the mode ends and returns in the results screen.
        /// </summary>
        private static Host Finish(GameMode mode = GameMode.DEFAULT, Host host = null)
        {
            host = host ?? Start.Race(mode);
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
            return host;
        }

        [Fact]
        public void Probe()
        {
            var w = new System.IO.StreamWriter("/tmp/after2/probe.log") { AutoFlush = true };
            var old = Console.Out;
            Console.SetOut(w);
            try
            {
                Host host = Finish();
                host.Until<RaceResultScreen>(200);
                host.Frames(100);
                w.WriteLine("TEXTS: " + string.Join(" | ", host.Texts()));
                w.WriteLine("ENTERED: " + string.Join(" | ", host.TakeEntered()));
            }
            finally
            {
                Console.SetOut(old);
                w.Close();
            }
        }
    }
}
