using System;
using System.Linq;
using App;
using App.Achievements;
using App.Hud;
using App.RaceResults;
using Magic.Game.Common.User;
using Player;
using Startup;
using Xunit;
using Xunit.Abstractions;

namespace Game.Tests
{
    [Collection("engine")]
    public class RaceEndTests
    {
        private readonly ITestOutputHelper output;

        public RaceEndTests(ITestOutputHelper output)
        {
            this.output = output;
        }

        [Fact]
        public void Diag()
        {
            Host host = Start.Race();
            RaceManager race = SceneState.TickGuarded<RaceManager>();
            BikerController biker = race.GetWorld().PlayerBiker;
            output.WriteLine("pos " + biker.GetBikePosition() + " v " + biker.GetBikeState().Velocity + " mode " + biker.GetRaceMode().GetType().Name);
            host.Tap(512f, 400f);
            TouchDriveInput controls = (race.ResetSubstate() as ControlSchemeSelector).MarkDirty();
            UnityEngine.Rect b = controls.GetThrottleButton().Bounds;
            output.WriteLine("throttle " + b + " screen " + UnityEngine.Screen.width + "x" + UnityEngine.Screen.height);
            UnityEngine.Input.Hold(b.center.x, UnityEngine.Screen.height - b.center.y);
            for (int i = 0; i < 20; i++)
            {
                host.Frames(10);
                output.WriteLine(i + " pos " + biker.GetBikePosition() + " v " + biker.GetBikeState().Velocity + " state " + biker.GetBikeState().GetState() + " active " + race.GetWorld().IsRaceActive + " done " + biker.GetRaceMode().IsCompleted() + " " + string.Join(",", host.TakeEntered()));
            }
        }
    }
}
