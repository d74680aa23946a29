/*
 * Extends the achievements screen with a coin price panel that is refreshed whenever an entry is
 * selected or its collection detail is shown.
 */
using App.Gameplay;
using Client;

using Magic.Gui.Unity.Controls;

namespace App.Screens
{
    public class ItemPriceView : AchievementsScreen
    {
        // -------------------------------------------------------------------------------------------- public: Controls
        public Canvas CanvasPrice;
        public Image ImageCoin;
        public Label LabelPrice;

        // -------------------------------------------------------------------------------------------- protected: A
        protected override void SelectEntry(AchievementEntry entry, int index, bool immediate = false)
        {
            base.SelectEntry(entry, index, immediate);

            this.UpdatePrice(entry);
        }

        protected override void ShowCollectionDetail(AchievementEntry entry)
        {
            base.ShowCollectionDetail(entry);

            this.UpdatePrice(entry);
        }
        private void UpdatePrice(AchievementEntry entry)
        {
            // The price comes from HealthEconomy.GetArmorCount, with arguments chosen by
            // achievement kind. Collectibles pass their type, level and index, with level 54
            // passed as 40. Tournament medals pass type 39, and other kinds pass their own type,
            // both with level 0 and index -1. The panel shows only for a locked entry with a
            // positive price that is not yet recorded, though the label text is set in every case.
            var price = 0;
            var recorded = false;

            if (entry.AchievementData is CollectibleAchievement)
            {
                CollectibleAchievement collectible = entry.AchievementData as CollectibleAchievement;

                price = TickGuarded<HealthEconomy>().GetArmorCount(collectible.TypeId, (collectible.Level == 54) ? 40 : collectible.Level, collectible.Index);
            }
            else if (entry.AchievementData is TournamentMedal)
            {
                price = TickGuarded<HealthEconomy>().GetArmorCount(39, 0, -1);
            }
            else
            {
                price = TickGuarded<HealthEconomy>().GetArmorCount(entry.AchievementData.TypeId, 0, -1);
            }

            recorded = TickGuarded<AchievementManager>().IsAlreadyRecorded(entry.AchievementData);

            CanvasPrice.IsVisible = !this.IsSelectedUnlocked && price > 0 && !recorded;

            LabelPrice.SetText(TickGuarded<HealthEconomy>().FormatCurrency(price, true));
        }
    }
}
