using System;
using System.Linq;
using App.FriendDuels;
using App.Gameplay;
using Magic.Game.Common.User;
using Player;
using Startup;
using Xunit;
using Xunit.Abstractions;

namespace Game.Tests
{
    [Collection("engine")]
    public class DuelTests
    {
        private readonly ITestOutputHelper output;

        public DuelTests(ITestOutputHelper output)
        {
            this.output = output;
        }

        /// <summary>
        /// Runs frames, giving the server time, until no transfer is open.
        /// </summary>
        private static void Settle(Host host)
        {
            host.Frames(5);
            for (int i = 0; i < 3000 && SceneState.TickGuarded<StateNetworkTransfer>().IsActive(); i++)
            {
                host.Frames(1);
                System.Threading.Thread.Sleep(2);
            }
            host.Frames(10);
        }

        [Fact]
        public void Explore()
        {
            string a = "A" + Guid.NewGuid().ToString("N").Substring(0, 8);
            string b = "B" + Guid.NewGuid().ToString("N").Substring(0, 8);
            Start.Account(a, "secret1", true);
            Host host = Start.Account(b, "secret1", true);
            output.WriteLine(string.Join("|", host.Texts()));
            host.TakeEntered();
            SceneState.TickGuarded<ModeGameArgs>().Ef = RaceType.DUEL_FRIEND;
            SceneState.TickGuarded<LevelSelectionMenu>().ChangeToState(SceneState.TickGuarded<ModeGameArgs>());
            Settle(host);
            output.WriteLine(string.Join(",", host.TakeEntered()));
            output.WriteLine(string.Join("|", host.Texts()));
            UnityEngine.GUI.DrawCall field = host.Screen.First(c => c.Kind == "TextField");
            host.Tap(field.Rect.center.x, field.Rect.center.y);
            host.Type(a);
            var sw = new System.IO.StringWriter(); var old = UnityEngine.Engine.Log; UnityEngine.Engine.Log = sw;
            Assert.True(host.Tap("Challenge"));
            Settle(host);
            UnityEngine.Engine.Log = old;
            System.IO.File.WriteAllText("/tmp/duels/log.txt", sw.ToString());
            output.WriteLine(string.Join(",", host.TakeEntered()));
            output.WriteLine(string.Join("|", host.Texts()));
            if (Start.Server != null) output.WriteLine(string.Join(";", Start.Server.Duels.Data.Duels.Select(d => d.Inviter + ">" + d.Invitee + ":" + d.State)));
        }
    }
}
