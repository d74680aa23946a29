using System;
using System.Linq;
using Ads;
using App.FriendDuels;
using App.Gameplay;
using App.Screens;
using App.States;
using Player;
using Startup;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Country check, shop registration, push token, login, registration,
    /// home location; all against the server stand-in.
    /// </summary>
    [Collection("engine")]
    public class AccountsTests
    {
        // The server's country is on the allow list: the start goes on to the shop
        // registration, and the country is kept under LocalStorage "c".
        [Fact]
        public void CountryOnTheAllowListPasses()
        {
            Host host = Start.Menu();
            Assert.True(host.Until<MainMenuState>());
            Assert.Contains("EconomyInitState", host.TakeEntered());
            Assert.Equal(Country(), new LocalStorage().C("c"));
        }

        // A country not on the list stops the start (also when cached); a later start looks it up
        // again and passes once the server answers an allowed country.
        [Fact]
        public void CountryNotOnTheListIsRefusedAndLookedUpAgain()
        {
            string data = Start.NewFolder();
            string country = Start.Server.Country;
            Start.Server.Country = "XX";
            try
            {
                Host host = Start.Init(data: data);
                host.Frames(300);
                Assert.Contains("Sorry, the game is not available in your country.", host.Texts());
                Assert.DoesNotContain("EconomyInitState", host.TakeEntered());
                Assert.Equal("XX", new LocalStorage().C("c"));
                Assert.False(host.Tap("Retry"));
            }
            finally
            {
                Start.Server.Country = country;
            }
            Host again = Start.Init(data: data);
            again.Frames(300);
            Assert.Contains("EconomyInitState", again.TakeEntered());
            Assert.Equal(country, new LocalStorage().C("c"));
        }

        // Without the server the check offers Retry; once the server answers, Retry goes on.
        [Fact]
        public void CountryCheckWithoutServerOffersRetry()
        {
            // the bundles are downloaded at the first start
            string data = Start.NewFolder();
            Assert.True(Start.Init(data: data).Until<LoadWaitState>());
            GameServer.Server server = Start.Server;
            server.Stop();
            Host host;
            try
            {
                host = Start.Init(data: data);
                host.Frames(300);
                Assert.Contains("Retry", host.Texts());
                Assert.DoesNotContain("EconomyInitState", host.TakeEntered());
            }
            finally
            {
                server.Start(server.Port, server.DataFolder, server.FilesFolder);
            }
            Assert.True(host.Tap("Retry"));
            host.Frames(200);
            Assert.Contains("EconomyInitState", host.TakeEntered());
        }

        // A first start registers with the shop server and uploads the initial inventory;
        // the next start with the same data does not register again.
        [Fact]
        public void ShopRegistrationUploadsTheInventoryOnce()
        {
            string data = Start.NewFolder();
            Host host = Start.Menu(data: data);
            Assert.True(host.Until<MainMenuState>());
            host.Frames(60);
            Assert.True(SceneState.TickGuarded<UserConfigStore>().GetConfig().ShopServerRegistered);
            Assert.False(SceneState.TickGuarded<H.IViewHost>().aF().IsEmpty());
            Assert.NotEmpty(Start.Server.Shop.Data.Accounts["installation:" + Core.Logger.f()].Inventory);
            host.TakeEntered();
            Host again = Start.Init(data: data);
            Assert.True(again.Until<MainMenuState>());
            again.Frames(100);
            // no shop transfer after the economy start this time
            Assert.DoesNotContain("NetworkTransferState", again.TakeEntered().SkipWhile(s => s != "EconomyInitState"));
        }

        // The server stops answering while the start loads the coins: Retry is offered,
        // and once the server is back Retry sends again and the start goes on to the main menu.
        [Fact]
        public void ShopRetryGoesOnOnceTheServerAnswers()
        {
            GameServer.Server server = Start.Server;
            Host host = Start.Init();
            Assert.True(host.Until<EconomyInitState>(900), "economy start");
            server.Stop();
            try
            {
                host.WaitFor(() => host.Texts().Contains("Retry"));
                Assert.Contains("Could not load your coins. Please check your internet connection.", host.Texts());
            }
            finally
            {
                server.Start(server.Port, server.DataFolder, server.FilesFolder);
            }
            Assert.True(host.TapLast("Retry"));
            host.Ready();
            Assert.Contains("Play", host.Texts());
            Assert.True(SceneState.TickGuarded<UserConfigStore>().GetConfig().ShopServerRegistered);
        }

        // From the user bar a new account registers, logs out, logs in again with its
        // password; a wrong password is refused.
        [Fact]
        public void RegisterLogOutAndLogInAgain()
        {
            Host host = ToUserBar();
            string name = "P" + Guid.NewGuid().ToString("N").Substring(0, 10);
            Register(host, name, "secret1", name + "@mail.example");
            Assert.False(Profile().IsDefaultProfile);
            Assert.Equal(name, Profile().Player.Nickname);
            Assert.Contains("Logout", host.Texts());
            Assert.Equal(name + "@mail.example", Start.Server.Accounts.Find(name).Email);

            Assert.True(host.Tap("Logout"));
            Assert.True(host.TapLast("OK"));
            host.Frames(60);
            Assert.True(Profile().IsDefaultProfile);
            // back to the main menu and in again: the user bar offers Login
            Assert.True(host.Tap("Back"));
            host.Frames(30);
            Assert.True(host.Tap("Play"));
            host.Frames(60);

            Assert.True(host.Tap("Login"), string.Join("|", host.Texts()));
            host.Frames(30);
            Login(host, name, "wrong");
            Assert.Contains("wrong password", host.Texts());
            Assert.True(host.TapLast("OK"));
            host.Frames(30);
            Assert.True(Profile().IsDefaultProfile);
            Assert.True(SceneState.TickGuarded<LoginMenu>().IsActive());

            host.Tap(110, 718);
            host.Frames(30);
            Login(host, name, "secret1");
            Assert.False(Profile().IsDefaultProfile);
            Assert.Equal(name, Profile().Player.Nickname);
            Assert.False(SceneState.TickGuarded<LoginMenu>().IsActive());
        }

        // A profile setting changed while logged in goes to the server when the menu is
        // left, and the next login brings it back onto a fresh device.
        [Fact]
        public void ProfileSettingsComeBackOnTheNextLogin()
        {
            Host host = ToUserBar();
            string name = "S" + Guid.NewGuid().ToString("N").Substring(0, 10);
            Register(host, name, "secret1", name + "@mail.example");
            App.AvatarProfile.Instance().SetDressId(3);
            Assert.True(host.Tap("Back"));
            host.Frames(100);
            Assert.True(Profile().Settings.OnlineSaved == true);

            Host other = ToUserBar();
            Assert.True(other.Tap("Login"));
            other.Frames(30);
            Login(other, name, "secret1");
            Assert.Equal(name, Profile().Player.Nickname);
            Assert.Equal("3", Profile().Settings["Dress"]);
        }

        // With the server's setting to ask for its terms again (GAME_SERVER_ASK_TERMS=1),
        // a login leads through them to the profile editor (the basic form: ModeGameMenu opens no
        // other); it shows the e-mail the server holds and saves a changed one, which the editor
        // shows after the next login.
        [Fact]
        public void EditedEmailComesBackAfterTheNextLogin()
        {
            GameServer.Server server = Start.Server;
            Environment.SetEnvironmentVariable("GAME_SERVER_ASK_TERMS", "1");
            server.Stop();
            server.Start(server.Port, server.DataFolder, server.FilesFolder);
            try
            {
                string name = "R" + Guid.NewGuid().ToString("N").Substring(0, 10);
                Start.Account(name, "secret1", true);
                Host host = EditProfile(name, name + "@mail.example");
                Assert.True(host.TapLast(name + "@mail.example"));
                host.Type(new string('\b', (name + "@mail.example").Length) + name + "@new.example");
                Assert.True(host.TapLast("Save"));
                host.WaitFor(() => !SceneState.TickGuarded<RegisterScreen>().IsActive());
                Assert.Equal(name + "@new.example", server.Accounts.Find(name).Email);
                Assert.Equal(name, Profile().Player.Nickname);
                EditProfile(name, name + "@new.example");
            }
            finally
            {
                Environment.SetEnvironmentVariable("GAME_SERVER_ASK_TERMS", null);
                server.Stop();
                server.Start(server.Port, server.DataFolder, server.FilesFolder);
            }
        }

        /// <summary>
        /// On a new device, logs in to the account, accepts the terms the server asks for and
        /// waits for the profile editor to show the e-mail.
        /// </summary>
        private static Host EditProfile(string name, string email)
        {
            Host host = Start.Account(name, "secret1", false);
            Assert.True(host.Tap("I accept the terms"));
            Assert.True(host.TapLast("Next"));
            host.WaitFor(() => host.Texts().Contains(email));
            Assert.True(SceneState.TickGuarded<RegisterScreen>().IsActive());
            Assert.Contains(email, host.Texts());
            return host;
        }

        private static string Country()
        {
            return Start.Server.Country;
        }

        private static Magic.Game.Common.Profile.XmlProfile Profile()
        {
            return SceneState.TickGuarded<ProfileStore>().GetCurrentProfile();
        }

        /// <summary>
        /// From the main menu to the level selection, where the user bar shows Login.
        /// </summary>
        private static Host ToUserBar()
        {
            Host host = Start.Menu();
            Assert.True(host.Until<MainMenuState>());
            host.Frames(30);
            Assert.True(host.Tap("Play"), string.Join("|", host.Texts()));
            host.Frames(60);
            return host;
        }

        /// <summary>
        /// User bar Login, then Register on the sign-up screen (its buttons show the coin gift, not a
        /// text), the terms, and the form.
        /// </summary>
        private static void Register(Host host, string name, string password, string email)
        {
            Assert.True(host.Tap("Login"));
            host.Frames(30);
            Assert.True(SceneState.TickGuarded<OfflineLoginScreen>().IsActive());
            host.Tap(512, 395);
            host.Frames(30);
            Assert.True(host.Tap("I accept the terms"));
            Assert.True(host.TapLast("Next"));
            host.Frames(30);
            host.TypeInto(0, name);
            host.TypeInto(1, password);
            host.TypeInto(2, password);
            host.TypeInto(3, email);
            Assert.True(host.TapLast("Register"));
            host.Frames(200);
            // the Facebook connect offer that follows a registration
            host.TapLast("Cancel");
            host.Frames(30);
        }

        /// <summary>
        /// From the sign-up screen: Login, then the login form.
        /// </summary>
        private static void Login(Host host, string name, string password)
        {
            if (SceneState.TickGuarded<OfflineLoginScreen>().IsActive())
            {
                host.Tap(512, 305);
                host.Frames(30);
            }
            host.TypeInto(0, name);
            host.TypeInto(1, password);
            host.Tap(914, 718);
            host.Frames(200);
        }
    }
}
