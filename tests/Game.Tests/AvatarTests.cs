using App;
using App.FriendDuels;
using App.RaceResults;
using App.Screens;
using App.States;
using H;
using Player;
using Startup;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The rider menu (AvatarOptionsMenu, which the state
    /// system makes as its most derived class, the bike shop), its purchases and the avatar profile.
    /// </summary>
    [Collection("engine")]
    public class AvatarTests
    {
        /// <summary>
        /// A new player at the main menu once the economy runs (100 coins, the bike "bd").
        /// </summary>
        private static Host Ready(string data)
        {
            return EconomyTests.Ready(RuntimePlatform.Android, data);
        }

        private static int Count(string item)
        {
            return SceneState.Get<IViewHost>().GetInventory().Items().GetCount(item);
        }

        /// <summary>
        /// Play, Level 1, then the Rider button of the level selection.
        /// </summary>
        private static void OpenRider(Host host)
        {
            Assert.True(host.Tap("Play"), "Play");
            Assert.True(host.Until<LevelSelectionMenu>(), "level selection");
            host.Frames(5);
            Assert.True(host.Tap("Rider"), "Rider");
            Assert.True(host.Until<BikeShopScreen>(), "rider menu");
            host.Frames(5);
        }

        /// <summary>
        /// Swipes the bike entries one page on (a finger dragged to the left over the bike swiper).
        /// </summary>
        private static void SwipeBikes(Host host)
        {
            host.Down(300, 210);
            for (float x = 280; x >= 60; x -= 20)
            {
                host.Move(x, 210);
            }
            host.Up();
            host.Frames(5);
        }

        [Fact]
        public void RiderMenuBuysAndEquipsABikeKeptAfterRestart()
        {
            string data = Start.NewFolder();
            Host host = Ready(data);
            OpenRider(host);
            Assert.IsType<BikeShopScreen>(SceneState.Get<AvatarOptionsMenu>());
            Assert.Contains("Standard bike", host.Texts());
            Assert.DoesNotContain("Buy bike", host.Texts());

            SwipeBikes(host);
            Assert.Contains("Buy bike", host.Texts());
            Assert.Contains("60", host.Texts());
            Assert.True(host.Tap("Buy bike"), "Buy bike");
            host.Frames(5);
            Assert.True(host.Tap("OK"), "OK on the confirmation");
            host.Frames(5);
            Assert.Equal(1, Count("b1"));
            Assert.Equal(40, Count("c"));
            Assert.Equal("b1", AvatarProfile.Instance().GetBikeSetting());
            host.Tap("OK");
            host.Frames(5);
            Assert.True(host.Tap("Back"), "Back");
            host.Frames(10);
            Assert.False(SceneState.Get<AvatarOptionsMenu>().IsActive());

            Host again = Start.Init(RuntimePlatform.Android, data);
            Assert.True(again.Until<MainMenuState>(900), "main menu after the restart");
            again.Frames(10);
            Assert.Equal("b1", AvatarProfile.Instance().GetBikeSetting());
        }

        [Fact]
        public void RaceStartMenuShowsTheRiderMenu()
        {
            Host host = Ready(Start.NewFolder());
            Assert.True(host.Tap("Play"), "Play");
            Assert.True(host.Until<LevelSelectionMenu>(), "level selection");
            host.Frames(5);
            host.StartMenu("1-1");
            host.Frames(5);
            Assert.True(SceneState.Get<AvatarOptionsMenu>().IsActive(), "rider menu under the race start menu");
            Assert.Contains("Buy armour", host.Texts());
            Assert.Contains("Start", host.Texts());
        }

        /// <summary>
        /// The shop rule: a price above the coins is refused and nothing changes hands.
        /// </summary>
        [Fact]
        public void BikeShopRefusesWhatCoinsDoNotCover()
        {
            Host host = Ready(Start.NewFolder());
            OpenRider(host);
            SwipeBikes(host);
            Assert.True(host.Tap("Buy bike"), "Buy bike");
            host.Frames(5);
            Assert.True(host.Tap("OK"), "OK on the confirmation");
            host.Frames(5);
            host.Tap("OK");
            host.Frames(5);
            Assert.Equal(40, Count("c"));

            // 80 coins for the armour, 40 left
            Assert.True(host.Tap("Buy armour"), "Buy armour");
            host.Frames(5);
            Assert.Contains("Not enough coins.", host.Texts());
            Assert.Equal(0, Count("ar1"));
            Assert.Equal(40, Count("c"));
        }
    }
}
