/*
 * Drives the main menu and the screens it opens through a Host. Each test taps buttons by their
 * text or by screen position, then checks the drawn texts, the state names entered since the last
 * drain, and the engine's opened-URL list and running flag. TakeEntered is drained before the taps
 * that must enter nothing. The modal screens (licence, exit confirmation, quick help) are checked
 * by tapping a menu button underneath them and expecting no new state.
 */
using System.Linq;
using App.FriendDuels;
using App.Gameplay;
using App.States;
using Player;
using Startup;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// xUnit does not run tests of one collection in parallel, which matters because the engine's
    /// static URL list, running flag and SceneState are shared.
    /// </summary>
    [Collection("engine")]
    public class GuiMenuTests
    {
        // The main menu's buttons, the sound toggle and the web links.
        [Fact]
        public void MainMenuButtonsWork()
        {
            Host host = Start.Menu();
            Assert.True(host.Until<MainMenuState>());
            foreach (string text in new[] { "Play", "Credits", "Share", "Exit", "Sound", "Web", "Facebook", "Terms" })
            {
                Assert.Contains(text, host.Texts());
            }
            // The drawn texts include style and image names as well as labels, so the background
            // and the sound button's style can be checked by name.
            Assert.Contains("BackgroundMain", host.Texts());

            Assert.Contains("ButtonSound", host.Texts());
            // Sound swaps the button's style between ButtonSound and ButtonNoSound, and the second
            // tap brings it back to where it started.
            Assert.True(host.Tap("Sound"));
            Assert.Contains("ButtonNoSound", host.Texts());
            Assert.True(host.Tap("Sound"));
            Assert.Contains("ButtonSound", host.Texts());

            // The list is cleared so that only these three taps are compared, in their order.
            Engine.OpenedUrls.Clear();
            Assert.True(host.Tap("Web"));
            Assert.True(host.Tap("Facebook"));
            Assert.True(host.Tap("Terms"));
            Assert.Equal(new[] { "http://127.0.0.1:8787/web", "http://127.0.0.1:8787/facebook", "http://127.0.0.1:8787/terms" }, Engine.OpenedUrls);

            // the guest's variant (SignupScreen) adds sign-up and login, here with the coin gift on them
            GUI.DrawCall[] prices = host.Screen.Where(c => c.Kind == "Label" && c.Text == "+ 50").ToArray();
            // Exactly two labels read "+ 50", so the second is tapped at the centre of its
            // rectangle, not by its text.
            Assert.Equal(2, prices.Length);
            host.Tap(prices[1].Rect.center.x, prices[1].Rect.center.y);
            Assert.True(host.Until<LoginMenu>(5));
        }

        // The licence is shown over the main menu until accepted, and the acceptance is kept.
        [Fact]
        public void LicenceShownUntilAccepted()
        {
            // A new data folder means no acceptance is stored yet, so the licence must appear.
            string data = Start.NewFolder();
            Host host = Start.Init(RuntimePlatform.Android, data);
            Assert.True(host.Until<LicenseMenu>());
            host.Ready();
            Assert.Contains("Accept", host.Texts());
            Assert.Contains("Play", host.Texts());

            // the main menu under the modal licence takes no taps
            host.TakeEntered();
            // The tap still finds Play, but the drained entered list stays empty and the licence
            // stays active.
            Assert.True(host.Tap("Play"));
            host.Frames(10);
            Assert.Empty(host.TakeEntered());
            Assert.True(SceneState.TickGuarded<LicenseMenu>().IsActive());

            Assert.True(host.Tap("Accept"));
            host.Frames(10);
            Assert.DoesNotContain("Accept", host.Texts());
            Assert.Contains("Play", host.Texts());

            // Starting again on the same folder reads the stored acceptance, so LicenseMenu is not
            // entered.
            host = Start.Init(RuntimePlatform.Android, data);
            Assert.True(host.Until<MainMenuState>());
            host.Ready().Frames(30);
            Assert.DoesNotContain("LicenseMenu", host.TakeEntered());
            Assert.Contains("Play", host.Texts());
        }

        // On iPhone the licence is never asked.
        [Fact]
        public void IPhoneNeverAsksTheLicence()
        {
            // The same check as the Android restart, but on a first start with no acceptance
            // stored.
            Host host = Start.Init(RuntimePlatform.IPhonePlayer);
            Assert.True(host.Until<MainMenuState>());
            host.Frames(120);
            Assert.DoesNotContain("LicenseMenu", host.TakeEntered());
            Assert.DoesNotContain("Accept", host.Texts());
        }

        // Credits opens the credits screen; Back or a tap anywhere returns.
        [Fact]
        public void CreditsOpenAndReturn()
        {
            Host host = Start.Menu();
            Assert.True(host.Tap("Credits"));
            Assert.True(host.Until<CreditsMenu>(5));
            Assert.Contains("Back", host.Texts());
            Assert.DoesNotContain("Play", host.Texts());

            Engine.OpenedUrls.Clear();
            Assert.True(host.Tap("Back"));
            Assert.True(host.Until<MainMenuState>(5));
            Assert.Contains("Play", host.Texts());
            // Back returns without opening any link.
            Assert.Empty(Engine.OpenedUrls);

            Assert.True(host.Tap("Credits"));
            Assert.True(host.Until<CreditsMenu>(5));
            // A tap on no button, away from Back, also closes the credits.
            host.Tap(100, 300);
            Assert.True(host.Until<MainMenuState>(5));
            Assert.False(SceneState.TickGuarded<CreditsMenu>().IsActive());
        }

        // Exit asks to confirm; Cancel stays (the confirmation is modal), OK quits; Escape asks too.
        [Fact]
        public void ExitAsksToConfirm()
        {
            Host host = Start.Menu();
            Assert.True(host.Tap("Exit"));
            Assert.True(host.Until<ConfirmScreen>(5));
            Assert.Contains("Do you really want to quit the game?", host.Texts());

            host.TakeEntered();
            // The confirmation is modal: Credits is found under it, but CreditsMenu is not
            // entered.
            Assert.True(host.Tap("Credits"));
            Assert.DoesNotContain("CreditsMenu", host.TakeEntered());

            Assert.True(host.Tap("Cancel"));
            host.Frames(5);
            Assert.False(SceneState.TickGuarded<ExitMenu>().IsActive());
            Assert.True(SceneState.TickGuarded<MainMenuState>().IsActive());
            // Cancel closes the exit menu and leaves the engine running.
            Assert.True(Engine.Running);

            // Escape opens the same confirmation, and OK there clears Engine.Running.
            host.Key(KeyCode.Escape);
            Assert.True(host.Until<ConfirmScreen>(5));
            Assert.True(host.Tap("OK"));
            host.Frames(5);
            Assert.False(Engine.Running);
        }

        // The quick help of the current screen, over it and modal, closed with OK.
        [Fact]
        public void QuickHelpOverTheMenu()
        {
            Host host = Start.Menu();
            Assert.True(host.Tap("?"));
            Assert.True(host.Until<QuickHelpScreen>(5));
            Assert.Contains(host.Texts(), t => t.StartsWith("Tap Play to pick a track"));

            host.TakeEntered();
            Assert.True(host.Tap("Play"));
            Assert.Empty(host.TakeEntered());

            Assert.True(host.Tap("OK"));
            host.Frames(5);
            Assert.False(SceneState.TickGuarded<QuickHelpScreen>().IsActive());
            Assert.True(SceneState.TickGuarded<MainMenuState>().IsActive());
        }

        // The help pages, paged within their count.
        [Fact]
        public void HelpPagesStayInRange()
        {
            Host host = Start.Menu();
            Assert.True(host.Until<MainMenuState>());
            // The pager is opened directly as a sub-state of the main menu, not through a button.
            SceneState.TickGuarded<MainMenuState>().ActivateSubState<HelpPagerMenu>();
            host.Frames(5);
            Assert.Contains("Racing", host.Texts());

            // Prev on the first page stays on Racing, and a second Next stays on Stars, so paging
            // is clamped at both ends.
            Assert.True(host.Tap("Prev"));
            Assert.Contains("Racing", host.Texts());
            Assert.True(host.Tap("Next"));
            Assert.Contains("Stars", host.Texts());
            Assert.True(host.Tap("Next"));
            Assert.Contains("Stars", host.Texts());
        }
    }
}
