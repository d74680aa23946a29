/*
 * Shows a background while detecting a circling pointer gesture. Tick tracks the pointer in a
 * five-point ring buffer and sums the turn between successive segments; a total beyond 800 degrees
 * pushes DevProfileState. A timeout, a stalled pointer or the removal of DevProfileState calls
 * Finish(false), which applies a downloaded developer profile if one is on disk, adds InitState to
 * the root and removes this state.
 */
using System.Linq;
using UnityEngine;

namespace Startup
{
	public class GestureState : SceneState
	{
		protected Texture2D fallbackTexture;
		private float waitStart;
		private float lastMoveTime;
		private float lastSampleTime;
		private int pointIndex;
		private Vector2[] points;
		private float gestureStart;
		private float totalAngle;

		public GestureState()
		{
		}

		private Vector2 GetPointerPosition()
		{
			// The first touch takes precedence over the mouse; y is flipped so that positions grow
			// downward from the top of the screen.
			var sp = (App2.GameRoot.Touches().Length > 0) ? App2.GameRoot.Touches()[0].position : (Vector2) App2.GameRoot.MousePosition();
			return new Vector2(sp.x, Screen.height - sp.y);
		}

		public override void OnChildRemoved(Core.ControlNode q)
		{
			base.OnChildRemoved(q);
			if (q is DevProfileState)
				this.Finish(false);
		}

		public override void OnActivate()
		{
			base.OnActivate();

			App2.IntegrityMarker.Register();

			if (!string.IsNullOrEmpty(CopyProtectionState.NoTag))
			{
				this.PushState<CopyProtectionState>();
			}
		}

		public override void ResetSubstate()
		{
			base.ResetSubstate();

			GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), this.GetBackground(), ScaleMode.ScaleAndCrop);
		}

		public override void Tick()
		{
			base.Tick();

			// No gesture tracking happens while a child such as DevProfileState or
			// CopyProtectionState is present.
			if (this.Children.Count > 0)
			{
				return;
			}

			if (this.points == null)
			{
				// Before tracking starts, a tick with no earlier sample, or 0.5 s after one, only
				// records a sample, and finishes once more than 7 s have passed since the first. A
				// tick within 0.5 s of a sample fills every ring slot with the current pointer
				// position.
				var dt = Core.Logger.GetTime() - this.lastSampleTime;
				if (this.lastSampleTime == 0 || dt >= .5f)
				{
					this.lastSampleTime = Core.Logger.GetTime();
					if (this.waitStart == 0f)
					{
						this.waitStart = Core.Logger.GetTime();
					}
					else if (Core.Logger.GetTime() - this.waitStart > 7f)
					{
						Core.Logger.Log("3");
						Finish(false);
					}

					return;
				}

				this.lastMoveTime = this.gestureStart = Core.Logger.GetTime();
				this.points = Enumerable.Repeat(this.GetPointerPosition(), 5).ToArray();
			}

			// sanity check
			if (Core.Logger.GetTime() - this.lastMoveTime > 1f ||
				Core.Logger.GetTime() - this.gestureStart > 7f)
			{
				this.Finish(false);
				return;
			}

			// calculate vector
			var sv = (this.GetPointerPosition() - this.points[this.pointIndex]);
			if (sv.magnitude < 10f)
			{
				return;
			}

			// get angle difference
			var oldVec = (this.points[this.pointIndex] - this.points[(this.pointIndex - 1 + this.points.Length) % this.points.Length]);
			var als = GestureState.SignedAngle(sv.normalized, oldVec.normalized);

			// check type
			if (sv.magnitude < 100f && Mathf.Abs(als) <= 10f)
			{
				return;
			}

			// Moves shorter than 100 pixels that turn at most 10 degrees are ignored above without
			// advancing. Turns above 90 degrees advance the buffer but add nothing, so only smooth
			// curving counts. Example: 27 turns of 30 degrees give 810 and pass the 800 limit.
			if (Mathf.Abs(als) <= 90f)
			{
				this.totalAngle += als;
			}

			// update state
			this.lastMoveTime = Core.Logger.GetTime();
			this.pointIndex = (this.pointIndex + 1) % this.points.Length;
			this.points[this.pointIndex] = this.GetPointerPosition();

			// check condition
			if (Mathf.Abs(this.totalAngle) > 800f)
			{
				this.Finish(true);
			}
		}

		public static App2.ProfileData DeserializeProfile(byte[] q)
		{
			using (var es = new System.IO.MemoryStream(q))
			{
				var devProfile = ProtoBuf.Serializer.Deserialize<App2.ProfileData>(es);

				if (devProfile == null || devProfile.Entries == null || devProfile.Entries.Count == 0)
				{
					Core.Logger.LogError("4");
					return null;
				}

				return devProfile;
			}
		}

		protected virtual Texture2D GetBackground()
		{
			if (this.fallbackTexture == null)
			{
				if (!UnityEngine.Application.isEditor)
				{
					var path = SplashScreenState.StripExtension("SplashLoading.png");
					fallbackTexture = Resources.Load(path) as Texture2D;
				}

				if (this.fallbackTexture == null)
				{
					this.fallbackTexture = new Texture2D(1, 1);
					this.fallbackTexture.SetPixels(new[] {Color.black});
					this.fallbackTexture.filterMode = FilterMode.Point;
					this.fallbackTexture.Apply(false, true);
				}
			}

			return this.fallbackTexture;
		}

		private static float SignedAngle(Vector2 q, Vector2 r)
		{
			// Returns the turn from q to r in degrees, within -180 to 180: q at 170 and r at -170
			// degrees gives (-340 + 360) % 360 = 20.
			var angleDiff = ((Mathf.Atan2(r.y, r.x) - Mathf.Atan2(q.y, q.x)) / Mathf.PI * 180 + 360) % 360;
			return angleDiff > 180f ? angleDiff - 360f : angleDiff;
		}

		private void Finish(bool q)
		{
			if (q)
			{
				this.PushState<DevProfileState>();
			}
			else
			{
				if (Core.Logger.GetPlatform() != MagicPlatform.WEBPLAYER)
				{
					// This is the same file name that DevProfileState writes.
					var devProfile=new System.IO.FileInfo(Core.Logger.GetPersistentPath() + "/downloaded_dev_profile");
					var fileData = Core.Logger.ReadAllBytes(devProfile);
					if (fileData != null)
					{
                        SceneState.GetState<App2.LiveAssets>().AddLiveAsset(fileData);
						Core.Logger.LogWarning("overriding developer profile");

						Core.ProjectConfig.Load(true);
					}

				}

				Core.ControlNode.Root.AddChild(SceneState.GetState<InitState>());
				RemoveSelf();
			}
		}
	}
}
