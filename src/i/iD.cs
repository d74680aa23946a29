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
