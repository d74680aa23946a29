using App.FriendDuels;
using Player;
using Xunit;

namespace Game.Tests
{
    [Collection("engine")]
    public class BootTests
    {
        // From the Init scene through config, strings and the country check to the main menu.
        [Fact]
        public void BootsToTheMainMenu()
        {
            Host host = Start.Menu();
            Assert.True(host.Until<MainMenuState>());
            Assert.Contains("Play", host.Texts());
            Assert.DoesNotContain("Accept", host.Texts());
        }
    }
}
