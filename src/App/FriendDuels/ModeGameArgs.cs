using Magic.Game.Common.User;
using Startup;

namespace App.FriendDuels
{
    /// <summary>
    /// The menu screen a duel race returns to (LoadingScreen.PreviousScreen, as MainMenuState or
    /// TrackSelectionScreen are for the other races): it gives its place to the duel screen of the
    /// race type Ef. With EF set that screen starts the next duel at once.
    /// </summary>
    public class ModeGameArgs : SceneState
    {
        public RaceType Ef = RaceType.UNDEFINED;

        public bool EF;

        protected override void OnLateEnable()
        {
            base.OnLateEnable();
            if (Ef == RaceType.DUEL_PUBLIC)
            {
                EnsureRoot<PublicDuelState>();
            }
            else
            {
                EnsureRoot<FriendDuelMenu>();
            }
        }
    }
}
