/*
 * Drives the game through a test host to check the parts around racing: the share screen's mail,
 * SMS and invite actions, when the rate and login prompts show, adding, switching and deleting
 * device profiles, settings and control scheme kept across a restart, the one-time home location
 * question, the debug menu gated by flags in the settings resource, and a full menu walk in a
 * separate player process. Most tests start the game with Start.Menu or Start.Init, tap labelled
 * controls, advance frames, then read the user config or the active states through
 * SceneState.TickGuarded. Tests that call Start.Init again on the same data folder check what a
 * later start still sees. The "engine" collection keeps xUnit from running these tests in parallel
 * with the other engine tests.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using App;
using App.Achievements;
using App.FriendDuels;
using App.Gameplay;
using App.Screens;
using App.States;
using Magic.Game.Common.User;
using Player;
using Startup;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Sharing, rating, profiles, settings, the debug menus and the run check.
    /// </summary>
    [Collection("engine")]
    public class ProfTests
    {
        /// <summary>
        /// Looks the store up on each call instead of caching it, so no config object from an
        /// earlier start is held across Start.Init; the cast throws if the store holds another
        /// config type.
        /// </summary>
        private static XmlGameUserConfig UserConfig()
        {
            return (XmlGameUserConfig)SceneState.TickGuarded<UserConfigStore>().GetConfig();
        }

        /// <summary>
        /// First throws when no MainMenuState reports itself active, which fails the calling test.
        /// </summary>
        private static MainMenuState MainMenu()
        {
            return UnityEngine.Object.FindObjectsOfType<MainMenuState>().First(s => s.IsActive());
        }

        private static bool IsMusicOn()
        {
            // Music counts as on when the config has no MUSIC volume entry or its value is exactly
            // 1; any other value, such as 0 or 0.5, reads as off.
            SoundGroupPair pair = UserConfig().SoundVolumes.Find(p => p.Id == SoundGroupManager.SoundGroup.MUSIC.ToString());
            return pair == null || pair.Value == 1f;
        }

        [Fact]
        public void ShareOpensMailAndSmsThenBackAndInvite()
        {
            Host host = Start.Menu();
            // Sets the host's Facebook friend data before the share screen opens, so the invite
            // handler has friends to connect to.
            host.Facebook("1001,Ann;1002,Bob,installed");
            // The message joins every visible text with '|', so a label that is not found shows
            // what the screen held instead.
            Assert.True(host.Tap("Share"), string.Join("|", host.Texts()));
            Assert.True(host.Until<ShareState>(30));
            host.Frames(5);
            // Cleared once the share screen has settled, so index 0 is the URL of the E-mail tap
            // and index 1 that of the SMS tap.
            Engine.OpenedUrls.Clear();
            Assert.True(host.Tap("E-mail"), string.Join("|", host.Texts()));
            Assert.True(host.Tap("SMS"), string.Join("|", host.Texts()));
            // Spaces are sent as %20: a mail or SMS app reads '+' literally.
            Assert.StartsWith("mailto:?subject=Try%20this", Engine.OpenedUrls[0]);
            Assert.Contains("&body=I%20am", Engine.OpenedUrls[0]);
            Assert.StartsWith("sms:?body=Race%20me", Engine.OpenedUrls[1]);
            Assert.True(host.Tap("Back"), string.Join("|", host.Texts()));
            host.Frames(10);
            // Back closes the share state and leaves the main menu's canvas shown again.
            Assert.False(SceneState.TickGuarded<ShareState>().IsActive());
            Assert.True(MainMenu().CanvasContent.IsVisible);
            Assert.True(host.Tap("Share"), string.Join("|", host.Texts()));
            host.Frames(5);
            // Called here only to drop the states entered so far, so the next call returns what
            // the invite tap entered.
            host.TakeEntered();
            Assert.True(host.Tap("Invite friends"), string.Join("|", host.Texts()));
            host.Frames(10);
            Assert.Contains("FacebookInviteHandler", host.TakeEntered());
            // sent to the friend of the start program's Facebook user
            Assert.True(SceneState.TickGuarded<Ads.FacebookInviteHandler>().IsConnected());
        }

        // Later postpones the dialog; No disables it and writes the feedback mail.
        [Theory]
        [InlineData("Later")]
        [InlineData("No, send feedback")]
        public void RateDialogOpensOnResumeOnceAppStartsReachTheThreshold(string answer)
        {
            // A fresh folder keeps start counts from other tests out; this first start is start 1.
            string data = Start.NewFolder();
            Host host = Start.Menu(data: data);
            // Starts 2 to 6: the 6th is one short of the threshold of 7.
            for (int start = 2; start <= 6; start++)
            {
                host = Start.Init(data: data);
                Assert.True(host.Until<MainMenuState>());
                host.Frames(30);
            }
            // A pause and resume on start 6 must not bring the rate dialog, shown by
            // WelcomeScreen.
            host.Pause();
            host.Resume();
            host.Frames(10);
            Assert.False(SceneState.TickGuarded<WelcomeScreen>().IsActive());

            // Start 7 reaches it: the dialog comes with the next resume.
            host = Start.Init(data: data);
            Assert.True(host.Until<MainMenuState>());
            host.Frames(30);
            Assert.Equal(7, UserConfig().RateDialog.AppStarts);
            host.Pause();
            host.Resume();
            Assert.True(host.Until<WelcomeScreen>(30));
            host.Frames(5);
            // Cleared so that Last() below is the URL opened by the "No" answer.
            Engine.OpenedUrls.Clear();
            Assert.True(host.Tap(answer), string.Join("|", host.Texts()));
            host.Frames(5);
            Assert.False(SceneState.TickGuarded<WelcomeScreen>().IsActive());
            // Later counts one postponement and resets the start count to 0; the other answer
            // turns the dialog off. Either way the tracker stops asking.
            if (answer == "Later")
            {
                Assert.Equal(1, UserConfig().RateDialog.Later);
                Assert.Equal(0, UserConfig().RateDialog.AppStarts);
            }
            else
            {
                Assert.False(UserConfig().RateDialog.Enabled);
                Assert.StartsWith("mailto:feedback@127.0.0.1?subject=Feedback%20on%20the%20game&body=Product", Engine.OpenedUrls.Last());
            }
            Assert.False(SceneState.TickGuarded<PromptController>().RateDialog.ShouldShowRateDialog());
        }

        [Fact]
        public void RateAndLoginPromptRules()
        {
            Start.Menu();
            // The live rate record of the config: each RateDialogTracker built below is checked
            // against the fields set just before it.
            XmlGameUserConfig.PromptRate rate = UserConfig().RateDialog;
            // Before any postponement, elapsed days and earned stars count as well as app starts.
            rate.TimestampTicks = DateTime.UtcNow.AddDays(-11).Ticks;
            Assert.True(new PromptController.RateDialogTracker().ShouldShowRateDialog());
            // With the timestamp reset to now, only the 5 stars can make the dialog show.
            rate.TimestampTicks = DateTime.UtcNow.Ticks;
            rate.Stars = 5;
            Assert.True(new PromptController.RateDialogTracker().ShouldShowRateDialog());
            // After one, only app starts do (threshold 14 at Later 1).
            rate.Later = 1;
            rate.AppStarts = 0;
            // A timestamp 100 days old no longer counts once postponed, so with 0 starts the
            // dialog stays hidden.
            rate.TimestampTicks = DateTime.UtcNow.AddDays(-100).Ticks;
            Assert.False(new PromptController.RateDialogTracker().ShouldShowRateDialog());
            rate.AppStarts = 13;
            Assert.True(new PromptController.RateDialogTracker().ShouldShowRateDialog());
            // Pins one value of the sequence helper: arguments 7 and 4 give 35.
            Assert.Equal(35, PromptController.ComputeSequenceTerm(7, 4));

            // The login prompt counts starts for the guest only.
            UserConfig().LoginPrompt.AppStarts = 2;
            Assert.True(new PromptController.LoginPromptTracker().ShouldShowPrompt());
            // Once a named profile is logged in, the guest's start count no longer brings the
            // prompt.
            SceneState.TickGuarded<ProfileStore>().LoginOrCreate("alice", "pw");
            Assert.False(new PromptController.LoginPromptTracker().ShouldShowPrompt());
        }

        [Fact]
        public void SecondProfileIsMadeChosenAndDeletedFromTheUserBar()
        {
            string data = Start.NewFolder();
            Host host = Start.Menu(data: data);
            // On a fresh folder the user bar shows the guest and a Login button.
            Assert.True(host.Tap("Play"), string.Join("|", host.Texts()));
            Assert.True(host.Until<UserBarMenu>(60));
            host.Frames(5);
            Assert.Contains("Guest", host.Texts());
            Assert.Contains("Login", host.Texts());

            // What LoginMenu does after the server accepted each login.
            ProfileStore profiles = SceneState.TickGuarded<ProfileStore>();
            // Each login adds its profile, in order, to both the offline store and the profile
            // store.
            profiles.LoginOrCreate("alice", "pw1");
            profiles.LoginOrCreate("bob", "pw2");
            OfflineProfileStore offline = SceneState.TickGuarded<OfflineProfileStore>();
            Assert.Equal(new[] { "alice", "bob" }, offline.GetConfig().ProfilList.Select(p => p.Nickname));
            Assert.Equal(new[] { "alice", "bob" }, profiles.GetConfig().ProfilList.Select(p => p.Player.Nickname));
            // With two profiles, stepping forward from bob gives alice and stepping back gives bob
            // again.
            Assert.Equal("alice", profiles.SelectNextProfile().Player.Nickname);
            Assert.Equal("bob", profiles.SelectPreviousProfile().Player.Nickname);
            // Logging alice in again makes her current without adding a second entry, as the
            // single "bob" left after the delete shows.
            profiles.LoginOrCreate("alice", "pw1");
            host.Frames(5);
            Assert.Contains("alice", host.Texts());
            Assert.Equal("alice", offline.GetCurrentOfflineProfile().Nickname);

            // Logout deletes the current profile after a confirmation, then logs in the next one.
            Assert.True(host.Tap("Logout"), string.Join("|", host.Texts()));
            Assert.True(host.Until<ConfirmScreen>(30));
            host.Frames(3);
            Assert.Contains("Do you really want to log out and remove the profile alice from this device?", host.Texts());
            Assert.True(host.Tap("OK"), string.Join("|", host.Texts()));
            // The delete runs over many frames; a second OK dialog may follow, and is tapped only
            // when it shows.
            host.Frames(120);
            if (host.Texts().Contains("OK"))
            {
                host.Tap("OK");
            }
            host.Frames(10);
            Assert.False(SceneState.TickGuarded<ProfileDeleteMenu>().IsActive());
            Assert.Equal(new[] { "bob" }, profiles.GetConfig().ProfilList.Select(p => p.Player.Nickname));

            // Kept on the device for the next start.
            Assert.True(Start.Init(data: data).Until<MainMenuState>());
            Assert.Equal("bob", SceneState.TickGuarded<ProfileStore>().GetCurrentProfile().Player.Nickname);
        }

        [Fact]
        public void SettingsAreKeptForTheNextStart()
        {
            string data = Start.NewFolder();
            Host host = Start.Menu(data: data);
            host.Settings();
            // Toggle labels show the current state, so tapping "Vibration: off" turns vibration on
            // and relabels it.
            Assert.True(host.Tap("Vibration: off"), string.Join("|", host.Texts()));
            Assert.True(host.Tap("Music: on"), string.Join("|", host.Texts()));
            Assert.Contains("Vibration: on", host.Texts());
            Assert.Contains("Music: off", host.Texts());
            Assert.True(host.Tap("Language"), string.Join("|", host.Texts()));
            Assert.Contains("English", host.Texts());
            // The clear-config button needs the DebugOptions flag.
            Assert.DoesNotContain("Clear Config", host.Texts());
            Assert.True(UserConfig().Vibration);
            Assert.False(IsMusicOn());
            // Escape leaves the options menu, as its Back button would.
            host.Key(KeyCode.Escape);
            host.Frames(10);
            Assert.False(SceneState.TickGuarded<OptionsMenu>().IsActive());

            // The same folder on a new start must give back both changed values.
            Assert.True(Start.Init(data: data).Until<MainMenuState>());
            Assert.True(UserConfig().Vibration);
            Assert.False(IsMusicOn());
        }

        // The control scheme is swiped to on the settings screen, kept in the profile's
        // controls when the screen is left, and the next race (after a restart) drives with it.
        [Fact]
        public void ControlSchemeChosenInSettingsDrivesTheNextRace()
        {
            string data = Start.NewFolder();
            Host host = Start.Menu(data: data);
            host.Settings();
            Assert.Contains("SchemeControlsA", host.Texts());
            // A short swipe over the scheme pages to the left: one page on.
            host.Down(900, 520);
            for (float x = 860; x >= 700; x -= 40)
            {
                host.Move(x, 520);
            }
            host.Up();
            host.Frames(5);
            Assert.True(host.Tap("Back"), string.Join("|", host.Texts()));
            host.Frames(10);
            Assert.False(SceneState.TickGuarded<OptionsMenu>().IsActive());

            // Restarted on the same folder, so the race reads the scheme stored when the screen
            // was left.
            host = Start.Init(data: data);
            Assert.True(host.Until<MainMenuState>());
            host.Ready().Frames(5);
            host.ToRace();
            // The race's control selector hands back the scheme in use; its label must be the one
            // swiped to, not the default.
            TouchDriveInput scheme = (SceneState.TickGuarded<App.Hud.RaceManager>().ResetSubstate() as ControlSchemeSelector).MarkDirty();
            Assert.Equal("ControlsAM", scheme.Label);
            // The race HUD laid the chosen scheme's buttons out.
            Assert.True(scheme.GetThrottleButton().Bounds.width > 1f);
        }

        // After the licence a new user is asked for the home location: one flag per
        // edition location; the flag held is the profile's location; asked once only.
        [Fact]
        public void HomeLocationIsAskedOnceAndTheHeldFlagKept()
        {
            string data = Start.NewFolder();
            // Starts a new user on the location question; holding the flag sets the profile's
            // location to 2 before OK is tapped.
            Host host = Start.LocationScreen(data);
            host.HoldFlag("FlagCH");
            host.Frames(2);
            Assert.Equal(2, SceneState.TickGuarded<ProfileStore>().GetCurrentProfile().Player.Location);
            Assert.True(host.Tap("OK"));
            host.Frames(5);
            Assert.False(SceneState.TickGuarded<LocationSelectState>().IsActive());
            // The config flag that keeps the question from coming back on later starts.
            Assert.True(UserConfig().LocationChosen);
            Application.Quit();
            host.Frames(1);

            host = Start.Init(data: data);
            Assert.True(host.Until<MainMenuState>());
            host.Frames(30);
            Assert.False(SceneState.TickGuarded<LocationSelectState>().IsActive());
        }

        // In a release build the corner tap does nothing; a developer build (TouchToggle
        // and DebugOptions set in the shipped ApplicationSettings resource, as the README says)
        // opens the debug menu there, and its "Clear Config" as well as the settings screen's clears.
        [Fact]
        public void DebugMenuOpensByCornerTapOnlyWithTheTouchToggleFlag()
        {
            Host host = Start.Menu();
            // The debug menu's state is active in a release build, yet its canvas stays hidden
            // after the corner tap.
            EconomyDebugMenu menu = SceneState.TickGuarded<EconomyDebugMenu>();
            Assert.True(menu.IsActive());
            host.Tap(20, 20);
            Assert.False(menu.CanvasContent.IsVisible);

            string path = Path.Combine(Host.FindAssets(), "Resources", "ApplicationSettings.xml");
            string release = File.ReadAllText(path);
            // The evaluator runs once per match, in order, so slot is the index of each false
            // entry; only the indices of TouchToggle and DebugOptions become true. This relies on
            // every entry before them being false.
            int slot = 0;
            string developer = System.Text.RegularExpressions.Regex.Replace(release, "<boolean>false</boolean>", m =>
            {
                int flag = slot++;
                return flag == (int)App2.DebugFlags.TouchToggle || flag == (int)App2.DebugFlags.DebugOptions ? "<boolean>true</boolean>" : m.Value;
            });
            // The finally block writes the release text back even when an assertion fails, so
            // later tests start with release settings.
            try
            {
                File.WriteAllText(path, developer);
                host = Start.Menu();
                menu = SceneState.TickGuarded<EconomyDebugMenu>();
                host.Tap(20, 20);
                Assert.True(menu.CanvasContent.IsVisible);
                Assert.True(host.Tap("Functions"), string.Join("|", host.Texts()));
                // A visit count above 0 before the clear makes the -1 afterwards show that the
                // clear reset it.
                Assert.True(UserConfig().MainMenuVisits > 0);
                Assert.True(host.Tap("Clear Config"), string.Join("|", host.Texts()));
                Assert.Equal(-1, UserConfig().MainMenuVisits);
                Assert.False(UserConfig().AcceptedLicense);
                // Corner taps go back: functions, then the menu closes.
                host.Tap(20, 20);
                Assert.Contains("Functions", host.Texts());
                host.Tap(20, 20);
                Assert.False(menu.CanvasContent.IsVisible);

                // DebugOptions also shows the settings screen's Clear Config, which must reset the
                // same fields.
                host = Start.Menu().Settings();
                Assert.True(host.Tap("Clear Config"), string.Join("|", host.Texts()));
                Assert.Equal(-1, UserConfig().MainMenuVisits);
                Assert.False(UserConfig().AcceptedLicense);
            }
            finally
            {
                File.WriteAllText(path, release);
            }
        }

        [Fact]
        public void RunCheckWalksTheMenusToTheEnd()
        {
            string data = Start.NewFolder();
            // The player runs as its own dotnet process, with standard input and output redirected
            // and the working folder set to the one above the assets.
            ProcessStartInfo info = new ProcessStartInfo("dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                WorkingDirectory = Path.GetDirectoryName(Host.FindAssets()),
            };
            info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Player.dll"));
            // Android platform, the fresh data folder and the run-check switch.
            foreach (string arg in new[] { "--platform", "Android", "--data", data, "-runcheck" })
            {
                info.ArgumentList.Add(arg);
            }
            using (Process player = Process.Start(info))
            {
                // Closing input after the commands gives the player nothing further to read once
                // it quits after 9000 frames.
                player.StandardInput.Write("frames 9000\nquit\n");
                player.StandardInput.Close();
                // Reading all output before WaitForExit keeps a full output pipe from blocking the
                // player and the test.
                string output = player.StandardOutput.ReadToEnd();
                player.WaitForExit();
                // Each expected line marks a stage of the walk: its size, the licence tap, a
                // skipped control, the confirm tap and the end.
                Assert.Contains("runcheck: menu walk of 132 entries", output);
                Assert.Contains("runcheck: tap LicenseMenu.ButtonOk", output);
                Assert.Contains("runcheck:  ski: set full health", output);
                Assert.Contains("runcheck: entry 4: SignupScreen has no control ButtonToggleMenu, skipped", output);
                Assert.Contains("runcheck: tap ConfirmScreen.ButtonOk", output);
                Assert.Contains("runcheck: menu walk finished", output);
            }
        }
    }
}
