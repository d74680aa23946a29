/*
 * Holds the level that LevelSelectionMenu sets before showing this state for a locked level.
 */
using Startup;

namespace App.FriendDuels
{
    public class LockedLevelMenu : SceneState
    {
        public XmlGameLevel Level;

        public LockedLevelMenu()
        {
        }
    }
}
