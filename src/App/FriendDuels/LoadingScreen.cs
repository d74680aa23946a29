/*
 * Loading screen shown before a duel starts. ShowLoading starts a duel-start ad and picks one of
 * three random background images. It also labels the level and track and loads hints from the
 * string table. Tick runs three things: it hides the discipline bar while the cancel canvas shows,
 * it moves the hint panels down once by the ad's offset after each loading refresh, and it swaps
 * in a new hint every ten seconds. Hints are drawn without repeats for the screen's lifetime, mode
 * hints are recorded as seen in the user config, and OnDeactivate stops the ad and resets the
 * flags.
 */
using System.Collections.Generic;
using UnityEngine;
using App2;
using Startup;
using Magic.Gui.Unity.Controls;
using Ads;
using App.States;
using App.Gameplay;
using App.Configuration;
using Magic.Game.Common.User;

using Canvas = Magic.Gui.Unity.Controls.Canvas;

namespace App.FriendDuels
{
    public class LoadingScreen : App.States.LoadingScreen
    {
        public const float HintIntervalSeconds = 10f;

        public Canvas CanvasHint;
        public Canvas CanvasMode;
        public Image ImageDiscipline;
        public Image ImageLoadingscreen;
        public Label LabelMode;
        public Label LabelTrack;
        public Text TextHint;
        public Text TextMode;

        private AdMobPluginManager adManager;

        private System.Random random = new System.Random();
        /// <summary>
        /// Set by each loading refresh and cleared once the hint panels have been moved by the ad
        /// offset, so each refresh shifts them once.
        /// </summary>
        private bool pendingAdOffset;
        /// <summary>
        /// Cached in ShowLoading from the edition's parallel-track check on the configured track
        /// name. When true, GetModeKey always returns ModeParallel.
        /// </summary>
        protected bool IsParallelTrack2;
        protected XmlGameUserConfig UserConfig;
        private List<LoadingHint> hints;
        /// <summary>
        /// Seconds since the last hint change. Tick adds Time.deltaTime only while isShowing is
        /// true.
        /// </summary>
        private float hintTimer;
        private bool isShowing;

        public LoadingScreen()
        {
        }

        protected override void OnLoadingRefresh()
        {
            base.OnLoadingRefresh();
            pendingAdOffset = true;
        }

        public override void OnDeactivate()
        {
            base.OnDeactivate();

            ResourceLoader.Z();
            TickGuarded<AdMobPluginManager>().D(false);
			pendingAdOffset = false;
            isShowing = false;
        }

        protected override void ShowLoading()
        {
            base.ShowLoading();

            isShowing = true;

            adManager = TickGuarded<AdMobPluginManager>();
            adManager.A(AdMobPluginManager.AdPlacement.DuelStart, AdMobPluginManager.AdFormat.Standard);
            adManager.D(true);
            adManager.aJ();

            hintTimer = 0f;
            UserConfig = (XmlGameUserConfig) TickGuarded<UserConfigStore>().GetConfig();
            IsParallelTrack2 = (TickGuarded<AppSettings>().edition as XmlGameEdition).IsParallelTrack(UserConfig.TrackName);

            if (ImageLoadingscreen != null)
            {
                // random.Next(1, 4) excludes its upper bound, so this picks LoadingScreen1, 2 or
                // 3.
                Texture2D screen = LoadRandomLoadingScreen(UserConfig.LevelName);

                if (screen != null)
                {
                    ImageLoadingscreen.A(screen);
                }
                
                XmlGameEdition ed = (XmlGameEdition)TickGuarded<AppSettings>().edition;
                XmlGameLevel level = ed.GetLevel(UserConfig.LevelName);
                // The track number is its 1-based position in the level. For level Order 2, the
                // third track gives "2-3". If the track isn't found, FindIndex gives -1 and the id
                // becomes "2-0".
                int trackNum = level.Tracks.FindIndex(IsCurrentTrack);
                string trackId = level.Order + "-" + (trackNum + 1);

                LabelTrack.A(StringTable.Translate(UserConfig.LevelName) + " " + trackId);

                ImageDiscipline.IsVisible = !CanvasCancelLoading.IsVisible;
                LoadDisciplineBar();
            }

            LoadHints();
        }

        protected virtual Texture2D LoadRandomLoadingScreen(string levelName)
        {
            int randomscreen = random.Next(1, 4);
            return ResourceLoader.A(this, "Gui/Textures/LoadingScreen" + randomscreen + ".png") as Texture2D;
        }
        protected virtual void LoadDisciplineBar()
        {
            string racetype = UserConfig.GameMode.ToString();
            // The bar texture name comes from the GameMode enum name, for example "LoadingBar"
            // followed by that name and ".png".
            Texture2D texture = ResourceLoader.A(this, "Gui/Textures/LoadingBar" + racetype + ".png") as Texture2D;

            ImageDiscipline.A(texture);
        }

        public override void Tick()
        {
            base.Tick();

            if (GetNextSibling() != null)
            {
                ImageDiscipline.IsVisible = !CanvasCancelLoading.IsVisible;
            }

            // This waits until the ad manager's aH() check passes and its aXc value is positive,
            // then shifts the hint and mode canvases down by aXc once.
            if (pendingAdOffset && adManager != null && adManager.aH() && GetNextSibling() != null && adManager.aXc > 0)
            {
                CanvasHint.SetY(CanvasHint.GetBounds().y + adManager.aXc);
                CanvasMode.SetY(CanvasMode.GetBounds().y + adManager.aXc);

                pendingAdOffset = false;
            }

            if (isShowing)
            {
                hintTimer += Time.deltaTime;

                // Every 10 seconds, a hint is drawn at random from those left. Once the list is
                // empty, the displayed hint stops changing.
                if (hintTimer >= LoadingScreen.HintIntervalSeconds)
                {
                    hintTimer = 0f;
                    ShowNextHint();
                }
            }
        }
        /// <summary>
        /// Passes hint text through unchanged. Subclasses can override it to rewrite each hint
        /// before it is shown.
        /// </summary>
        protected virtual string OnBundleLoadFailed(string text)
        {
            return text;
        }

