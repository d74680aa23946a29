/*
 * Level selection screen. OnLateEnable loads a Facebook or non-Facebook layout, pairs the layout's
 * level canvases with the edition's levels by index, and marks each level as locked or unlocked
 * from the player's stars. Picking an unlocked level opens the track selection screen after the
 * current state is popped, and picking a locked one shows LockedLevelMenu. OnDeactivate writes the
 * selected level's name into the user config and saves it. Settings, avatar and achievements hide
 * the content canvas and switch to their own states, while Back reuses the OnOpened routing.
 */
using System.Collections.Generic;
using System.Linq;

using App2;
using Startup;
using Ads;
using Client;
using Core;
using App.Gameplay;
using i;

using UnityEngine;

using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

using Canvas = Magic.Gui.Unity.Controls.Canvas;
using Logger = Core.Logger;

namespace App.FriendDuels
{
    public class LevelSelectionMenu : OnlineProfileSyncer
    {
        public Button ButtonAchievements;
        public Button ButtonAvatar;
        public Button ButtonBack;
        public Button ButtonSettings;

        private LevelItem selectedLevel;
        protected XmlGameEdition Edition;
        private XmlGameUserConfig userConfig;
        protected List<LevelItem> LevelItems;

        public LevelSelectionMenu()
        {
        }

        protected override void OnOpened()
        {
            // If GoBack() succeeds and no state is current, the level grid is shown again.
            // Otherwise the main menu is made the root after the pop.
            if (GoBack())
            {
                if (CurrentState() == null)
                {
                    CanvasContent.IsVisible = true;
                }
            }
            else
            {
                this.InvokeAfterPop(ShowMainMenu, true);
            }
        }

        public override void OnDeactivate()
        {
            XmlGameUserConfig config = TickGuarded<UserConfigStore>().GetConfig() as XmlGameUserConfig;

            // Without the typed config, the method logs and returns here, before the save, the
            // menu bar notice and base.OnDeactivate.
            if (config == null)
            {
                Logger.A("XmlGameUserConfig is null");
                return;
            }

            if (selectedLevel != null)
            {
                // Set for locked picks too, since SelectLevel records the level before checking
                // the lock.
                config.LevelName = selectedLevel.Level.Name;
            }

            TickGuarded<UserConfigStore>().SaveConfig();
            TickGuarded<MenuBarManager>().RequestStateChange(this);

            base.OnDeactivate();
        }

        protected override void OnLateEnable()
        {
            base.OnLateEnable();
            TickGuarded<ModeGameMenu>().SetBackgroundTexture("BackgroundLevel.png");

            Edition = (XmlGameEdition) TickGuarded<AppSettings>().edition;
            // The mode string is passed to GuiReader as a layout variant, so each edition type can
            // load its own version of the screen.
            string mode = Edition.IsFacebookEnabled() ? "facebook" : "non-facebook";

            userConfig = TickGuarded<UserConfigStore>().GetConfig() as XmlGameUserConfig;

            if (userConfig == null)
            {
                Logger.A("XmlGameUserConfig is null");
                return;
            }

            // Cleared so that leaving without a pick doesn't overwrite the stored LevelName with
            // an older choice.
            selectedLevel = null;

            this.ChangeActiveSubstate(GuiReader.A(this, "StateMenuLevelSelection", new List<string>() { mode }));

            TickGuarded<MenuBarManager>().ChangeToState(this);

            this.PreUpdate<UserBarMenu>();
            SetupMenu();

            // The avatar button is hidden when the edition has DressCustomization turned off.
            if (!Edition.DressCustomization)
            {
                ButtonAvatar.IsVisible = false;
            }

            this.GetNextSibling().InvokeLayout();

            ButtonSettings.aQm = OnSettingsClicked;
            ButtonBack.aQm = OnBackClicked;
            ButtonAvatar.aQm = OnAvatarClicked;
            ButtonAchievements.aQm = OnAchievementsClicked;

            BuildLevelItems();
        }

        private void BuildLevelItems()
        {
            LevelItems = new List<LevelItem>();
            List<XmlGameLevel> levels = Edition.GetLevels();
            LinkedList<Canvas> all = CanvasContent.GetAllControlsByType<Canvas>();

            // Canvases are paired with levels by their order in the returned collection. With 5
            // level canvases and 3 levels, canvases 3 and 4 are hidden. Levels beyond the canvas
            // count get no item.
            List<Canvas> levelcanvases = all.Where(c => c.GetId().StartsWith("CanvasLevel")).ToList();

            for (int i = 0; i < levelcanvases.Count; i++)
            {
                Canvas levelcanvas = levelcanvases[i];
                bool visible = i < levels.Count;

                levelcanvas.IsVisible = visible;

                if (visible)
                {
                    XmlGameLevel level = levels[i];
                    LevelItem levelitem = CreateLevelItem(level, levelcanvas);

                    // levelitem is declared inside the loop body, so each button's lambda selects
                    // its own item.
                    levelitem.Button.aQm = (s) =>
                    {
                        this.SelectLevel(levelitem);
                    };

                    int stars = TickGuarded<HealthEconomy>().GetLevelStarsPrefix(level.Name);
                    int maxStars = XmlGameTrack.GetMaxStarsForLevel(levelitem.Level.Name);

                    // Shows earned over possible stars, for example "4/9".
                    levelitem.StarsLabel.A(stars + "/" + maxStars);

                    LevelItems.Add(levelitem);
                    RefreshLevelItem(levelitem);
                }
            }
        }

