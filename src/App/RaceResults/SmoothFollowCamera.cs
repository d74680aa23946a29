/*
 * Moves the attached camera to trail a target, in one of two ways. In auto-follow mode, which
 * applies while no CameraControl is set, LateUpdate steps the camera each frame toward a point
 * behind the target's yaw. In external mode, SetFollowTarget supplies a CameraControl, and
 * UpdateCamera writes the computed pose into smoothedFrame. ApplyStoredPose then copies that pose,
 * sampled at t, onto the transform. Chase mode places the camera just behind the followed pose
 * with optional speed-based shake, and otherwise it trails at FollowDistance. Start must run first
 * because it caches cameraTransform.
 */
using UnityEngine;
using ClientUpdate;

namespace App.RaceResults
{
	[UnityEngine.AddComponentMenu("Camera-Control/Smooth Follow Game")]
    public class SmoothFollowCamera : MonoBehaviour
    {
		/// <summary>
		/// In MoveToTarget this only turns the camera toward the target and leaves its position
		/// alone. In UpdateCamera's non-chase branch it keeps the last position. Reset clears it.
		/// </summary>
		public bool snapToTarget;
		/// <summary>
		/// Blocks MoveToTarget and ApplyStoredPose, but not SnapToTarget or UpdateCamera.
		/// </summary>
		public bool isFrozen;
		public Transform Target;
		public Vector3 Offset;
		public Vector3 FocusPoint;

		protected bool isChaseMode;
		/// <summary>
		/// overrideDeltaTime is used for one LateUpdate only; hasDeltaOverride is cleared right
		/// after.
		/// </summary>
		protected float overrideDeltaTime;
		protected Transform cameraTransform;
		/// <summary>
		/// Source pose in external mode; a null value here means auto-follow.
		/// </summary>
		protected CameraControl followFrame;
		/// <summary>
		/// Accumulated by UpdateCamera and zeroed by Reset; it ramps the vertical catch-up rate in
		/// during the first ElapsedThreshold seconds.
		/// </summary>
		protected float elapsedTime;
		protected bool hasDeltaOverride;

		private float speed;
		private bool shakeEnabled;

		public float FollowDistance = 10f;
		public float ShakeAmount = 0.5f;
		public float RotationSpeed = 6f;
		/// <summary>
		/// Distance behind the followed pose, along its forward direction, in chase mode.
		/// </summary>
		public float BehindOffset = 0.3f;
		public float CameraHeight = 5f;
		/// <summary>
		/// Rate of vertical catch-up toward CameraHeight above the target. MinFollowHeight replaces
		/// it at low speed or soon after Reset.
		/// </summary>
		public float FollowHeight = 2f;
		public float TurnSpeed = 3f;
		public float MinFollowHeight = 2f;
		public float SpeedRange = 30f;
		public float ElapsedThreshold = 5f;

		/// <summary>
		/// Stays true until SetFollowTarget receives a non-null control.
		/// </summary>
		protected bool isAutoFollow = true;
		/// <summary>
		/// Holds the pose computed in external mode, which ApplyStoredPose reads back.
		/// </summary>
		protected CameraControl smoothedFrame = new CameraControl(true);

		public float Speed
		{
			get { return this.speed; }
			set { this.speed = value; }
		}

		public bool IsChaseMode
		{
			get { return this.isChaseMode; }
		}

		public bool ShakeEnabled
		{
			get { return this.shakeEnabled; }
			set { this.shakeEnabled = value; }
		}

		public void SetDeltaOverride(float deltaTime)
		{
			this.overrideDeltaTime = deltaTime;
			this.hasDeltaOverride = true;
		}

		protected virtual void MoveToTarget(float deltaTime)
		{
			if (!this.Target || this.isFrozen)
			{
				return;
			}
			if (this.snapToTarget)
			{
				this.cameraTransform.LookAt(this.Target);
				return;
			}
			// clampTime true makes yaw and height ease toward the target by amounts scaled by
			// deltaTime.
			this.cameraTransform.position = this.CalculatePositionForDt(this.Target.position, this.Target.rotation, this.cameraTransform.position, this.cameraTransform.rotation, deltaTime, true);
			this.cameraTransform.LookAt(this.Target);
		}

