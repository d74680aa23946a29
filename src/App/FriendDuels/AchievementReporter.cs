/*
 * Records each achievement popup that the base manager produces as a reward entry on RaceManager
 * as well. Every override calls the base first. Nothing is recorded when the base returns no
 * NotificationItem. The entry reuses that item's icon path, so the popup and the reward list show
 * the same image.
 */
using Client;
using App.Hud;
using App.Gameplay;
using App2;
using Startup;
using NotificationItem = App.Gameplay.StateNotificationPopup.NotificationItem;

namespace App.FriendDuels
{
    public class AchievementReporter : AchievementManager
    {
        protected override NotificationItem ShowGiftPopupWithReward(out int xp, int id, int s, int al = -1)
        {
            NotificationItem re = base.ShowGiftPopupWithReward(out xp, id, s, al);
            if (re != null) {
                // Recorded under the "coins" column, with the xp the base wrote to the out
                // parameter as the amount and no text.
                SceneState.TickGuarded<RaceManager>().AddReward("coins",  re.IconPath, string.Empty, xp);
            }
            return re;
        }

        protected override NotificationItem CreateGiftPopup(int id)
        {
            NotificationItem re = base.CreateGiftPopup(id);
            if (re != null) {
                SceneState.TickGuarded<RaceManager>().AddReward("coins",  re.IconPath, string.Empty, id);
            }
            return re;
        }

        protected override NotificationItem RecordAchievement(IAchievementData state)
        {
            NotificationItem re = base.RecordAchievement(state);
            if (re == null) {
                return null;   
            }
            // The column is the aJW value as text. For a collectible with aJW 3 and ajA 2 the
            // column becomes "32" and the lookup key is "AchievementCollValue3_2". Other kinds
            // keep the column "3", and any kind that isn't a medal gets empty text.
            string column = string.Empty + state.aJW;
            string value = string.Empty;
            if (state is CollectibleAchievement) {
                CollectibleAchievement k = state as CollectibleAchievement;
                column += k.ajA;
                string key = "AchievementCollValue" + k.aJW + "_" + k.ajA;
                value = StringTable.Translate(key);
                SceneState.TickGuarded<StateNotificationPopup>().ReplaceTimeTokens(k, ref value);
            } else if (state is TournamentMedal) {
                TournamentMedal d = state as TournamentMedal;
                value = SceneState.TickGuarded<StateNotificationPopup>().GetTrackText(d);
            }
            SceneState.TickGuarded<RaceManager>().AddReward(column, re.IconPath, value, 1);
            return re;
        }

        public override void OnAchievementTriggered(int reqvalue)
        {
            base.OnAchievementTriggered(reqvalue);
            NotificationItem re = SceneState.TickGuarded<StateNotificationPopup>().BuildAchievementItem(new TriggeredAchievement(reqvalue, 1));
            if (re == null) {
                return;
            }
            // Base handling has already run; for reqvalue 5 the entry goes under column "5" with
            // the translation of "AchievementTri5" and an amount of 1.
            string key = "AchievementTri" + reqvalue;
            string value = StringTable.Translate(key);
            SceneState.TickGuarded<RaceManager>().AddReward(string.Empty + reqvalue,  re.IconPath, value, 1);
        }
    }
}
