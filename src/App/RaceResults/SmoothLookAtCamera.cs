/*
 * Each LateUpdate, while LookTarget is set and IsPaused is false, turns the camera toward the
 * target and eases its height toward HeightAboveTarget over the target. It then places the camera
 * TrailDistance back from the target along its own new forward. DeltaScale serves as the step
 * size: with DeltaScale 0, neither the slerp nor the height lerp advances.
 */
using UnityEngine;

namespace App.RaceResults
{
	[UnityEngine.AddComponentMenu("Camera-Control/Smooth Look At Game")]
	public class SmoothLookAtCamera : MonoBehaviour
	{
		public float DeltaScale;
		public bool IsPaused;
		public Transform LookTarget;
		private Transform mThisTransform;
		public float RotationSmoothing = 6;
		public float TrailDistance = 10;
		public float HeightAboveTarget = 5;
		public float HeightSmoothing = 2;
		public bool UseSlerpRotation = true;
		
		// Use this for initialization
		public void Start (){
			// Freezing rigidbody rotation keeps physics from turning a camera that this script
			// orients.
			if (rigidbody)
				rigidbody.freezeRotation = true;
			mThisTransform = transform;
		}
        
        // Update is called once per frame
		public void LateUpdate (){
            if (LookTarget != null && !IsPaused)
			{
				var pow = DeltaScale;
				if (UseSlerpRotation)
				{
					var lookRot = Quaternion.LookRotation(LookTarget.position-mThisTransform.position);
					// Slerp fraction is DeltaScale × RotationSmoothing; for example 0.016 × 6 =
					// 0.096.
					mThisTransform.rotation = Quaternion.Slerp(mThisTransform.rotation, lookRot, pow * RotationSmoothing);
				}
				else
				{
					mThisTransform.LookAt(LookTarget);
                }
				
				var ygoaway = LookTarget.position.y+HeightAboveTarget;
				var ycoordThisTransform = mThisTransform.position.y;
				ycoordThisTransform = Mathf.Lerp(ycoordThisTransform, ygoaway, HeightSmoothing*pow);
				Vector3 ThisTransform = LookTarget.position;
				// Position is derived from the rotation just set, so the camera stays on the line
				// toward the target.
				ThisTransform -= mThisTransform.rotation * Vector3.forward * TrailDistance;
				ThisTransform.y = ycoordThisTransform;
				mThisTransform.position = ThisTransform;
				
			}	
		}
	}
}
