using System;

namespace K
{
    /// <summary>
    /// Taps a button that swipes a pager one page on; the walk's pause after each entry lets the
    /// pages settle before the next tap.
    /// </summary>
    public class SwipeButtonEntry : ButtonEntry
    {
        public SwipeButtonEntry(Type stateType, string buttonName, string label) : base(stateType, buttonName, label)
        {
        }
    }
}
