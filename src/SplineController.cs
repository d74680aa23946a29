/*
 * Moves ControlledObject along a spline fitted through this object's child transforms and draws
 * that spline as editor gizmos. Start, and the separately callable GetElapsedTime, collect the
 * children through the base class, pass their positions and rotations to the required
 * SplineInterpolator in BuildSplinePoints, and then call A on it. Update advances the shared
 * elapsedTime by Speed each frame and hands it, with the object's pose, to the interpolator.
 * BuildSplinePoints zeroes elapsedTime, so every rebuild, including the one each gizmo pass makes,
 * restarts the motion.
 */
using UnityEngine;

[RequireComponent(typeof(SplineInterpolator))]
[AddComponentMenu("Spline/Spline Controller")]
public class SplineController : SplineControllerBase {
    private SplineInterpolator splineInterp;

    public SplineInterpolator SplineInterp {
        get { return this.splineInterp; }
        private set { this.splineInterp = value; }
    }

    // Use this for initialization
    public void GetElapsedTime() {
        this.SplineInterp =
            this.GetComponent(typeof(SplineInterpolator)) as SplineInterpolator;
        this.controlPoints = base.CollectControlPoints();
        if (this.controlPoints.Length > 0) {
            this.BuildSplinePoints(this.SplineInterp, this.controlPoints);
            this.SplineInterp.A(null, true, SplineInterpolatorBase.EWrapMode.ONCE);
        }
    }

    // Draws the spline through all child transforms as gizmos
    public void OnDrawGizmos() {
        if (this.HideControlPoints) {
            return;
        }

        var spline =
            this.GetComponent(typeof(SplineInterpolator)) as SplineInterpolator;
        if (spline == null) {
            return;
        }

        // The cached array is rebuilt when its size no longer matches the direct child count or
        // the inspector flag asks for it, so adding or removing a child is picked up on the next
        // repaint.
        if (this.controlPoints == null || this.controlPoints.Length != this.transform.childCount)
            this.ChangedChildsInEditor = true;

        if (this.ChangedChildsInEditor) {
            this.ChangedChildsInEditor = false;
            this.controlPoints = base.CollectControlPoints();
        }

        if (this.controlPoints == null || this.controlPoints.Length < 2)
            return;

        this.BuildSplinePoints(spline, this.controlPoints);
        spline.A(null, false, this.WrapMode);

        var prevPosition = this.controlPoints[0].position;

        // Samples the curve at DrawSteps evenly spaced inputs from 1/DrawSteps to 1, starting the
        // polyline at the first control point; with DrawSteps 100 the inputs are 0.01, 0.02, up to
        // 1.
        for (var i = 1; i <= this.DrawSteps; i++) {
            var delta = (float)i / this.DrawSteps;
            var position = spline.A(delta);
            // Red grows with segment length: a segment 0.25 units long gives f = 0.5, and segments
            // of 0.5 units or more give at least 1.
            var f = (position - prevPosition).magnitude * 2f;
            Gizmos.color = new Color(f, 0f, 0f, 1f);
            Gizmos.DrawLine(prevPosition, position);
            prevPosition = position;
        }
    }

    public void Start() {
        // Get all transforms for CGP
        this.SplineInterp =
            this.GetComponent(typeof(SplineInterpolator)) as SplineInterpolator;

        this.controlPoints = base.CollectControlPoints();

        if (this.controlPoints.Length > 0) {
            // Initialize CGP
            this.BuildSplinePoints(this.SplineInterp, this.controlPoints);
            this.SplineInterp.A(null, true, SplineInterpolatorBase.EWrapMode.ONCE);
        }

        // When AutoStart is on, a is called and the spline is built again with the inspector
        // WrapMode after the ONCE build above.
        if (this.AutoStart && this.SplineInterp != null) {
            ((SplineInterpolatorBase)this.SplineInterp).a();
            this.RebuildSpline();
        }

        this.elapsedTime = 0f;
    }


    // Update is called once per frame
    public void Update() {
        if (this.HideControlPoints) {
            for (var i = 0; i < this.gameObject.transform.childCount; i++) {
                this.gameObject.transform.GetChild(i).gameObject.SetActive(false);
            }
            this.HideControlPoints = false;
        }

        // Move along curve
        this.elapsedTime += Time.deltaTime * this.Speed;

        if (this.ControlledObject != null) {
            // Assign position and rotation
            var position = this.ControlledObject.transform.position;
            var rotation = this.ControlledObject.transform.rotation;
            // elapsedTime, position and rotation go by reference; whatever the call leaves in
            // position and rotation is copied back to ControlledObject, and elapsedTime as left by
            // the call is what the next frame adds to.
            this.SplineInterp.A(ref this.elapsedTime, ref position, ref rotation);
            this.ControlledObject.transform.position = position;
            this.ControlledObject.transform.rotation = rotation;
        }
    }

    private void RebuildSpline() {
        if (this.controlPoints.Length > 0) {
            // Initialize CGP
            this.BuildSplinePoints(this.SplineInterp, this.controlPoints);
            this.SplineInterp.A(null, true, this.WrapMode);
        }
    }

    // Adds given splineInterpolator all transforms
    private void BuildSplinePoints(SplineInterpolator pInterp, Transform[] pTransforms) {
        this.elapsedTime = 0f;
        pInterp.Reset();

        float step;

        // The step is 1/N when the path closes back to its first point and 1/(N-1) otherwise; it
        // is only used after the loop, where i equals N, so with AutoClose 4 points pass 4 × 0.25
        // = 1.
        if (this.AutoClose) {
            step = 1.0f / pTransforms.Length;
        } else {
            step = 1.0f / (pTransforms.Length - 1);
        }


        var totalLength = 0f;
        for (var j = 1; j < pTransforms.Length; j++) {
            totalLength += (pTransforms[j].position - pTransforms[j - 1].position).magnitude;
        }

        if (this.AutoClose) {
            totalLength += (pTransforms[pTransforms.Length - 1].position - pTransforms[0].position).
                magnitude;
        }

        // Each point's input is its cumulative polyline distance over totalLength. For points at x
        // = 0, 1 and 3, an open path gives 0, 1/3 and 1, while a closed one (total 6 with the
        // 3-unit return leg) gives 0, 1/6 and 0.5, leaving the closing leg to the call after the
        // loop.
        var travelled = 0f;
        var i = 0;

        while (i < pTransforms.Length) {
            if (i > 0) {
                travelled += (pTransforms[i].position - pTransforms[i - 1].position).magnitude;
            }
            var delta = travelled / totalLength;
            if (this.OrientationMode == EOrientationMode.NODE) {
                pInterp.A(
                    pTransforms[i].position,
                    pTransforms[i].rotation,
                    delta,
                    new Vector2(0f, 1f)
                );
            } else if (this.OrientationMode == EOrientationMode.TANGENT) {
                Quaternion rotation;
                if (i != pTransforms.Length - 1) {
                    rotation = Quaternion.LookRotation(
                        pTransforms[i + 1].position - pTransforms[i].position,
                        pTransforms[i].up
                    );
                } else if (this.AutoClose) {
                    rotation = Quaternion.LookRotation(
                        pTransforms[0].position - pTransforms[i].position,
                        pTransforms[i].up
                    );
                } else {
                    rotation = pTransforms[i].rotation;
                }
                pInterp.A(
                    pTransforms[i].position,
                    rotation,
                    delta,
                    new Vector2(0f, 1f)
                );
            }
            i++;
        }
        // 闭合路线要求起始点和结束点坐标的一致
        if (this.AutoClose) {
            pInterp.b(i * step);
        }
    }
}
