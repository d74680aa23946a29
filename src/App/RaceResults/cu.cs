/*
 * Declares two marker attributes. Their constructors store nothing, so the cV argument is dropped
 * and only the attribute's presence carries meaning.
 */
using System;

namespace App.RaceResults
{
    public sealed class DuelReplayAttribute : System.Attribute
    {
        public DuelReplayAttribute(cV kind)
        {
        }
    }

    public sealed class DuelMarkerAttribute : System.Attribute
    {
        public DuelMarkerAttribute()
        {
        }
    }
}
