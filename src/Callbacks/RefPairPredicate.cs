using App.Configuration;
using Dynamics;

namespace Callbacks {
	/// <param name="pA">The first object's position</param>
	/// <param name="pB">The second object's position</param>
	public delegate bool RefPairPredicate( Point pA, Point pB, ref MotorPreset presetA, ref MotorPreset presetB, float distanceSq );
}
