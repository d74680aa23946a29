// The game's own class: iD, base of the edition chooser (missing from the first commit, written from its callers).
using Startup;

namespace i
{
    /// <summary>
    /// A state that lets the player pick an edition; the subclass holds the edition buttons.
    /// </summary>
    public abstract class iD : SceneState
    {
    }
}
