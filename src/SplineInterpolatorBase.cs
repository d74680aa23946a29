using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keyed Hermite spline through control nodes (position, rotation, key time, ease in/out).
/// Positions follow a cubic Hermite curve with Catmull-Rom tangents; rotations are blended by
/// slerp. The nodes are added by a spline controller; a() resets the interpolation state.
/// </summary>
public class SplineInterpolatorBase : MonoBehaviour {

    public enum EWrapMode {
        ONCE,
        LOOP,
    }

    protected readonly List<Vector3> nodePositions = new List<Vector3>();
    protected readonly List<Quaternion> nodeRotations = new List<Quaternion>();
    protected readonly List<float> nodeTimes = new List<float>();
    protected readonly List<Vector2> nodeEases = new List<Vector2>();

    protected EWrapMode wrapMode = EWrapMode.ONCE;
    protected bool useRotations = true;
    protected bool closed;

    private Action onEnd;
    private bool endReached;
    private int currentIndex;

    /// <summary>
    /// Resets the interpolation: the segment search starts again at the first node and the end
    /// callback may fire again.
    /// </summary>
    public void a() {
        this.currentIndex = 0;
        this.endReached = false;
    }

    protected int NodeCount {
        get { return this.nodePositions.Count; }
    }

    protected void ClearNodes() {
        this.nodePositions.Clear();
        this.nodeRotations.Clear();
        this.nodeTimes.Clear();
        this.nodeEases.Clear();
        this.closed = false;
        this.a();
    }

    protected void AddNode(Vector3 position, Quaternion rotation, float time, Vector2 easeInOut) {
        this.nodePositions.Add(position);
        this.nodeRotations.Add(rotation);
        this.nodeTimes.Add(time);
        this.nodeEases.Add(easeInOut);
    }

    /// <summary>Closes the path: a copy of the first node is keyed at joiningTime.</summary>
    protected void CloseAt(float joiningTime) {
        if (this.NodeCount == 0) {
            return;
        }
        this.AddNode(this.nodePositions[0], this.nodeRotations[0], joiningTime, this.nodeEases[0]);
        this.closed = true;
    }

    protected void Begin(Action endCallback, bool rotations, EWrapMode mode) {
        this.onEnd = endCallback;
        this.useRotations = rotations;
        this.wrapMode = mode;
        this.a();
    }

    /// <summary>
    /// Playback time: LOOP wraps it into the keyed range, ONCE stops it at the last key and then
    /// calls the end callback once.
    /// </summary>
    protected float AdvanceTime(float time) {
        if (this.NodeCount < 2) {
            return time;
        }
        float end = this.nodeTimes[this.NodeCount - 1];
        if (time <= end) {
            return time;
        }
        if (this.wrapMode == EWrapMode.LOOP && end > 0f) {
            return time - end * (float)Math.Floor(time / end);
        }
        if (!this.endReached) {
            this.endReached = true;
            if (this.onEnd != null) {
                this.onEnd();
            }
        }
        return end;
    }

    protected Vector3 PositionAt(float time) {
        if (this.NodeCount == 0) {
            return Vector3.zero;
        }
        if (this.NodeCount == 1) {
            return this.nodePositions[0];
        }
        float u;
        int i = this.FindSegment(time, out u);
        Vector3 p0 = this.nodePositions[i];
        Vector3 p1 = this.nodePositions[i + 1];
        Vector3 m0 = this.Tangent(i);
        Vector3 m1 = this.Tangent(i + 1);
        float u2 = u * u;
        float u3 = u2 * u;
        float h00 = 2f * u3 - 3f * u2 + 1f;
        float h10 = u3 - 2f * u2 + u;
        float h01 = -2f * u3 + 3f * u2;
        float h11 = u3 - u2;
        return p0 * h00 + m0 * h10 + p1 * h01 + m1 * h11;
    }

    protected Quaternion RotationAt(float time) {
        if (this.NodeCount == 0) {
            return Quaternion.identity;
        }
        if (this.NodeCount == 1) {
            return this.nodeRotations[0];
        }
        float u;
        int i = this.FindSegment(time, out u);
        return Quaternion.Slerp(this.nodeRotations[i], this.nodeRotations[i + 1], u);
    }

    /// <summary>
    /// Index of the segment holding time (clamped to the keyed range) and the eased fraction u
    /// of the way through it.
    /// </summary>
    private int FindSegment(float time, out float u) {
        int last = this.NodeCount - 1;
        if (time <= this.nodeTimes[0]) {
            time = this.nodeTimes[0];
        } else if (time >= this.nodeTimes[last]) {
            time = this.nodeTimes[last];
        }
        int i = this.currentIndex;
        if (i >= last || time < this.nodeTimes[i]) {
            i = 0;
        }
        while (i < last - 1 && time > this.nodeTimes[i + 1]) {
            i++;
        }
        this.currentIndex = i;
        float span = this.nodeTimes[i + 1] - this.nodeTimes[i];
        u = span > 0f ? (time - this.nodeTimes[i]) / span : 0f;
        u = Ease(u, this.nodeEases[i].x, this.nodeEases[i].y);
        return i;
    }

    /// <summary>Catmull-Rom tangent; a closed path wraps past its joining node.</summary>
    private Vector3 Tangent(int i) {
        int last = this.NodeCount - 1;
        Vector3 previous;
        Vector3 next;
        if (i > 0) {
            previous = this.nodePositions[i - 1];
        } else {
            previous = this.closed && last > 1 ? this.nodePositions[last - 1] : this.nodePositions[i];
        }
        if (i < last) {
            next = this.nodePositions[i + 1];
        } else {
            next = this.closed && last > 1 ? this.nodePositions[1] : this.nodePositions[i];
        }
        return (next - previous) * 0.5f;
    }

    /// <summary>
    /// Sine ease: accelerates until k1, runs at constant speed until k2, then slows down; k1 0
    /// and k2 1 leave t unchanged.
    /// </summary>
    private static float Ease(float t, float k1, float k2) {
        const float TwoOverPi = 2f / Mathf.PI;
        float total = k1 * TwoOverPi + k2 - k1 + (1f - k2) * TwoOverPi;
        float s;
        if (t < k1) {
            s = k1 * TwoOverPi * ((float)Math.Sin((t / k1) * Mathf.PI * 0.5f - Mathf.PI * 0.5f) + 1f);
        } else if (t <= k2) {
            s = k1 * TwoOverPi + t - k1;
        } else {
            s = k1 * TwoOverPi + k2 - k1 + (1f - k2) * TwoOverPi * (float)Math.Sin((t - k2) / (1f - k2) * Mathf.PI * 0.5f);
        }
        return total > 0f ? s / total : t;
    }
}
