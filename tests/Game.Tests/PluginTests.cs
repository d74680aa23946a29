using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ads;
using App.FriendDuels;
using App.Screens;
using App.States;
using Player;
using Startup;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("engine")]
    public class PluginTests
    {
        // Game.OnActivate starts Facebook, the audio plugin, AdMob, Flurry and HasOffers with
        // the ids of BuildInfo.xml; the game's state messages become Flurry events.
        [Fact]
        public void StartsEverySdkAndSendsStateMessagesToFlurry()
        {
            string log = Logged(() =>
            {
                Host host = Start.Menu();
                Assert.True(SceneState.Get<FbPluginManager>().Initialized);
                Assert.True(SceneState.Get<AdMobPluginManager>().aH());
                SceneState.Get<App.MainGame>().aH();
            });
            Assert.Contains("FB.Init completed.", log);
            Assert.Contains("audio plugin init 1000", log);
            Assert.Contains("AdMob init with id admob-placeholder", log);
            Assert.Contains("Flurry session started for flurry-placeholder", log);
            Assert.Contains("RewardTracker init, advertiser 1", log);
            Assert.Contains("Flurry event menu", log);
        }

        // After the shop start-up the push screen registers the device and sends the token to
        // the game's server; the token is kept so an unchanged token is not sent again.
        [Fact]
        public void RegistersThePushTokenWithTheServer()
        {
            Host host = Start.Menu();
            Assert.Contains("PushMessageScreen", host.TakeEntered());
            string token = SceneState.Get<App.Gameplay.UserConfigStore>().GetConfig().PushMessageToken;
            Assert.False(string.IsNullOrEmpty(token));
            Assert.True(SceneState.Get<App.Gameplay.UserConfigStore>().GetConfig().PushMessageTokenValid);
            Assert.Contains(Start.Server.Shop.Data.Push, p => p.Token == token && p.Edition == "default");
        }

        // With the start program's Facebook user a registered player connects
        // through the user bar's Connect (login, user info, FacebookConnectRequest to the server)
        // with its coin gift, the invite to the user's friend follows, a new star of the next race
        // is posted from the results' Share with its gift, and the user bar's Logout logs out of
        // Facebook and removes the profile.
        [Fact]
        public void ConnectsInvitesPostsAndLogsOutThroughFbPluginManager()
        {
            string name = "rider" + Guid.NewGuid().ToString("N").Substring(0, 8);
            Host host = Start.Account(name, "secret1", true);
            host.Facebook("1001,Ann,ann@mail.example;1002,Bob,installed");
            App.HealthEconomy economy = SceneState.Get<App.HealthEconomy>();
            int coins = economy.GetCoins();
            Assert.True(host.Tap("Connect"));
            host.Frames(5);
            Assert.Contains("Connect your profile with Facebook? You get coins for connecting.", host.Texts());
            Assert.True(host.TapLast("OK"));
            host.WaitFor(() => host.Texts().Any(t => t.Contains("connected with Facebook as Ann")));
            Assert.Equal("1001", SceneState.Get<ProfileStore>().GetCurrentProfile().Player.SocialId);
            Assert.Equal("1001", Start.Server.Accounts.Find(name).FbId);
            Assert.Equal(coins + 30, economy.GetCoins());
            Assert.True(host.TapLast("OK"));
            host.Frames(10);
            Assert.True(SceneState.Get<FacebookInviteHandler>().IsConnected());

            host.StartMenu("1-1");
            Assert.True(host.Tap("Start"));
            host.WaitFor(() => host.Until<App.RaceResults.RaceRacingState>(1));
            host.Drive();
            host.WaitFor(() => host.Until<App.RaceResults.RaceResultScreen>(1));
            host.Frames(80);
            coins = economy.GetCoins();
            Assert.True(host.Tap("Share"));
            host.WaitFor(() => !SceneState.Get<FacebookPostHandler>().IsActive());
            Assert.True(SceneState.Get<FacebookPostHandler>().IsConnected());
            Assert.Equal(coins + 20, economy.GetCoins());

            Assert.True(host.Tap("Home"));
            host.Frames(60);
            Assert.True(host.Tap("Logout"));
            host.Frames(5);
            Assert.True(host.TapLast("OK"));
            host.Frames(10);
            Assert.False(FB.IsLoggedIn);
            Assert.True(SceneState.Get<ProfileStore>().GetCurrentProfile().IsDefaultProfile);
        }

        // A login nobody completes (no Facebook setting) ends the connect with the error message and
        // without a social id.
        [Fact]
        public void ConnectWithoutFacebookUserLeavesTheProfileUnconnected()
        {
            Host host = Start.Account("rider" + Guid.NewGuid().ToString("N").Substring(0, 8), "secret1", true);
            Assert.True(host.Tap("Connect"));
            host.Frames(5);
            Assert.True(host.TapLast("OK"));
            host.Frames(10);
            Assert.Contains("Facebook could not be reached. Please try again later.", host.Texts());
            Assert.True(host.TapLast("OK"));
            Assert.True(string.IsNullOrEmpty(SceneState.Get<ProfileStore>().GetCurrentProfile().Player.SocialId));
            Assert.False(SceneState.Get<FacebookConnectHandler>().IsActive());
        }

        // FbPluginManager's own rules: calls before init report an error first, requests without
        // arguments fail, logout answers "logout".
        [Fact]
        public void FbPluginManagerReportsErrorsAndLogout()
        {
            Host host = Start.Menu();
            FbPluginManager fb = SceneState.Get<FbPluginManager>();
            fb.Call("post");
            Assert.Equal(new[] { "general", "facebook-error" }, fb.ReturnParams);
            fb.Call("inviteFriends", "{\"message\":\"m\",\"title\":\"t\"}");
            // No user: the login inside the invite is cancelled and reported as an error.
            Assert.Equal(new[] { "general", "error" }, fb.ReturnParams);
            fb.Call("logout");
            Assert.Equal(new[] { "logout" }, fb.ReturnParams);
        }

        // The race's loading screen asks for the AdMob banner, the race start menu keeps
        // it, and the race hides it.
        [Fact]
        public void RaceLoadingShowsTheBannerAndTheRaceHidesIt()
        {
            Host host = Start.Menu();
            AdMobPluginManager adMob = SceneState.Get<AdMobPluginManager>();
            Assert.False(adMob.ai());
            Assert.True(host.Tap("Play"), "Play");
            Assert.True(host.Until<LevelSelectionMenu>(), "level selection");
            host.Frames(5);
            host.TakeEntered();
            host.StartMenu("1-1");
            Assert.Contains("LoadingScreen", host.TakeEntered());
            Assert.True(adMob.ai());
            Assert.True(host.Tap("Start"), "Start");
            Assert.True(host.Until<App.RaceResults.RaceRacingState>(), "racing");
            Assert.False(adMob.ai());
        }

        // The shipped track's billboard is filled from Ads/Tracks/Track1.ad.xml when its
        // scene loads and shows its banner while the race runs; the time it was seen is kept when
        // the scene ends (Next on the results), and the next results send it to the server.
        [Fact]
        public void BillboardImpressionsReachTheServer()
        {
            Host host = Start.Race();
            AdSlot slot = GameObject.Find("Billboard01").GetComponent<AdSlot>();
            Assert.Equal(1, slot.Id);
            Assert.Equal(7, slot.AdGroup.BannerId);
            Assert.NotNull(slot.renderer.sharedMaterial.mainTexture);
            Assert.Contains(slot, SceneState.Get<AdManager>().ActiveSlots);
            Assert.True(host.Drive().IsCompleted(), "race finished");
            Assert.True(slot.SecondsSeen.Sum() > 0f, "banner seen");
            host.WaitFor(() => host.Texts().Contains("Next"));
            Assert.True(host.Tap("Next"), "Next");
            host.WaitFor(() => host.Texts().Contains("Start"));
            Assert.True(host.Tap("Start"), "Start");
            Assert.True(host.Until<App.RaceResults.RaceRacingState>(), "racing");
            Assert.True(host.Drive().IsCompleted(), "next race finished");
            host.WaitFor(() => Start.Server.Shop.Data.AdStats.Any(r => r.Line.StartsWith("ad;1;7;7;")));
            Assert.Contains(Start.Server.Shop.Data.AdStats, r => r.Line.StartsWith("ad;1;7;7;"));
        }

        private static string Logged(Action run)
        {
            TextWriter old = Engine.Log;
            StringWriter log = new StringWriter();
            Engine.Log = log;
            try
            {
                run();
            }
            finally
            {
                Engine.Log = old;
            }
            return log.ToString();
        }
    }
}
