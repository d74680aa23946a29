/*
 * Places a camera for one segment of a replay, driven by a gain value that is mapped into the
 * segment's range. A sensor box child answers whether a point or object lies inside the segment.
 * Awake, and gizmo drawing in the editor, first find or create the "_box" and "_cam" children,
 * then cache the spline controller and camera transform. ComputeCameraPose turns the gain into
 * field of view, an angular offset and, for spline movement, a position. ApplyToCamera writes
 * these onto a given object. Until SetRange is called both range ends are 0, so the start values
 * are always used.
 */
using System;
using UnityEngine;

// ReSharper disable once CheckNamespace
[AddComponentMenu("Replay/Replay Segment")]
public class ReplaySegment : MonoBehaviour
{
    public enum MoveType
    {
        STATIC,
        STATICFOLLOW,
        SPLINEFOLLOW
    }

    public enum CamType
    {
        REPLAY,
        CRASH,
        SPECIAL
    }

    /// <summary>
    /// Found or created by PrepareSensorBox when unset; its position is the camera position for
    /// both static move types.
    /// </summary>
    public GameObject CameraNode;

    public CamType CameraType;

    /// <summary>
    /// Read only when SensorBoxNode is unset. A new box takes a non-zero Center and its Size, after
    /// which they reset to zero and one.
    /// </summary>
    public Vector3 Center;

    public GameObject SensorBoxNode;

    public Vector3 Size;
    public MoveType MovementType;

    public Vector2 OffsetEnd;

    public Vector2 OffsetStart;

    public Quaternion Rotation;

    protected Transform cameraTransform;

    protected SplineController splineController;
    /// <summary>
    /// Gain range set by SetRange; both ends are 0 until then.
    /// </summary>
    protected float rangeMin;

    protected float rangeMax;

    public float FovEnd = 60.0f;

    public float FovStart = 60.0f;

    public int Priority = 10;

    public void Awake()
    {
        PrepareSensorBox();
        splineController = GetComponentInChildren( typeof(SplineController) ) as SplineController;
        cameraTransform = CameraNode.transform;
    }

