using System;
using ClientUpdate;
using UnityEngine;

/// <summary>
/// Hermite spline in physics types (Vector3D, CameraPose), driven by DSplineController; the
/// track curve samples it by key time (0 to 1).
/// </summary>
public class DSplineInterpolator : SplineInterpolatorBase {

    private const int LengthSteps = 16;

    /// <summary>Approximate arc length, measured when interpolation starts (Check).</summary>
    public float Length { get; private set; }

    /// <summary>Removes all nodes.</summary>
    public void Reset() {
        this.ClearNodes();
        this.Length = 0f;
    }

    public void ResetInterpolation() {
        this.a();
    }

    public void AddControlPoint(Vector3D position, CameraPose rotation, float time, Point2 easeInOut) {
        this.AddNode(position.Get(), rotation.Get(), time, new Vector2(easeInOut.X, easeInOut.Y));
    }

    /// <summary>Closes the path with a copy of the first node keyed at joiningTime.</summary>
    public void Close(float joiningTime) {
        this.CloseAt(joiningTime);
    }

    /// <summary>Starts interpolation over the added nodes and measures the path length.</summary>
    public void Check(Action endCallback, bool rotations, EWrapMode mode) {
        this.Begin(endCallback, rotations, mode);
        float length = 0f;
        if (this.NodeCount > 1) {
            float start = this.nodeTimes[0];
            float span = this.nodeTimes[this.NodeCount - 1] - start;
            int steps = (this.NodeCount - 1) * LengthSteps;
            Vector3 previous = this.PositionAt(start);
            for (int i = 1; i <= steps; i++) {
                Vector3 position = this.PositionAt(start + span * i / steps);
                length += (position - previous).magnitude;
                previous = position;
            }
            this.a();
        }
        this.Length = length;
    }

    /// <summary>Number of control nodes.</summary>
    public int A() {
        return this.NodeCount;
    }

    public Vector3D GetHermiteAtTime(float time) {
        return new Vector3D(this.PositionAt(time));
    }

    public Vector3D A(float time) {
        return new Vector3D(this.PositionAt(time));
    }

    /// <summary>
    /// Pose at time (wrapped when looping); the rotation is only written when rotations were
    /// asked for.
    /// </summary>
    public void GetHermiteAtTime(float time, ref Vector3D position, ref CameraPose rotation) {
        if (this.NodeCount < 2) {
            return;
        }
        time = this.AdvanceTime(time);
        position = new Vector3D(this.PositionAt(time));
        if (this.useRotations) {
            rotation = new CameraPose(this.RotationAt(time));
        }
    }

    public void A(float time, ref Vector3D position, ref CameraPose rotation) {
        this.GetHermiteAtTime(time, ref position, ref rotation);
    }
}