        protected virtual LevelItem CreateLevelItem(XmlGameLevel level, Canvas lc)
        {
            return new LevelItem(level, lc);
        }

        protected virtual void RefreshLevelItem(LevelItem levelitem)
        {
            int currentstars = TickGuarded<HealthEconomy>().CurrentStars;
            // A level unlocks when the current star total reaches StarsForUnlock, when the economy
            // holds an item named after the level, or when the debug flag is set. For example, 12
            // stars against a threshold of 15 stays locked unless the item is held.
            bool unlocked = currentstars >= levelitem.Level.StarsForUnlock || TickGuarded<HealthEconomy>().HasItem(levelitem.Level.Name) || Logger.A(DebugFlags.aas);

            levelitem.IsLocked = !unlocked;
            // The earned-stars canvas is shown only for unlocked levels. Locked ones show the
            // unlock threshold instead.
            levelitem.CanvasStars.IsVisible = unlocked;

            if (levelitem.IsLocked)
            {
                levelitem.UnlockStarsLabel.A(string.Empty + levelitem.Level.StarsForUnlock);
                levelitem.Button.A("ButtonLevelLocked", "png");
            }
            else
            {
                levelitem.Button.A("ButtonLevel" + levelitem.Level.Name, "png");
            }
        }

        protected virtual bool ReplaceSelf(ControlNode state)
        {
            // True only for the signup, login, register and profile-delete states.
            return state is SignupMenuState || state is LoginMenu || state is RegisterScreen || state is ProfileDeleteMenu;
        }

        protected virtual void FormatTitle(ref string type)
        {
        }

        /// <summary>
        /// For the three known states, the answer comes from that state's own flag. Any other state
        /// gives true.
        /// </summary>
        protected virtual bool Deactivate(ControlNode state)
        {
            LoginMenu menuTrackState = state as LoginMenu;

            if (menuTrackState != null)
            {
                return menuTrackState.GetCanLogin();
            }

            RegisterScreen menuStoryState = state as RegisterScreen;

            if (menuStoryState != null)
            {
                return menuStoryState.IsAutoFill;
            }

            ProfileDeleteMenu menuOnlineState = state as ProfileDeleteMenu;

            if (menuOnlineState != null)
            {
                return menuOnlineState.wasCancelled;
            }

            return true;
        }

        protected virtual void OnNavigationClicked(Button item)
        {
            // Settings and avatar also turn off camera ads, but achievements only hides the
            // content.
            if (item == ButtonSettings)
            {
                CanvasContent.IsVisible = false;
                TickGuarded<ModeGameMenu>().EnabledCameraAds = false;

                this.ReplaceState(TickGuarded<OptionsMenu>());
            }
            else if (item == ButtonAvatar)
            {
                CanvasContent.IsVisible = false;
                TickGuarded<ModeGameMenu>().EnabledCameraAds = false;

                this.ReplaceState(TickGuarded<AvatarOptionsMenu>());
            }
            else if (item == ButtonAchievements)
            {
                CanvasContent.IsVisible = false;

                this.ReplaceState(TickGuarded<AchievementsScreen>());
            }
        }

        private void SelectLevel(LevelItem levelitem)
        {
            selectedLevel = levelitem;

            if (selectedLevel.IsLocked)
            {
                // Level must be set before PreUpdate so the locked-level state has the level when
                // it starts.
                TickGuarded<LockedLevelMenu>().Level = selectedLevel.Level;
                this.PreUpdate<LockedLevelMenu>();
            }
            else
            {
                // Unlocked levels go to track selection only after the current state has been
                // popped.
                this.InvokeAfterPop(ShowTrackSelection, true);
            }
        }

        private void ShowMainMenu()
        {
            this.EnsureRoot<MainMenuState>();
        }

        private void OnSettingsClicked(Button item)
        {
            OnNavigationClicked(item);
        }

        private void OnBackClicked(Button item)
        {
            OnOpened();
        }

        private void OnAvatarClicked(Button item)
        {
            OnNavigationClicked(item);
        }

        private void OnAchievementsClicked(Button item)
        {
            OnNavigationClicked(item);
        }

        private void ShowTrackSelection()
        {
            this.EnsureRoot<TrackSelectionScreen>();
        }

        public class LevelItem
        {
            public Canvas CanvasStars;
            public Canvas Canvas;
            public Label StarsLabel;
            public Label UnlockStarsLabel;
            public Button Button;
            public XmlGameLevel Level;
            public bool IsLocked;

            /// <summary>
            /// If lc is null, the control fields stay null, so callers that use Button need a real
            /// canvas.
            /// </summary>
            public LevelItem(XmlGameLevel level, Canvas lc)
            {
                Level = level;
                Canvas = lc;

                if (Canvas != null)
                {
                    Button = lc.GetControlById<Button>("ButtonTrack");
                    UnlockStarsLabel = lc.GetControlById<Label>("LabelUnlockStars");
                    StarsLabel = lc.GetControlById<Label>("LabelStars");
                    CanvasStars = lc.GetControlById<Canvas>("CanvasStars");
                }
            }
        }
    }
}
