/*
 * A predicate over a point, a motor preset and a distance.
 */
using App.Configuration;
using Dynamics;

namespace Callbacks {
	public delegate bool PointShapePredicate( Point point, MotorPreset preset, float distance );
}
