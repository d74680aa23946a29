/*
 * In each LateUpdate, places the camera at Target's position minus v.A() and turns it to look
 * along v.A(), where v is Vector3D.agO.A(Vector3D.agq, Elevation) scaled by Distance.
 */
using ClientUpdate;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace App.RaceResults
{
	[AddComponentMenu("Camera-Control/First Person Cam")]
	public class FirstPersonCamera : MonoBehaviour
	{
		// distance from target position/origin
		public float Distance = 10;
		public float VerticalOffset;
		public float Elevation = 1;
		public bool IsPaused;
		public bool SmoothRotation = true;
		public Transform Target;
		private Transform cachedTransform;

		public void LateUpdate()
		{
			if (Target && !IsPaused)
			{
				var v = Vector3D.agO.A(Vector3D.agq, Elevation) * Distance;

				cachedTransform.position = Target.position - v.A();
				cachedTransform.rotation = Quaternion.LookRotation(v.A());
			}
		}
		
		public void Start( )
		{
			if (rigidbody ) {
				// Freezing rotation stops physics from rotating the object between the rotations
				// LateUpdate sets.
				rigidbody.freezeRotation = true;
			}
			cachedTransform = transform;
		}
	}
}