        private struct LoadingHint
        {
            public string HintKey;
            public bool IsModeHint;
            public string Text;

            public LoadingHint(KeyValuePair<string, string> kvp, bool v)
            {
                HintKey = kvp.Key;
                Text = kvp.Value;
                IsModeHint = v;
            }
        }

        private string FormatTime(System.DateTime time)
        {
            string language = TickGuarded<UserConfigStore>().GetConfig().Language;
            string culture = TickGuarded<AppSettings>().edition.Culture;
            System.Globalization.CultureInfo cultureInfo = Locale.CreateCulture(culture, language);

            // The "g" format gives short date and short time in the culture built from the edition
            // culture and the user's language.
            return time.ToString("g", cultureInfo);
        }

        private void LoadHints()
        {
            if (TextHint == null)
            {
                return;
            }

            hints = new List<LoadingHint>();

            string lasthint = UserConfig.LastLoadingHint;
            int lastSeenIndex = -1;

            // General hints are keys starting with the TextHint id, any character, then digits.
            List<KeyValuePair<string, string>> everyHint = StringTable.FindByKeyPattern("^" + TextHint.GetFullId() + ".\\d+");

            foreach (KeyValuePair<string, string> kvp in everyHint)
            {
                // The hint shown last time is skipped in both groups, so it doesn't appear first
                // again.
                if (lasthint == kvp.Key)
                {
                    continue;
                }

                LoadingHint data = new LoadingHint(kvp, false);

                hints.Add(data);
            }

            // Mode hints are keys that start with StateLoading, then the current GameMode, then
            // the RaceType.
            everyHint = StringTable.FindByKeyPattern("^StateLoading." + UserConfig.GameMode + "." + UserConfig.RaceType);

            foreach (KeyValuePair<string, string> kvp in everyHint)
            {
                if (lasthint == kvp.Key)
                {
                    continue;
                }

                LoadingHint data = new LoadingHint(kvp, true);
                bool allowed = true;

                int len = data.HintKey.LastIndexOf(".");
                // Takes the segment after the last dot. Keys ending in ".NonBonus" are left out.
                string eg = data.HintKey.Substring(len + 1, data.HintKey.Length - len - 1);

                if (eg.Equals("NonBonus"))
                {
                    allowed = false;
                }

                if (allowed)
                {
                    hints.Add(data);

                    bool seen = UserConfig.SeenLoadingHints.Contains(kvp.Key);

                    if (!seen)
                    {
                        // Later unseen hints overwrite earlier ones, so this ends as the index of
                        // the last unseen mode hint. If every mode hint was seen, it stays -1 and
                        // the first hint is random.
                        lastSeenIndex = hints.Count - 1;
                    }
                }
            }

            ShowNextHint(lastSeenIndex);
        }

        private void ShowNextHint(int index = -1)
        {
            if (hints == null || hints.Count == 0)
            {
                return;
            }

            if (index < 0)
            {
                // A negative index means a random pick from the remaining hints.
                index = random.Next(0, hints.Count);
            }

            LoadingHint hint = hints[index];

            // Exactly one of the mode panel and the general hint panel is visible at a time.
            CanvasMode.IsVisible = hint.IsModeHint;
            CanvasHint.IsVisible = !CanvasMode.IsVisible;

            if (hint.IsModeHint)
            {
                if (!UserConfig.SeenLoadingHints.Contains(hint.HintKey))
                {
                    UserConfig.SeenLoadingHints.Add(hint.HintKey);
                }

                string race = StringTable.Translate(UserConfig.RaceType.ToString());

                // Any non-default mode with a race type other than RT_CON_SINGLE is labelled
                // "Online" instead of the translated race type.
                if (UserConfig.GameMode != GameMode.DEFAULT && UserConfig.RaceType != RaceTypes.RT_CON_SINGLE)
                {
                    race = StringTable.Translate("Online");
                }

                LabelMode.A(StringTable.Translate(GetModeKey()) + " - " + race);

                TextMode.A(OnBundleLoadFailed(hint.Text));
            }
            else
            {
                TextHint.A(OnBundleLoadFailed(hint.Text));
            }

            UserConfig.LastLoadingHint = hints[index].HintKey;

            // Removed after showing, so a hint appears at most once while the list lasts.
            hints.RemoveAt(index);
        }

        private string GetModeKey()
        {
            if (IsParallelTrack2)
            {
                return "ModeParallel";
            }

            switch (UserConfig.GameMode)
            {
                case GameMode.MINIMODE_ARCADE:
                    return "ModeArcade";

                case GameMode.MINIMODE_EXTREME:
                    return "ModeExtreme";

                case GameMode.MINIMODE_EXTREMEICE:
                    return "ModeExtremeIce";

                case GameMode.MINIMODE_LASTDOWNSWING:
                    return "ModeLastDownswing";

                case GameMode.MINIMODE_ROWDY:
                    return "ModeRowdy";

                case GameMode.MINIMODE_TIMEATTACK:
                    return "ModeTimeAttack";

                default:
                    return "ModeDefault";
            }
        }

        private bool IsCurrentTrack(XmlLevelTrack track)
        {
            // Exact, case-sensitive match against the configured track name.
            return track.Name.Equals(UserConfig.TrackName);
        }
    }
}
