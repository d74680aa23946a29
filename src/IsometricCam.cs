/*
 * Keeps a camera at a fixed rotated offset from a target. With no followed view, LateUpdate snaps
 * the camera to Target every frame. Once SetFollowTarget supplies a CameraControl, LateUpdate
 * stops, FollowTarget computes a goal pose for PoseSmoother, and ApplyInterpolatedPose writes the
 * smoothed pose back. FPDebug swaps the isometric offset for a closer view from behind, and Pause
 * halts updates. Start must run first, because it caches the transform the other methods write.
 */
using System;
using UnityEngine;
using ClientUpdate;

[AddComponentMenu("Camera-Control/Isometric Cam")]
public class IsometricCam : MonoBehaviour {

	// The target we are following
	public Transform Target;
	public Vector3 TargetDirection;
	public Vector3 TargetVelocity;
	public float  Lead = 2f;
	public float  Angle = 1f;
	public float  Distance = 15f;
	public bool Smooth = true;

	//first person
	protected float ElapsedTime = 0.0f;
	protected CameraControl FollowedView = null;
	protected float PendingAngle;
	protected bool AngleChanged = false;
	private bool mFirstPersonFlying = false;
	/// <summary>
	/// True while no followed view is set. LateUpdate works only then, and FollowTarget only when
	/// it is false.
	/// </summary>
	protected bool FollowDisabled = true;
	public float FirstPersonSpeed = 0;
	protected CameraControl PoseSmoother = new CameraControl(true);
	public bool FreezePosition= false;
	public bool FPDebug = false, Pause = false;


	private Transform mMyTransform;

	/// <summary>
	/// Always false here.
	/// </summary>
	public bool IsFirstPerson
	{
		get { return false; }
	}
	public bool IsFirstPersonFlying
	{
		get { return mFirstPersonFlying;}
		set { mFirstPersonFlying = value;}
	}
	public void SetTargetAngle(float angle)
	{
		PendingAngle = angle;
		AngleChanged = true;

	}
	protected virtual void UpdateLookAt(float speed )
	{
		if(Target == null || Pause) return;

		if(FreezePosition)
		{
			mMyTransform.LookAt ( Target );
		}
		else
		{
			 mMyTransform.LookAt ( Target );
		}

	}
	//Make sure the target transform is always remembered at the same angle and height above the target:
	public void LateUpdate ()
	{
		if(!FollowDisabled)
		     return;
		if ( Target != null && !Pause)
		{
			if(FPDebug == false)
			{
				// The offset is (1,-1,1) turned about Up by Angle and scaled by Distance, so
				// with the defaults the camera stays about 26 units (15 times the length of
				// (1,-1,1)) from the target, behind and above it, looking along the offset.
				Vector3D initial = new Vector3D(1f, -1f, 1f).RotateAround ( Vector3D.Up, Angle ) * Distance;
				mMyTransform.position = Target.position - initial.ToUVector3();
				mMyTransform.rotation = Quaternion.LookRotation ( initial.ToUVector3() );
			}else
			{
				FrameBasis q = FrameBasis.FromRotation(Target.rotation);
				// The offset is 3 units along axis 2 plus 2.5 down. Subtracting it puts the camera
				// 3 units back along that axis and 2.5 above the target, looking along the offset
				// toward it.
				Vector3D up = q.GetAxis(2)*3f + Vector3D.Down*2.5f;

				mMyTransform.position = Target.position - up.ToUVector3();
				mMyTransform.rotation = Quaternion.LookRotation ( up.ToUVector3() );
			}
		}
		AngleChanged = false;
	}
	/// <summary>
	/// Writes the pose PoseSmoother gives for the given time, built from the goals FollowTarget has
	/// set.
	/// </summary>
	public void ApplyInterpolatedPose(float time)
	{
		if(Pause) return;

     mMyTransform.position = PoseSmoother.PositionAt(time).ToUVector3();
	 mMyTransform.rotation = PoseSmoother.RotationAt(time).ToUQuaternion();
	}


	public void Reset()
	{
		FreezePosition = false;
		ElapsedTime = 0;
		ValidateTarget ();
	}
	protected virtual void ValidateTarget ()
	{
		if(!Target) return;
	}

	public void RefreshCamera(bool onoff)
	{
		ValidateTarget();
	}
	public void SetFollowTarget( CameraControl path)
	{
		FollowedView = path;
		// A null path turns following off and hands control back to LateUpdate. A non-null path
		// also clears FreezePosition and ElapsedTime through Reset.
		FollowDisabled = (FollowedView == null);

		if(!FollowDisabled)
		{
			Reset();
		}
	}

	public void Start ()
	{

		// Freezes rotation on any attached rigidbody so physics does not turn the camera.
		if( null != rigidbody )
		{
			rigidbody.freezeRotation = true;
		}

		mMyTransform = transform;
	}
	public virtual void FollowTarget( float time )
	{
		if( FollowDisabled )
			return;

		ElapsedTime += time;

		if(!FPDebug)
		{
			Vector3D offset = new Vector3D(1f, -1f, 1f).RotateAround ( Vector3D.Up, Angle ) * Distance;

			// Vector3.back is (0,0,-1), so this shifts the followed position 2 units toward +z
			// before the offset is applied.
			Vector3 ltp = FollowedView.GetPosition().ToUVector3() - Vector3.back*2;
			Vector3 camTargetPos = ltp - offset.ToUVector3();

			Quaternion orient = FollowedView.GetRotation().ToUQuaternion();
			FrameBasis lookOrient = FrameBasis.FromRotation( orient );

			Vector3 right = lookOrient.GetAxis(2).ToUVector3();
			// The look point moves only along world x, by Lead times the x part of the view's axis
			// 2. With Lead 2 and an x part of 0.5, it moves 1 unit.
			Vector3 camLookPos = ltp + new Vector3(right.x * Lead , 0, 0);
			Vector3 meshStart = (camLookPos - camTargetPos);
			meshStart.Normalize();
			Quaternion rot = Quaternion.LookRotation (meshStart);

			PoseSmoother.SetTarget( new Vector3D(camTargetPos), new CameraPose( rot));
		}
		else
		{
			FrameBasis q = FrameBasis.FromRotation(FollowedView.GetRotation().ToUQuaternion());
			Vector3D up = q.GetAxis(2)*3f + Vector3D.Down*2.5f;
			Vector3 camTargetPos = FollowedView.GetPosition().ToUVector3() - up.ToUVector3();
			Quaternion rot = Quaternion.LookRotation (up.ToUVector3());
			PoseSmoother.SetTarget( new Vector3D(camTargetPos), new CameraPose( rot));
		}
	}



}