		public void LateUpdate()
		{
			if (!this.isAutoFollow)
			{
				return;
			}
			// A pending override replaces Time.deltaTime for this frame only.
			this.MoveToTarget(this.hasDeltaOverride ? this.overrideDeltaTime : Time.deltaTime);
			this.hasDeltaOverride = false;
		}

		public void ApplyStoredPose(float t)
		{
			if (!this.Target || this.isFrozen)
			{
				return;
			}
			// Uses smoothedFrame even when the camera is in auto-follow mode, but still requires a
			// Target.
			this.cameraTransform.position = this.smoothedFrame.GetPositionAt(t).asVector3;
			this.cameraTransform.rotation = this.smoothedFrame.GetRotationAt(t).asQuaternion;
		}

		public void Reset()
		{
			this.snapToTarget = false;
			this.elapsedTime = 0f;
			// Snapping with elapsedTime at 0 means the next catch-up rates start from
			// MinFollowHeight.
			this.SnapToTarget();
		}

		protected virtual void SnapToTarget()
		{
			if (!this.Target)
			{
				return;
			}
			if (this.isAutoFollow)
			{
				// With dt 0 and clampTime false, yaw jumps to the target's yaw, but height stays
				// at the camera's current y.
				this.cameraTransform.position = this.CalculatePositionForDt(this.Target.position, this.Target.rotation, this.cameraTransform.position, this.cameraTransform.rotation, 0f, false);
				this.cameraTransform.LookAt(this.Target);
				// Seeds smoothedFrame with the snapped pose so that a later external mode starts
				// from it.
				this.smoothedFrame.SetPosition(new Vector3D(this.cameraTransform.position));
				this.smoothedFrame.SetRotation(new CameraPose(this.cameraTransform.rotation));
				return;
			}
			Vector3 targetPosition = this.followFrame.GetPosition().asVector3;
			Quaternion targetRotation = this.followFrame.GetRotation().asQuaternion;
			Vector3 cameraPosition = this.smoothedFrame.GetPosition().asVector3;
			Quaternion cameraRotation = this.smoothedFrame.GetRotation().asQuaternion;
			if (!this.IsChaseMode)
			{
				cameraPosition = this.CalculatePositionForDt(targetPosition, targetRotation, cameraPosition, cameraRotation, 0f, false);
				// The rotation looks straight at the followed position with world up.
				cameraRotation = Quaternion.LookRotation(targetPosition - cameraPosition, Vector3.up);
			}
			else
			{
				cameraPosition = targetPosition;
				cameraRotation = targetRotation;
				// Steps back BehindOffset along the followed rotation's forward direction.
				cameraPosition -= cameraRotation * Vector3.forward * this.BehindOffset;
			}
			this.smoothedFrame.SetPosition(new Vector3D(cameraPosition));
			this.smoothedFrame.SetRotation(new CameraPose(cameraRotation));
		}

		public void SetChaseMode(bool state)
		{
			this.isChaseMode = state;
			this.SnapToTarget();
		}

		public void SetFollowTarget(CameraControl control)
		{
			this.followFrame = control;
			// A null control returns to auto-follow; a non-null one snaps smoothedFrame to it
			// through Reset.
			this.isAutoFollow = control == null;
			if (!this.isAutoFollow)
			{
				this.Reset();
			}
		}

		public void Start()
		{
			this.cameraTransform = base.transform;
		}

