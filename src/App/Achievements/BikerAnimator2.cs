/*
 * Drives a rider model's animations and pose from gameplay values. The constructor records the
 * transform's starting pose and leaves the preparation clip playing backward. The Speed setter
 * starts riding when speed leaves zero, stops it when speed returns to zero, and scales the
 * cycling clip by the speed. Pose values reach the transform only through ApplyTransform, which
 * Reset also calls after restoring the start pose.
 */
namespace App.Achievements {
	
	public class BikerAnimator2 {
		
		protected UnityEngine.GameObject BikerObject;
		
		public ClientUpdate.Vector3D CurrentPosition;
		
		public ClientUpdate.CameraPose CurrentRotation;
		
		protected ClientUpdate.Vector3D StartPosition;
		
		protected UnityEngine.Transform BikerTransform;
		
		protected ClientUpdate.CameraPose StartRotation;
		
		private UnityEngine.AnimationState cyclingState;
		
		private float currentSpeed;
		
		public BikerAnimator2(UnityEngine.Transform l, UnityEngine.GameObject m) {
			this.BikerTransform = l;
			this.BikerObject = m;
			this.StartPosition = new ClientUpdate.Vector3D(l.position);
			this.StartRotation = new ClientUpdate.CameraPose(l.rotation);
			this.CurrentPosition = this.StartPosition;
			this.CurrentRotation = this.StartRotation;
			// The riding clips share layer 1. big_jump sits on layer 2, so the StopSameLayer fade
			// in PlayBigJump leaves the layer-1 clips running.
			this.BikerObject.animation["start_prepare"].layer = 1;
			this.BikerObject.animation["cycling"].layer = 1;
			this.BikerObject.animation["lean_front"].layer = 1;
			this.BikerObject.animation["lean_back"].layer = 1;
			this.BikerObject.animation["big_jump"].layer = 2;
			this.BikerObject.animation["start_prepare"].normalizedTime = 1f;
			this.BikerObject.animation["start_prepare"].speed = -1f;
			this.BikerObject.animation.Play("start_prepare", UnityEngine.PlayMode.StopAll);
		}
		
		public float Speed {
			get {
				return this.currentSpeed;
			}
			set {
				// Negative values and repeats of the current speed are ignored. Leaving zero calls
				// Start, which is also what first assigns cyclingState before its speed is set
				// below.
				if (value != this.currentSpeed && value >= 0f) {
					if (this.currentSpeed == 0f) {
						Core.Logger.B("Biker: starting", null);
						this.Start();
					} else {
						if (value == 0f) {
							Core.Logger.B("Biker: stopping", null);
							this.StopRiding();
						}
					}
					this.currentSpeed = value;
					Core.Logger.B("Biker: new speed " + this.currentSpeed + "m/s", null);
					// The cycling clip plays at normal rate at 7 m/s: 14 m/s gives 2, 3.5 m/s
					// gives 0.5, and 0 pauses the clip.
					this.cyclingState.speed = this.currentSpeed / 7f;
				}
			}
		}
		
		public UnityEngine.GameObject GetBikerObject() {
			return this.BikerObject;
		}
		
		public void PlayBigJump(float q = 0.5f) {
			// Rewinding first makes a repeated jump restart from its first frame; q is the fade
			// length in seconds.
			this.BikerObject.animation.Rewind("big_jump");
			this.BikerObject.animation.CrossFade("big_jump", q, UnityEngine.PlayMode.StopSameLayer);
		}
		
		public void Start() {
			this.BikerObject.animation["start_prepare"].speed = 1f;
			this.BikerObject.animation["start_prepare"].normalizedTime = 0f;
			this.BikerObject.animation.Play("start_prepare", UnityEngine.PlayMode.StopAll);
			// CompleteOthers queues cycling to begin once start_prepare finishes. The returned
			// state is kept so Speed can set its rate.
			this.cyclingState = this.BikerObject.animation.PlayQueued("cycling", UnityEngine.QueueMode.CompleteOthers, UnityEngine.PlayMode.StopAll);
		}
		
		public void StopRiding() {
			// Runs start_prepare backward from its end, as the constructor does, fading out the
			// cycling clip over 0.2 seconds.
			this.BikerObject.animation["start_prepare"].normalizedTime = 1f;
			this.BikerObject.animation["start_prepare"].speed = -1f;
			this.BikerObject.animation.CrossFade("start_prepare", 0.2f, UnityEngine.PlayMode.StopAll);
		}
		
		public void Reset() {
			this.CurrentPosition = this.StartPosition;
			this.CurrentRotation = this.StartRotation;
			this.ApplyTransform();
		}
		
		public void ApplyTransform() {
			this.BikerTransform.position = this.CurrentPosition.A();
			this.BikerTransform.rotation = this.CurrentRotation.A();
		}
	}
}
