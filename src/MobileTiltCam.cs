/*
 * On iPhone and Android, rolls this transform about its local z axis with the device's sideways
 * tilt, easing Angle toward the reading each LateUpdate; a reading of 1 gives a 90 degree roll. On
 * other platforms Enabled cannot be switched on. Switching it off resets the roll and Angle to
 * zero.
 */
using UnityEngine;

/*
 * Tilt camera for mobile devices
 */
[AddComponentMenu("Camera-Control/Tilt Cam")]
public class MobileTiltCam : MonoBehaviour {

public float Damping = 1f;

	public float Angle;

	//not exposed to interface
	private bool mEnabled = false;
	private bool mValid=false;
	private bool mReversed = false;
	private Transform mTransform;

public bool Enabled
    {
	get { return mEnabled; }
	set
	{
        if (!mValid)
            return;

        mEnabled = value;
        if (!mEnabled && mTransform != null)
        {
            mTransform.localRotation = Quaternion.identity;
            Angle = 0f;
        }
	}

}

public void LateUpdate () 
	{

	if( false == Enabled)
		return;

	if(mValid)
	{
		float angle = -Input.acceleration.x;
		if(mReversed
            && (Screen.orientation == ScreenOrientation.LandscapeRight))
		{
			angle *= -1f;
		}
		if (0 < Damping)
		{
			// Each frame Angle moves Damping times deltaTime of the way toward the reading. With
			// Damping 1 at 50 frames a second, that is 2% per frame.
			Angle = Mathf.Lerp(Angle, angle, Damping * Time.deltaTime);
		}
		else
		{
			Angle = angle;
		}
	}

	//rotate back to start incase we interfere with other camera code
	Quaternion temp;
	temp = new Quaternion();
	temp.eulerAngles = new Vector3(0,0,Angle*90f);
	mTransform.localRotation = temp;	

	}

	public void Start ()
	{
		mTransform = transform;
		mValid = Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android ;
		mReversed = Application.platform == RuntimePlatform.IPhonePlayer;
	}
}
