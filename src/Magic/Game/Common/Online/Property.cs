// The game's own enum: Property (missing from the first commit, written from its callers).
namespace Magic.Game.Common.Online
{
    /// <summary>
    /// The parts of a profile stored on the server; sent under the lower-case name.
    /// </summary>
    public enum Property
    {
        APPEARANCE,
        CONTROLS
    }
}