		public virtual void UpdateCamera(float deltaTime)
		{
			if (this.isAutoFollow)
			{
				return;
			}
			// Feeds the time ramp in CalculatePositionForDt.
			this.elapsedTime += deltaTime;
			Vector3 targetPosition = this.followFrame.GetPosition().asVector3;
			Quaternion targetRotation = this.followFrame.GetRotation().asQuaternion;
			Vector3 cameraPosition = this.smoothedFrame.GetPosition().asVector3;
			Quaternion cameraRotation = this.smoothedFrame.GetRotation().asQuaternion;
			if (!this.isChaseMode)
			{
				if (!this.snapToTarget)
				{
					cameraPosition = this.CalculatePositionForDt(targetPosition, targetRotation, cameraPosition, cameraRotation, deltaTime, true);
				}
				cameraRotation = Quaternion.LookRotation(targetPosition - cameraPosition, Vector3.up);
			}
			else
			{
				cameraPosition = targetPosition;
				// Slerp fraction is RotationSpeed times deltaTime; for example 6 × 0.016 = 0.096
				// of the way per frame.
				cameraRotation = Quaternion.Slerp(cameraRotation, targetRotation, this.RotationSpeed * deltaTime);
				cameraPosition -= cameraRotation * Vector3.forward * this.BehindOffset;
				if (this.ShakeEnabled)
				{
					float speedFactor = this.Speed - 10f;
					// Speeds up to 10 give no shake. At Speed 25 the factor is (25 − 10) / 30 =
					// 0.5, so with ShakeAmount 0.5 each offset lies between −0.125 and 0.125
					// degrees.
					speedFactor = speedFactor < 0f ? 0f : speedFactor / 30f;
					float shake = this.ShakeAmount * speedFactor;
					float shakeX = UnityEngine.Random.value * shake - shake * 0.5f;
					float shakeY = UnityEngine.Random.value * shake - shake * 0.5f;
					Vector3 eulerAngles = cameraRotation.eulerAngles;
					eulerAngles.x += shakeX;
					eulerAngles.y += shakeY;
					cameraRotation.eulerAngles = eulerAngles;
				}
				// Lifts the chase camera 0.3 units after the behind offset is applied.
				cameraPosition.y += 0.3f;
			}
			this.smoothedFrame.SetPose(new Vector3D(cameraPosition), new CameraPose(cameraRotation));
		}

		// Y is the only important rotation for camera position
		private Vector3 CalculatePositionForDt(Vector3 playerPosition, Quaternion playerRotation, Vector3 lastCameraPosition, Quaternion lastCameraRotation, float dt, bool clampTime)
		{
			float lRotY = playerRotation.eulerAngles.y;
			// Target height is the player's y plus CameraHeight.
			float lDestY = playerPosition.y + this.CameraHeight;
			float ycatchupdelaylocal = this.FollowHeight;
			// The rate is blended only when the two heights differ, so the defaults (both 2) skip
			// this block.
			if (this.MinFollowHeight != this.FollowHeight)
			{
				float speedFactor = 1f;
				if (this.SpeedRange > 0f)
				{
					// With MinFollowHeight 1, FollowHeight 2, SpeedRange 30, Speed 15 and
					// elapsedTime past ElapsedThreshold, the factor is min(0.5, 1) = 0.5, so the
					// rate becomes 1.5.
					speedFactor = this.Speed / this.SpeedRange;
					speedFactor = Mathf.Max(0f, speedFactor);
				}
				float timeFactor = 1f;
				if (this.elapsedTime < this.ElapsedThreshold)
				{
					timeFactor = this.elapsedTime / this.ElapsedThreshold;
				}
				speedFactor = MathUtil.Min(speedFactor, timeFactor);
				if (speedFactor < 1f)
				{
					ycatchupdelaylocal = Mathf.Lerp(this.MinFollowHeight, ycatchupdelaylocal, speedFactor);
				}
			}
			float derivative = lastCameraRotation.eulerAngles.y;
			float predictionY = lastCameraPosition.y;
			if (clampTime)
			{
				// Each step fraction is capped at 1 so a long frame cannot overshoot; for example
				// TurnSpeed 3 × dt 0.02 = 0.06.
				float lRotOmegaClamped = Mathf.Min(1f, this.TurnSpeed * dt);
				derivative = Mathf.LerpAngle(derivative, lRotY, lRotOmegaClamped);
				float lYOmegaClamped = MathUtil.Min(1f, ycatchupdelaylocal * dt);
				predictionY = Mathf.Lerp(predictionY, lDestY, lYOmegaClamped);
			}
			else
			{
				derivative = lRotY;
			}
			Quaternion vectorRotation = Quaternion.Euler(0f, derivative, 0f);
			Vector3 lCalculatedPosition = playerPosition;
			// The position is the player minus FollowDistance along the eased yaw only; pitch and
			// roll are ignored, and y is then replaced by the eased height.
			lCalculatedPosition -= vectorRotation * Vector3.forward * this.FollowDistance;
			lCalculatedPosition.y = predictionY;
			return lCalculatedPosition;
		}
    }
}
