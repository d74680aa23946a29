using App;
using App.Achievements;
using App.Hud;
using Magic.Game.Common.User;
using Player;
using Startup;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("engine")]
    public class RaceEndTests
    {
        /// <summary>
        /// Starts the mode's race, holds the throttle button of the touch controls and runs frames
        /// till the mode reports its end (or max frames); returns the mode.
        /// </summary>
        private static GameModeBase Drive(GameMode mode, int max, out Host host)
        {
            host = Start.Race(mode);
            return host.Drive(max);
        }

        // The held throttle drives the rider down the road and each mode ends
        // by its own rule: Sprint at the finish gate with its time.
        [Fact]
        public void SprintEndsAtTheFinishWithItsTime()
        {
            Host host;
            GameModeBase rules = Drive(GameMode.DEFAULT, 700, out host);
            Assert.True(rules.IsCompleted());
            Assert.False(rules.IsFailed());
            // 190 m from the start gate to the finish at about 13 m/s.
            Assert.InRange(rules.GetDisplayValue(), 12f, 20f);
            Assert.True(host.Until<App.RaceResults.RaceFlowScreen>(60), "race flow after the finish");
        }

        // Points: the middle gate scores 100, the finish ends the run.
        [Fact]
        public void PointsScoreTheGatesAndEndAtTheFinish()
        {
            Host host;
            GameModeBase rules = Drive(GameMode.POINTRACE, 700, out host);
            Assert.True(rules.IsCompleted());
            Assert.False(rules.IsFailed());
            Assert.Equal(100f, rules.GetTrackValue());
        }

        // Beacon: the run ends when the last beacon is reached (at 120 m), its value the time.
        [Fact]
        public void BeaconEndsAtTheLastBeacon()
        {
            Host host;
            GameModeBase rules = Drive(GameMode.BEACON, 500, out host);
            Assert.True(rules.IsCompleted());
            Assert.InRange(rules.GetDisplayValue(), 6f, 12f);
        }

        // Arcade: the item on the road scores 100, the finish gate ends the run.
        [Fact]
        public void ArcadeCollectsItemsAndEndsAtTheFinish()
        {
            Host host;
            GameModeBase rules = Drive(GameMode.MINIMODE_ARCADE, 700, out host);
            Assert.True(rules.IsCompleted());
            Assert.Equal(100f, rules.GetDisplayValue());
        }

        // Time attack: the clock starts at the track's bonus time (3 s) and the run ends when it
        // runs out, its value the distance covered.
        [Fact]
        public void TimeAttackEndsWhenTheTimeRunsOut()
        {
            Host host;
            GameModeBase rules = Drive(GameMode.MINIMODE_TIMEATTACK, 300, out host);
            Assert.True(rules.IsCompleted());
            Assert.False(rules.IsFailed());
            Assert.InRange(rules.GetDisplayValue(), 10f, 40f);
        }

        // Timed: a 60 s countdown, whatever the rider does.
        [Fact]
        public void TimedEndsAfterItsMinute()
        {
            Host host;
            GameModeBase rules = Drive(GameMode.TIMELIMIT, 1900, out host);
            Assert.True(rules.IsCompleted());
            Assert.InRange(SceneState.TickGuarded<RaceManager>().GetWorld().TickClock.C(), 59f, 61f);
        }

        // Circuit: the rider laps the loop, steering as a player does, a finger held on Left or
        // Right while the next point of the road lies to that side (tapping the throttle with the
        // other hand meanwhile), else on the throttle. The start gate closes each lap and the run
        // ends after the track's 2 laps with its time.
        [Fact]
        public void CircuitEndsAfterItsLaps()
        {
            Host host = Start.Race(GameMode.CIRCUITRACE);
            RaceManager race = SceneState.TickGuarded<RaceManager>();
            host.Tap(512f, 400f);
            DrivingControls controls = (DrivingControls)(race.ResetSubstate() as ControlSchemeSelector).MarkDirty();
            Rect throttle = controls.GetThrottleButton().Bounds;
            Rect left = controls.UpdateMouse().Bounds;
            Rect right = controls.UpdateTouches().Bounds;
            RunnerBase bike = race.GetWorld().PlayerBiker.GetBikeState();
            GameModeBase rules = race.GetWorld().PlayerBiker.GetRaceMode();
            Rect finger = throttle;
            bool down = false;
            int next = 1;
            Vector3 last = Vector3.zero;
            for (int i = 0; i < 1500 && !rules.IsCompleted(); i++)
            {
                Vector3 now = new Vector3(bike.CurrentPosition().X, 0f, bike.CurrentPosition().Z);
                Vector3 to = RaceScenes.CircuitPoints[next] - now;
                if (to.magnitude < 6f)
                {
                    next = (next + 1) % RaceScenes.CircuitPoints.Length;
                }
                Vector3 heading = now - last;
                float side = (heading.x * to.z - heading.z * to.x) / (heading.magnitude * to.magnitude + 0.001f);
                Rect want = side > 0.1f ? left : side < -0.1f ? right : throttle;
                // Moving the finger to another button lifts it for a frame.
                if (down && want != finger)
                {
                    Input.Release();
                    down = false;
                }
                else if (!down)
                {
                    finger = want;
                    Input.Hold(finger.center.x, Screen.height - finger.center.y);
                    down = true;
                }
                if (finger != throttle && i % 2 == 0)
                {
                    Input.QueueTap(throttle.center.x, Screen.height - throttle.center.y);
                }
                last = now;
                host.Frames(1);
            }
            Input.Release();
            Assert.True(rules.IsCompleted(), "circuit completed, lap " + rules.GetCurrentLap());
            Assert.False(rules.IsFailed());
            Assert.Equal(2, rules.GetTotalLaps());
            Assert.Equal(rules.GetTotalLaps(), rules.GetCurrentLap());
            // Two laps of about 157 m, at 13 m/s on the straights and slower in the turns.
            Assert.InRange(rules.GetDisplayValue(), 24f, 45f);
            Assert.True(host.Until<App.RaceResults.RaceFlowScreen>(60), "race flow after the finish");
        }

        // Leaving the road is a crash, as on a real track: the ground goes on beyond the
        // road's edges, where the feature map marks it crash. The rider turns right (a finger held
        // on Right, tapping the throttle) and rides straight off the road's edge; the crash is
        // counted and costs health, and 0.5 s later the rider is back on the road at the gate,
        // the race still running.
        [Fact]
        public void LeavingTheRoadCrashesAndPutsTheRiderBackAtTheGate()
        {
            Host host = Start.Race(GameMode.DEFAULT);
            RaceManager race = SceneState.TickGuarded<RaceManager>();
            host.Tap(512f, 400f);
            RunnerBase bike = race.GetWorld().PlayerBiker.GetBikeState();
            GameModeBase rules = race.GetWorld().PlayerBiker.GetRaceMode();
            HealthEconomy health = SceneState.TickGuarded<HealthEconomy>();
            int before = health.CurrentHealth();
            host.Crash();
            Assert.Equal(1, rules.GetLapCount());
            Assert.InRange(bike.CurrentPosition().X, RaceScenes.HalfWidth - 2f, RaceScenes.HalfWidth);
            Assert.True(health.CurrentHealth() < before, "health " + before + " -> " + health.CurrentHealth());
            host.Frames(20);
            // Back at the start gate (the current one), 5 m up the middle of the road.
            Assert.False(bike.IsCrashed);
            Assert.InRange(bike.CurrentPosition().X, -0.5f, 0.5f);
            Assert.InRange(bike.CurrentPosition().Z, 4.5f, 6f);
            Assert.False(rules.IsCompleted());
            Assert.True(host.Until<App.RaceResults.RaceRacingState>(1), "race still running");
        }

    }
}
