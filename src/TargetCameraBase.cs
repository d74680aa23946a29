/*
 * Base camera component for subclasses to extend. LateUpdate calls UpdateCamera once a frame,
 * using either Time.deltaTime or a delta set through SetPendingDelta, and ApplyTransform copies
 * defaultPath's pose onto the transform. SetPath switches to an external CameraControl. While one
 * is set, LateUpdate does nothing and ApplyTransformAt samples that path at a given time instead.
 */
using UnityEngine;
using ClientUpdate;

[AddComponentMenu("Camera-Control/Target Camera Base")]
public class TargetCameraBase : MonoBehaviour
{
	public Transform Target;
	public Vector3 TargetDirection;
	public Vector3 TargetVelocity;
	public bool Pause;

	protected bool usingDefaultPath = true;
	protected float pendingDelta;
    protected CameraControl defaultPath = new CameraControl(true);
    protected CameraControl currentPath;
	
	protected Transform cachedTransform;
	protected bool hasPendingDelta;

    public void SetPendingDelta(float value) {
        pendingDelta = value;
        hasPendingDelta = true;
    }

	protected virtual void UpdateCamera(float dTime) {
		if (!Target || Pause) {
			return;
		}
	}
	
	public virtual void ApplyTransform() {
		if (!Target || Pause) {
			return;
		}
		cachedTransform.position = defaultPath.GetPosition().Get();
		cachedTransform.rotation = defaultPath.GetRotation().Get();
	}
	
	public virtual void LateUpdate()
	{
		if (!usingDefaultPath) {
			return;
		}
		// A pending delta is used for one frame only and then cleared.
		UpdateCamera(hasPendingDelta ? pendingDelta : Time.deltaTime);
		hasPendingDelta = false;
	}
	
	public virtual void ApplyTransformAt(float dTime) {
		if (!Target || Pause || usingDefaultPath) {
			return;
		}
		cachedTransform.position = currentPath.GetPosition(dTime).Get();
		cachedTransform.rotation = currentPath.GetRotation(dTime).Get();
	}
	
	public virtual void Reset()
	{
	}
	
	public virtual void SetPath(CameraControl position)
	{
		currentPath = position;
        // Passing null returns to the default path; a non-null path also triggers Reset.
        usingDefaultPath = position == null;
		if (!usingDefaultPath) {
			Reset();
		}
	}
	
	public virtual void Start()
	{
		cachedTransform = transform;
	}
	
	public virtual void UpdateFixed(float stepSize)
	{
	}
}
