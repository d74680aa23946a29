/*
 * Lists the stored duel replays against one friend (FriendName), one cloned row per replay, and
 * lets the player watch one or delete one or all. OnActivate loads the offline profile and builds
 * the rows from the hidden CanvasLine template. Each later layout pass calls OnLayoutChanged,
 * which stacks the rows. Deletions change offlineProfile.DuelReplays in memory, and OnDeactivate
 * saves that profile. Choosing Watch stores the replay in SelectedReplay before the screen removes
 * itself, so code reading that field after the screen closes finds the choice.
 */
using System.Collections.Generic;
using System.Linq;

using App2;
using App.RaceResults;
using Startup;
using Ads;
using Client;
using App.States;
using i;

using UnityEngine;

using Magic.Game.Common.User;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

using Canvas = Magic.Gui.Unity.Controls.Canvas;

namespace App.FriendDuels
{
    public class FriendDuelWatchMenu : SceneState
    {
        public Button ButtonBack;
        public Button ButtonRemoveAll;
        public Canvas CanvasContent;
        public Canvas CanvasLine;
        public Canvas CanvasSwipe;
        public string FriendName;
        /// <summary>
        /// Read from the store on each activation, and the same object whose DuelReplays list the
        /// remove methods edit.
        /// </summary>
        private XmlGameOfflineProfile offlineProfile;
        /// <summary>
        /// Vertical step between rows. It is measured once from the template row and cached while
        /// it is nonzero.
        /// </summary>
        protected float RowSpacing;
        public Label LabelTitle;
        public DuelReplay SelectedReplay;
        private CanvasScroller scroller;
        private string ownNickname;

        private List<Canvas> replayLines = new List<Canvas>();

        public FriendDuelWatchMenu()
        {
        }

        public override void OnDeactivate()
        {
            TickGuarded<OfflineProfileStore>().SaveConfig();
            TickGuarded<MenuBarManager>().RequestStateChange(this);

            base.OnDeactivate();
        }

        public override void OnActivate()
        {
            base.OnActivate();

            // Cleared so that a pick from an earlier visit can't be mistaken for one made now.
            SelectedReplay = null;
            KeepActive = true;

            TickGuarded<MenuBarManager>().ChangeToState(this);

            this.ChangeActiveSubstate(GuiReader.A(this, "StateGameMenuFriendDuelWatch", null));

            // Must be hooked before the rows exist, because RowSpacing is only known once a layout
            // pass has run.
            GetNextSibling().LayoutCompleted = OnLayoutChanged;
            offlineProfile = (XmlGameOfflineProfile) TickGuarded<OfflineProfileStore>().GetCurrentOfflineProfile();
            ownNickname = TickGuarded<ProfileStore>().GetCurrentProfile().Player.Nickname;
            string text = StringTable.Translate(LabelTitle.GetFullId());
            // The translated title may hold %p% for the friend's name and %me% for the player's
            // own nickname.
            text = text.Replace("%p%", FriendName);
            text = text.Replace("%me%", ownNickname);
            LabelTitle.A(text);

            // The template row stays hidden, and only its clones, made visible in
            // BuildReplayLines, are shown.
            CanvasLine.IsVisible = false;
            BuildReplayLines();

            ButtonRemoveAll.aQm = OnRemoveAllClicked;
            ButtonBack.aQm = OnBackClicked;

            scroller = new CanvasScroller(CanvasSwipe, ScrollPresets.ik.apW);
            scroller.app = false;
        }

        protected void OnLayoutChanged()
        {
            if (CanvasLine != null && RowSpacing == 0f)
            {
                // Prefers the declared height and falls back to the measured bounds. With a height
                // of 40, rows land at tops 0, 40, 80 and so on.
                RowSpacing = CanvasLine.GetHeightValue() ?? CanvasLine.GetBounds().height;
            }

            LayoutLines();

            if (scroller != null)
            {
                scroller.A();
            }
        }

        private void LayoutLines()
        {
            for (int i = 0; i < replayLines.Count; i++)
            {
                Canvas canvas = replayLines[i];
                canvas.SetTopValue(i * RowSpacing);
                canvas.RefreshLayout();
            }

            // The swipe canvas's aQr value is read before the refresh and passed back afterwards,
            // so relayout keeps the current scroll position.
            Vector2 pos = CanvasSwipe.aQr;
            CanvasSwipe.RefreshLayout();
            CanvasSwipe.A(pos);
        }

