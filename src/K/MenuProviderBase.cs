using j;

namespace K
{
    /// <summary>
    /// Supplies the scripted menu walk that Ka runs when the run check is on.
    /// </summary>
    public abstract class MenuProviderBase
    {
        /// <summary>
        /// The entries in the order they run.
        /// </summary>
        public abstract MenuEntry[] CreateEntries(MenuContext context);

        /// <summary>
        /// True for log messages the walk may ignore.
        /// </summary>
        public virtual bool IsKnownNoiseMessage(string message)
        {
            return false;
        }
    }
}
