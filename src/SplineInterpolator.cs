using System;
using UnityEngine;

/// <summary>
/// Hermite spline in engine types (Vector3, Quaternion), driven by SplineController.
/// </summary>
public class SplineInterpolator : SplineInterpolatorBase {

    /// <summary>Removes all nodes.</summary>
    public void Reset() {
        this.ClearNodes();
    }

    /// <summary>Adds a node keyed at time, with ease in/out fractions.</summary>
    public void A(Vector3 position, Quaternion rotation, float time, Vector2 easeInOut) {
        this.AddNode(position, rotation, time, easeInOut);
    }

    /// <summary>Closes the path with a copy of the first node keyed at joiningTime.</summary>
    public void b(float joiningTime) {
        this.CloseAt(joiningTime);
    }

    /// <summary>Starts interpolation over the added nodes.</summary>
    public void A(Action endCallback, bool rotations, EWrapMode mode) {
        this.Begin(endCallback, rotations, mode);
    }

    public Vector3 GetHermiteAtTime(float time) {
        return this.PositionAt(time);
    }

    public Vector3 A(float time) {
        return this.PositionAt(time);
    }

    /// <summary>
    /// Pose at playback time; time is wrapped (LOOP) or stopped at the end (ONCE). The rotation
    /// is only written when rotations were asked for.
    /// </summary>
    public void A(ref float time, ref Vector3 position, ref Quaternion rotation) {
        if (this.NodeCount < 2) {
            return;
        }
        time = this.AdvanceTime(time);
        position = this.PositionAt(time);
        if (this.useRotations) {
            rotation = this.RotationAt(time);
        }
    }
}