        private void BuildReplayLines()
        {
            replayLines = new List<Canvas>();
            // Only replays whose OpponentNick matches FriendName, ignoring case, get a row.
            List<DuelReplay> rep = offlineProfile.DuelReplays.FindAll(IsFromFriend);

            foreach (DuelReplay dd in rep)
            {
                Canvas canvas = (Canvas) CanvasLine.Clone(true);
                canvas.IsVisible = true;
                // The id embeds DuelId, and RemoveReplay finds the row again by rebuilding this
                // same string.
                canvas.SetId("CanvasLine" + dd.DuelId);

                Label labelResult = canvas.GetControlById<Label>("LabelResult");
                Label labelGame = canvas.GetControlById<Label>("LabelGame");
                Button buttonRemove = canvas.GetControlById<Button>("ButtonRemove");
                Button buttonWatch = canvas.GetControlById<Button>("ButtonWatch");

                XmlGameEdition ed = (XmlGameEdition) TickGuarded<AppSettings>().edition;
                // The track is the one whose Id equals dd.Duration. If none matches, trackName
                // stays empty.
                XmlAppTrack track = ed.GetTracks().FirstOrDefault(o => o.Id == dd.Duration);
                string trackName = string.Empty;

                if (track != null)
                {
                    trackName = track.Name;
                }

                Weather weather = (Weather) dd.Score;
                string gameText = StringTable.Translate(trackName);

                if (!ed.IsParallelTrack(trackName))
                {
                    // Weather is added only for tracks the edition doesn't report as parallel.
                    gameText += ", " + StringTable.Translate(weather.ToString());
                }

                labelGame.A(gameText);
                // The lambda captures the loop variable dd, and in C# 5 and later foreach gives
                // each pass its own copy, so each button acts on its own replay.
                buttonRemove.aQm = o =>
                {
                    RemoveReplay(dd.DuelId);
                };
                buttonWatch.TooltipText = StringTable.Translate("StateGameMenuFriendDuelWatch.TooltipWatch");
                buttonWatch.aQm = o =>
                {
                    SelectedReplay = dd;
                    RemoveSelf();
                };

                dd.Ghost.A();
                int beatenScore = dd.Ghost.alJ.alM.Value;
                int otherScore = dd.Ghost.alj.alM.Value;
                // A lower positive value wins, and a value of zero or less counts as no result.
                // For example, 52 against 60 wins, 52 against 0 wins, and 0 against anything
                // loses.
                bool weWon = beatenScore > 0 && (otherScore <= 0 || beatenScore < otherScore);
                // "Won" is shown only when the comparison favours the first ghost entry and the
                // name read through dd.Ghost.alJ matches the player's nickname, ignoring case.
                bool well = weWon && dd.Ghost.alJ.alm.ajP.Equals(ownNickname, System.StringComparison.CurrentCultureIgnoreCase);

                labelResult.A(StringTable.Translate(well ? "Duel.Won" : "Duel.Lost"));
                replayLines.Add(canvas);
                CanvasSwipe.AddChild(canvas);
            }
        }

        private void RemoveReplay(int uniqueid)
        {
            // With duplicate DuelIds, only the first matching row is removed, but every stored
            // replay with that id is dropped.
            Canvas line = replayLines.FirstOrDefault(o => o.GetId().Equals("CanvasLine" + uniqueid));

            if (line != null)
            {
                offlineProfile.DuelReplays.RemoveAll(q => q.DuelId == uniqueid);
                replayLines.Remove(line);

                line.RemoveFromParent();

                // Closes the gap left by the removed row by placing the remaining rows again at i
                // * RowSpacing.
                LayoutLines();
            }
        }

        private void RemoveAllReplays()
        {
            if (replayLines != null)
            {
                foreach (Canvas line in replayLines)
                {
                    line.RemoveFromParent();
                }
            }

            // This removes the stored replays whose opponent is FriendName, matching the rows
            // shown on this screen.
            offlineProfile.DuelReplays.RemoveAll(IsFromFriend);

            LayoutLines();
        }

        private void OnRemoveAllClicked(Button item)
        {
            RemoveAllReplays();
        }

        private void OnBackClicked(Button item)
        {
            RemoveSelf();
        }

        private bool IsFromFriend(DuelReplay dd)
        {
            return dd.OpponentNick.Equals(FriendName, System.StringComparison.CurrentCultureIgnoreCase);
        }
    }
}
