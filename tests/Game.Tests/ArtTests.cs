using System.IO;
using System.Linq;
using App.FriendDuels;
using App.RaceResults;
using Player;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The art the screens load and the config sections a race reads ship with the game.
    /// </summary>
    [Collection("engine")]
    public class ArtTests
    {
        // The level selection with the rider menu, shop, settings and achievements, the track
        // selection, the loading screen, a race and its results find every texture and config
        // section they load (none logged not found); the results and the track selection draw
        // the two stars earned.
        [Fact]
        public void MenusAndRaceFindTheirArtAndConfig()
        {
            TextWriter old = Engine.Log;
            StringWriter log = new StringWriter();
            Engine.Log = log;
            try
            {
                Host host = Start.Menu();
                Assert.True(host.Tap("Play"), "Play");
                Assert.True(host.Until<LevelSelectionMenu>(), "level selection");
                host.Frames(60);
                foreach (string menu in new[] { "Rider", "Shop", "Settings", "Achievements" })
                {
                    Assert.True(host.Tap(menu), menu);
                    host.Frames(60);
                    Assert.True(host.Tap("Back"), "Back from " + menu);
                    host.Frames(30);
                }
                host.StartMenu("1-1");
                Assert.True(host.Tap("Start"), "Start");
                Assert.True(host.Until<RaceRacingState>(), "racing");
                Assert.True(host.Drive().IsCompleted(), "race finished");
                host.WaitFor(() => host.Texts().Contains("Next"));
                Assert.Equal(2, host.Texts().Count(t => t == "ImageStar"));
                Assert.True(host.Tap("Back"), "Back to the start menu");
                host.Frames(60);
                Assert.True(host.Tap("Back"), "Back to the track selection");
                Assert.True(host.Until<TrackSelectionScreen>(), "track selection");
                host.Frames(5);
                Assert.Equal(2, host.Texts().Count(t => t == "ImageStar"));
            }
            finally
            {
                Engine.Log = old;
            }
            Assert.DoesNotContain("asset 'Gui/", log.ToString());
            Assert.DoesNotContain("ConfigManager.GetSectionEntry", log.ToString());
        }
    }
}
