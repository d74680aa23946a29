using UnityEngine;
using Dynamics;

namespace Events
{
    /// <param name="pA">The first object's position</param>
    /// <param name="pB">The second object's position</param>
    public delegate bool PairPredicate(Point pA, Point pB);
}