    /// <summary>
    /// Example: range 10..20 and gain 15 give alpha 0.5. FovStart 60 and FovEnd 80 give fov 70.
    /// OffsetStart (0,0) and OffsetEnd (0.2,0) give offset (0.1,0)*70*0.5 = (3.5,0), a yaw of 3.5
    /// degrees.
    /// </summary>
    public void ComputeCameraPose(float currentGain, SplineInterpolator interp, Vector3 lookAt, out Vector3 posValue,
                                out Quaternion rotValue, out float fov)
    {
        // These defaults are returned when the camera transform or spline controller is missing,
        // after the error is logged.
        posValue = Vector3.zero;
        rotValue = Quaternion.identity;

        if (float.IsNaN( currentGain ))
        {
            currentGain = 0.0f; // avoid break
        }

        float gain = Mathf.Clamp( currentGain, rangeMin, rangeMax );

        float alpha = 0.0f;
        // Equal ends would divide by zero, so alpha stays 0 and the start values apply.
        if (rangeMin != rangeMax)
        {
            alpha = (gain - rangeMin) / (rangeMax - rangeMin);
        }

        alpha = Mathf.Clamp( alpha, 0.0f, 1.0f );

        fov = FovStart + (FovEnd - FovStart) * alpha;
        // Offset x becomes yaw and y becomes pitch, in degrees, scaled by half the interpolated
        // field of view.
        Vector2 offset = (OffsetStart + (OffsetEnd - OffsetStart) * alpha) * fov * 0.5f;

        switch (MovementType)
        {
            case MoveType.STATIC:
            case MoveType.STATICFOLLOW:
                // positioning camera if static
                if (cameraTransform == null)
                {
                    Core.Logger.LogError( "camTransform is null", null );
                }
                else
                {
                    posValue = cameraTransform.position;
                    Quaternion r1 = Quaternion.LookRotation( lookAt - posValue );
                    Quaternion r2 = Quaternion.Euler( offset.y, offset.x, 0.0f );
                    // The offset rotation is applied after the look rotation, so it turns the
                    // camera within its own frame.
                    rotValue = r1 * r2;
                }
                break;

            case MoveType.SPLINEFOLLOW:
                if (splineController != null)
                {
                    // Alpha, from 0 to 1, serves as the spline time.
                    posValue = splineController.SplineInterp.GetHermiteAtTime( alpha );

                    Quaternion r1 = Quaternion.LookRotation( lookAt - posValue );
                    Quaternion r2 = Quaternion.Euler( offset.y, offset.x, 0.0f );
                    rotValue = r1 * r2;
                }
                else
                {
                    Core.Logger.LogError( "movespline is null", null );
                }
                break;
            default:
                // Reached only for a MovementType value outside the three enum members.
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Prefers the box's world position over the stored Center.
    /// </summary>
    public Vector3 GetSensorCenter()
    {
        if (SensorBoxNode != null)
        {
            return SensorBoxNode.transform.position;
        }

        return Center;
    }

    public Vector3 GetSensorSize()
    {
        if (SensorBoxNode != null)
        {
            return SensorBoxNode.transform.localScale;
        }

        return Size;
    }

    public void GetRange( out float start, out float end )
    {
        start = rangeMin;
        end = rangeMax;
    }

    /// <summary>
    /// Oriented box test: projects the offset onto each rotated axis of the box and compares it
    /// with half of localScale on that axis. With scale (4,2,2), a point 1.5 along the box's x axis
    /// is inside and 2.5 is outside. A point exactly on a face counts as inside. SensorBoxNode must
    /// already be set.
    /// </summary>
    public bool ContainsPoint( Vector3 point )
    {
        Vector3 center = SensorBoxNode.transform.position;
        Vector3 extents = SensorBoxNode.transform.localScale * 0.5f;
        Matrix4x4 mat = Matrix4x4.TRS( Vector3.zero, SensorBoxNode.transform.rotation, Vector3.one );

        Vector3 distance = point - center;
        for (int i = 0; i < 3; i++)
        {
            Vector3 column = mat.GetColumn( i );

            if (Mathf.Abs( Vector3.Dot( column, distance ) ) > extents[i])
            {
                return false;
            }
        }

        return true;
    }

    public bool ContainsObject( GameObject obj )
    {
        return ContainsPoint( obj.transform.position );
    }

    public void OnDrawGizmos()
    {
        // Lets the box and camera children exist in the editor before Awake runs.
        PrepareSensorBox();

        Transform parent = transform.parent;
        if (parent != null)
        {
            ReplayCamera cam = parent.GetComponent<ReplayCamera>();
            // Segments are hidden when the parent ReplayCamera turns ShowSegments off.
            if (cam != null && !cam.ShowSegments)
            {
                return;
            }
        }

        Gizmos.color = new Color( 0.0f, 0.7f, 0.0f, 0.4f );
        // The cube is drawn in the box's rotated frame. The matrix is reset afterwards so later
        // gizmos draw in world space.
        Matrix4x4 rotationMatrix = Matrix4x4.TRS( SensorBoxNode.transform.position,
                                                  SensorBoxNode.transform.rotation,
                                                  Vector3.one );
        Gizmos.matrix = rotationMatrix;
        Gizmos.DrawCube( new Vector3( 0.0f, 0.0f, 0.0f ), SensorBoxNode.transform.localScale );
        Gizmos.matrix = Matrix4x4.identity;

        Gizmos.color = new Color( 0.8f, 0.0f, 0.0f, 0.4f );

        // Marks this object and every descendant with a sphere and a forward ray.
        foreach (Transform t in GetComponentsInChildren<Transform>())
        {
            Gizmos.DrawSphere( t.position, 0.7f );
            Gizmos.DrawRay( t.position, t.forward );
        }
    }

    protected void SetFieldOfView( GameObject obj, float val )
    {
        // Includes a camera on obj itself as well as on its children.
        Camera[] cams = obj.GetComponentsInChildren<Camera>();
        foreach (Camera cam2 in cams)
        {
            cam2.fieldOfView = val;
        }
    }

    public void ApplyToCamera( GameObject obj, float currentGain, SplineInterpolator interp, Vector3 lookAt )
    {
        Vector3 pos;
        Quaternion rot;

        float fov;

        ComputeCameraPose( currentGain, interp, lookAt, out pos, out rot, out fov );
        SetFieldOfView( obj, fov );
        obj.transform.position = pos;
        obj.transform.rotation = rot;
    }

    public void SetRange( float c, float d )
    {
        rangeMin = c;
        rangeMax = d;
    }

    public void Start()
    {
    }

    /// <summary>
    /// Returns at once when both nodes are set. Otherwise it searches only direct children by name.
    /// With no camera child found, a single child is adopted and renamed, and otherwise a new child
    /// is created.
    /// </summary>
    private void PrepareSensorBox()
    {
        if (SensorBoxNode != null && CameraNode != null)
        {
            return;
        }

        string nameBox = name + "_box";
        string nameCam = name + "_cam";

        bool boxFound = false;
        bool camFound = false;

        // search the children for the box and camera nodes
        for (int i = 0; i < transform.childCount; ++i)
        {
            GameObject child = transform.GetChild( i ).gameObject;
            if (child.name.Equals( nameBox ))
            {
                boxFound = true;
                SensorBoxNode = child;
            }

            if (child.name.Equals( nameCam ))
            {
                camFound = true;
                CameraNode = child;
            }
        }

        if (!camFound)
        {
            if (transform.childCount == 1)
            {
                CameraNode = transform.GetChild( 0 ).gameObject;
                CameraNode.name = nameCam;
            }
            else
            {
                CameraNode = new GameObject( nameCam );
                CameraNode.transform.parent = transform;
            }

            // Refreshed here only for an adopted or created camera; a camera found by name is
            // cached in Awake.
            cameraTransform = CameraNode.transform;
        }

        if (!boxFound)
        {
            SensorBoxNode = new GameObject( nameBox );
            SensorBoxNode.transform.parent = transform;

            // A non-zero Center marks older data, which is moved onto the new box.
            if (Center.magnitude > 0.0f)
            {
                // old replay
                SensorBoxNode.transform.position = Center;
                SensorBoxNode.transform.localScale = Size;
                Center = Vector3.zero;
                Size = Vector3.one;
            }
        }
    }
}
