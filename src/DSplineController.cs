/*
 * Moves ControlledObject along a spline through the transform's child objects, using a
 * DSplineInterpolator. ResetSpline collects the children, resets the interpolator and feeds it
 * points through UpdateDInterpolator. Each point's time is its running distance along the polyline
 * divided by the total length. Advance then steps the shared spline time by Speed and samples a
 * position and rotation. OnDrawGizmos rebuilds the same points when the child count changes and
 * draws the curve in the editor. ResetSpline, which Start calls, must run before Advance, because
 * Advance reads SplineInterp.
 */
using UnityEngine;
using ClientUpdate;

[RequireComponent(typeof(DSplineInterpolator))]
[AddComponentMenu("Spline/DSpline Controller")]

public class DSplineController : SplineControllerBase {

    // The base's names for the control points, their collection and the spline time.
    private Transform[] mControlPoints { get { return controlPoints; } set { controlPoints = value; } }
    private float mToTime { get { return elapsedTime; } set { elapsedTime = value; } }
    private Transform[] PopulateNodes() { return CollectControlPoints(); }
    
    public DSplineInterpolator SplineInterp
    {
        get;private set;
    }
	
	public void OnDrawGizmos() {
		if (HideControlPoints) {
			return;
		}
		DSplineInterpolator interp = GetComponent(typeof(DSplineInterpolator)) as DSplineInterpolator;
		if (interp == null) {
			return;
		}
		
        // A mismatch with the child count means children were added or removed, so the cached
        // points are marked stale and collected again below.
        if (mControlPoints == null || mControlPoints.Length != transform.childCount) {
            ChangedChildsInEditor = true;
        }
		
		if (ChangedChildsInEditor) {
            ChangedChildsInEditor = false;
            mControlPoints = PopulateNodes();
		}
		
		// Fewer than two points cannot form a curve, and this check also keeps the drawing loop
		// from reading an empty array.
		if (mControlPoints == null || mControlPoints.Length < 2) {
			return;
		}
		UpdateDInterpolator(interp, mControlPoints);
		interp.Check(null, false, WrapMode);
		
		Vector3 lastV3 = mControlPoints[0].position;
        // Samples DrawSteps points after the start; for example, DrawSteps 4 samples times 0.25,
        // 0.5, 0.75 and 1, each joined to the previous point.
        for (int c = 1;c <= DrawSteps;c++) {
			float currTime = (float)c/(float)DrawSteps;
			Vector3 vec3 = interp.GetHermiteAtTime(currTime).Get();
			
			// The red channel is twice the step length, so longer steps draw brighter and the
			// colour saturates once a step reaches 0.5 units.
			float distColor = (vec3 - lastV3).magnitude * 2;
            Gizmos.color = new Color(distColor,0.0f,0.0f, 1);
            Gizmos.DrawLine(lastV3,vec3);
			lastV3=vec3;
		}
	}
    
     //Reset current location in the interploation       
    public void Start() {
        ResetSpline(0f);
    }
    
    /// <summary>
    /// mToTime is set last because UpdateDInterpolator, reached through
    /// InitializeControlPointsInEditor, zeroes it; setting it earlier would lose startTime.
    /// </summary>
    public void ResetSpline(float startTime) {
        
        SplineInterp = GetComponent(typeof(DSplineInterpolator)) as DSplineInterpolator;
        mControlPoints = PopulateNodes();
        if (SplineInterp != null) {
            SplineInterp.ResetInterpolation();
            InitializeControlPointsInEditor();
		}
		mToTime = startTime;
        
    }

    public void Update() {
		// Deactivates every child once and then clears the flag, so objects that are re-enabled
		// later are not hidden again.
		if (HideControlPoints) {
			for (int i = 0; i < gameObject.transform.childCount; i++) {
				gameObject.transform.GetChild(i).gameObject.SetActive(false);
			}
			HideControlPoints = false;
		}
    }
    
    // Update the values    
    public void Advance(float dTime) {
        // The time is clamped only at 1; for example, Speed 0.5 and dTime 0.1 add 0.05 per call
        // and reach the end after 20 calls.
        mToTime += dTime * Speed;
        if (mToTime > 1.0f) {
            mToTime = 1;		
        }
		
		if (ControlledObject!=null) {
			Vector3D vec = new Vector3D(ControlledObject.transform.position);
			CameraPose rot = new CameraPose(ControlledObject.transform.rotation);
			// The current pose is passed by ref as the starting value, and the sampled pose is
			// read back from the same variables.
			SplineInterp.GetHermiteAtTime(mToTime, ref vec, ref rot);
			ControlledObject.transform.position = vec.Get();
			ControlledObject.transform.rotation = rot.Get();
		}
    }
    
    private void InitializeControlPointsInEditor() {
        if (mControlPoints.Length > 0) {
            UpdateDInterpolator(SplineInterp, mControlPoints);
            SplineInterp.Check(null, true, WrapMode);
        }
    }
    
    private void UpdateDInterpolator(DSplineInterpolator interpolator, Transform[] trNodes) {
        mToTime = 0;
        // reset it back to 0
        interpolator.Reset();
        // sg is an even time step per segment: a closed loop has Length segments and an open path
        // has Length-1, so 4 nodes give 0.25 closed or 1/3 open. After the loop below, c equals
        // Length, so Close receives sg*Length, which is 1 for a closed loop.
        float sg = AutoClose ? (float)(1.0f / (float)(trNodes.Length)) : (float)(1.0f / (float)(trNodes.Length - 1));
        int c;

        // calculate total path length, used for time normalisation
        float totalLen = 0;
        for (int n=1;n < trNodes.Length;n++) {
            totalLen += (trNodes[n].position - trNodes[n-1].position).magnitude;
        }
        
        // If it is a closed loop also add the distance from the last to the first node
        if (AutoClose == true) {
            totalLen += (trNodes[trNodes.Length-1].position - trNodes[0].position).magnitude;
        }
        
        float distFromStart = 0;
        for (c = 0; c < trNodes.Length; c++) {
            if (c > 0) {
                distFromStart += (trNodes[c].position - trNodes[c-1].position).magnitude;
            }
            // The time follows the distance: for nodes on a line at 0, 3 and 4 units, the total is
            // 4 and the times are 0, 0.75 and 1. In a closed loop the total includes the closing
            // edge, so the last node stays below 1.
            float currTime = distFromStart / totalLen;
			
            if (OrientationMode == SplineControllerBase.EOrientationMode.NODE) {
                interpolator.AddControlPoint(new Vector3D(trNodes[c].position), new CameraPose(trNodes[c].rotation), currTime, new Point2(0.0f, 1.0f));
            
			} else if (OrientationMode == SplineControllerBase.EOrientationMode.TANGENT) {
                Quaternion quatLook;
				// In tangent mode each node faces the next node. The last node faces the first one
				// when the loop is closed, or keeps the direction of its incoming segment when it
				// is open. The up vector is always taken from the node itself.
				if (c != trNodes.Length - 1) {
					quatLook = Quaternion.LookRotation(trNodes[c+1].position - trNodes[c].position, trNodes[c].up);
				} else if (AutoClose) {
					quatLook = Quaternion.LookRotation(trNodes[0].position - trNodes[c].position, trNodes[c].up);
				} else {
					quatLook = Quaternion.LookRotation(trNodes[c].position - trNodes[c-1].position, trNodes[c].up);
				}
                interpolator.AddControlPoint(new Vector3D(trNodes[c].position), new CameraPose(quatLook), currTime, new Point2(0.0f, 1.0f));
            }
        }
        
        if (AutoClose == true) {
            interpolator.Close(sg*c);
        }
    }
}
