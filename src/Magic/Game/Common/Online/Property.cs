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
