using UnityEngine;

namespace ClientUpdate
{
	/// <summary>
	/// Keeps the pose of the last two physics ticks (position and rotation) so a view can be
	/// placed between them at render time. Pushing a pose (A, SetPose, SetTarget) moves the
	/// current pose into the previous slot; resetting (a, ResetPose, SetPosition, SetRotation)
	/// sets both slots, so no blend is made from the old pose.
	/// </summary>
	public class CameraControl
	{
		private readonly bool interpolate;

		private Vector3D previousPosition;

		private Vector3D currentPosition;

		private CameraPose previousRotation;

		private CameraPose currentRotation;

		/// <summary>Without interpolation the blended getters return the current pose.</summary>
		public CameraControl(bool interpolate)
		{
			this.interpolate = interpolate;
		}

		/// <summary>Pushes a new pose; the current one becomes the previous.</summary>
		public void SetPose(Vector3D position, CameraPose rotation)
		{
			this.previousPosition = this.currentPosition;
			this.previousRotation = this.currentRotation;
			this.currentPosition = position;
			this.currentRotation = rotation;
		}

		public void SetTarget(Vector3D position, CameraPose rotation)
		{
			this.SetPose(position, rotation);
		}

		public void A(Vector3D position, CameraPose rotation)
		{
			this.SetPose(position, rotation);
		}

		/// <summary>Sets previous and current pose alike.</summary>
		public void ResetPose(Vector3D position, CameraPose rotation)
		{
			this.previousPosition = position;
			this.currentPosition = position;
			this.previousRotation = rotation;
			this.currentRotation = rotation;
		}

		public void a(Vector3D position, CameraPose rotation)
		{
			this.ResetPose(position, rotation);
		}

		public void SetPosition(Vector3D position)
		{
			this.previousPosition = position;
			this.currentPosition = position;
		}

		public void SetRotation(CameraPose rotation)
		{
			this.previousRotation = rotation;
			this.currentRotation = rotation;
		}

		public Vector3D GetPosition()
		{
			return this.currentPosition;
		}

		public Vector3D b()
		{
			return this.currentPosition;
		}

		public CameraPose GetRotation()
		{
			return this.currentRotation;
		}

		public CameraPose C()
		{
			return this.currentRotation;
		}

		/// <summary>Position blended from the previous (t = 0) to the current pose (t = 1).</summary>
		public Vector3D GetPositionAt(float t)
		{
			if (!this.interpolate)
			{
				return this.currentPosition;
			}
			return Vector3D.Lerp(this.previousPosition, this.currentPosition, t);
		}

		/// <summary>Rotation blended from the previous (t = 0) to the current pose (t = 1).</summary>
		public CameraPose GetRotationAt(float t)
		{
			if (!this.interpolate)
			{
				return this.currentRotation;
			}
			return new CameraPose(Quaternion.Slerp(this.previousRotation.ToUQuaternion(), this.currentRotation.ToUQuaternion(), t));
		}

		public Vector3D GetPosition(float t)
		{
			return this.GetPositionAt(t);
		}

		public CameraPose GetRotation(float t)
		{
			return this.GetRotationAt(t);
		}

		public Vector3D PositionAt(float t)
		{
			return this.GetPositionAt(t);
		}

		public CameraPose RotationAt(float t)
		{
			return this.GetRotationAt(t);
		}

		public Vector3D A(float t)
		{
			return this.GetPositionAt(t);
		}

		public CameraPose a(float t)
		{
			return this.GetRotationAt(t);
		}
	}
}
