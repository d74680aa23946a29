using Startup;

namespace K
{
    /// <summary>
    /// Writes a separator line into the log; it needs no state.
    /// </summary>
    public class SeparatorEntry : MenuEntry
    {
        public SeparatorEntry() : base(null, string.Empty)
        {
        }

        public override bool Run(SceneState state)
        {
            Core.Logger.Log("runcheck: ----------------------------------------");
            return true;
        }
    }
}
