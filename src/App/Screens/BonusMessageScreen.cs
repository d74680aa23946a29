/*
 * Bonus prompt whose Source id and Message the caller sets before it activates; it offers an
 * action button and a cancel button. On activation it looks up the credits for Source, reads the
 * StateBonusMessage layout with a gift or nogift tag, fills the labels and appends any translated
 * extra line to Message. Either button removes the screen, but only the action button sets
 * Rewarded, which the parent reads when the child is removed.
 */
using System;
using System.Collections.Generic;

using App2;
using Core;
using Startup;

using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

namespace App.Screens
{
    public class BonusMessageScreen : SceneState
    {
        // -------------------------------------------------------------------------------------------- public: Controls
        public Button ButtonAction;
        public Button ButtonCancel;

        public string Source;

        public Label LabelAction;
        [Platform(new MagicPlatform[] { })]
        public Label LabelCoins;
        public Text Text;

        public string Message;

        // -------------------------------------------------------------------------------------------- private: A
        private bool rewarded;
        // -------------------------------------------------------------------------------------------- public: Func

        public bool Rewarded() { return rewarded; }
        private void SetRewarded(bool value) { rewarded = value; }
        // -------------------------------------------------------------------------------------------- public: E
        public override void OnActivate()
        {
            base.OnActivate();

            KeepActive = true;

            this.SetRewarded(false);

            // Controls
            int credits = TickGuarded<HealthEconomy>().GetItemCreditsById(Source);

            // The tag picks the gift layout when Source is worth credits; LabelCoins is filled
            // only in that case.
            List<System.String> tags = new List<System.String> { credits > 0 ? "gift" : "nogift" };
            base.ChangeActiveSubstate((GuiLayout)GuiReader.Read(this, "StateBonusMessage", tags));

            ButtonCancel.OnClick = this.OnCancelClicked;
            ButtonAction.OnClick = this.OnActionClicked;

            if (credits > 0)
            {
                LabelCoins.SetText(TickGuarded<HealthEconomy>().FormatCurrency(credits, true));
            }

            // Source gfc selects the connect wording for the action label, and any other source
            // gets the post wording.
            if (Source == "gfc")
            {
                LabelAction.SetText(StringTable.Translate(LabelAction.GetFullId() + ".FbConnect"));
            }
            else
            {
                LabelAction.SetText(StringTable.Translate(LabelAction.GetFullId() + ".FbPost"));
            }

            var suffix = credits > 0 ? ".Coins" : ".NoCoins";
            // Looks up StateBonusMessage.<Source>.Coins or .NoCoins. A missing or empty
            // translation leaves Message unchanged; otherwise the text is appended, after a space,
            // to the Message field itself.
            var extra = StringTable.TranslateOrDefault("StateBonusMessage." + Source + suffix, string.Empty);

            if (!string.IsNullOrEmpty(extra))
            {
                Message = Message + " " + extra;
            }

            Text.SetText(Message);
        }

        // -------------------------------------------------------------------------------------------- private: E
        private void OnCancelClicked(Button button) { RemoveSelf(); }
        private void OnActionClicked(Button button) { this.SetRewarded(true); RemoveSelf(); }
    }
}
