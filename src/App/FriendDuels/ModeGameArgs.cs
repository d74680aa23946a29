using Magic.Game.Common.User;
using Startup;

namespace App.FriendDuels
{
    /// <summary>
    /// The menu mode a duel race returns to: like the main menu mode, but it opens the duel screen of
    /// the race type Ef in place of the main menu. With EF set that screen starts the next duel at once.
    /// </summary>
    public class ModeGameArgs : ModeGameMenu
    {
        public RaceType Ef = RaceType.UNDEFINED;

        public bool EF;

        protected override SceneState any
        {
            get
            {
                if (Ef == RaceType.DUEL_PUBLIC)
                {
                    return TickGuarded<PublicDuelState>();
                }
                return TickGuarded<FriendDuelMenu>();
            }
        }
    }
}
