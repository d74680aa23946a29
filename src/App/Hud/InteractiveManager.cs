/*
 * Drives the props under the current track's Interactives object, one item per child. Each Update
 * checks the bikers against idle items and sets a touched item toppling. Static items then move
 * under velocity, gravity and a fixed spin until they land or their timer ends, and the shown
 * child model is swapped. Items are structs, so each loop copies one out and writes it back; Reset
 * restores every item's home pose.
 */
using UnityEngine;
using ClientUpdate;

namespace App.Hud {
	public class InteractiveManager {
		public enum InteractiveState : int {
			Idle,
			Toppling,
			Fallen
		}

		public enum InteractiveKind : int {
			Static,
			Group,
			Special
		}

		/// <summary>
		/// Position and Rotation are simulated and pushed to Root's transform; HomePosition and
		/// HomeRotation are what Reset restores.
		/// </summary>
		public struct InteractiveItem {
			public bool Active;
			public ClientUpdate.CameraPose SpinDelta;
			public GameObject Root;
			public ClientUpdate.CameraPose Rotation;
			public ClientUpdate.CameraPose HomeRotation;
			public ClientUpdate.Vector3D HomePosition;
			public ClientUpdate.Vector3D Position;
			public float Radius;
			public InteractiveManager.InteractiveState State;
			/// <summary>
			/// Set to 8 when a non-Group item starts toppling; Group items keep whatever value it
			/// already held.
			/// </summary>
			public float Timer;
			public InteractiveManager.InteractiveKind Kind;
			public ClientUpdate.Vector3D Velocity;
			public int ChildCount;
			public bool PlayerOnly;
		}

		protected const float MinimumScale = 1f;

		protected const float ReachDistance = 8f;

		protected const float KickStrength = 2f;

		protected const float Gravity = 9.81f;

		protected RaceWorld Track;

		protected InteractiveManager.InteractiveItem[] Items;

		protected global::Physics.PhysicsWorld World;

		public InteractiveManager() {
		}

		/// <summary>
		/// Items stays null when the track has no interactives, and Reset and Update then return at
		/// once. Kind comes from an EnvParams component when present, else Group for more than one
		/// child, else Static.
		/// </summary>
		public void Initialize(RaceWorld track) {
			Track = track;
			World = track.TickClock;
			GameObject interactives = track.LevelSetup.GetCurrentTrack().Interactives;
			if (interactives == null) {
				return;
			}
			Items = new InteractiveManager.InteractiveItem[interactives.transform.childCount];
			for (int i = 0; i < interactives.transform.childCount; i++) {
				InteractiveManager.InteractiveItem item;
				item = default(InteractiveManager.InteractiveItem);
				item.Active = true;
				item.Root = interactives.transform.GetChild(i).gameObject;
				item.Position = new ClientUpdate.Vector3D(item.Root.transform.position);
				item.Rotation = new ClientUpdate.CameraPose(item.Root.transform.rotation);
				item.HomePosition = item.Position;
				item.HomeRotation = item.Rotation;
				item.State = InteractiveManager.InteractiveState.Idle;
				item.Kind = InteractiveManager.InteractiveKind.Static;
				item.Radius = 0.3f;
				EnvParams component = item.Root.GetComponent<EnvParams>();
				item.ChildCount = item.Root.transform.childCount;
				item.PlayerOnly = false;
				if (component != null) {
					item.Kind = component.Itemtype;
					item.PlayerOnly = component.PlayerOnly;
				} else
					if (item.ChildCount > 1) {
					item.Kind = InteractiveManager.InteractiveKind.Group;
				}
				// Shows the first child, or leaves Root active when it has no children.
				this.SetVisibleChild(item, 0);
				Items[i] = item;
			}
		}

		public void Reset() {
			if (Items == null) {
				return;
			}
			for (int i = 0; i < Items.Length; i++) {
				InteractiveManager.InteractiveItem item = Items[i];
				item.Root.transform.position = item.HomePosition.A();
				item.Root.transform.rotation = item.HomeRotation.A();
				this.SetVisibleChild(item, 0);
				item.Position = item.HomePosition;
				item.Rotation = item.HomeRotation;
				item.Velocity = ClientUpdate.Vector3D.agr;
				item.State = InteractiveManager.InteractiveState.Idle;
				item.Active = true;
				Items[i] = item;
			}
		}

		public void Update() {
			if (Items == null) {
				return;
			}
			float deltaTime = World.c();
			for (int i = 0; i < Items.Length; i++) {
				// Works on a copy, so every change must reach Items[i] at the end; the continue
				// below skips that only while the copy is unchanged.
				InteractiveManager.InteractiveItem item = Items[i];
				if (item.Active) {
					if (item.State == InteractiveManager.InteractiveState.Idle) {
						bool touched = false;
						ClientUpdate.Vector3D offset = ClientUpdate.Vector3D.agr;
						float distance = 0f;
						float impact = 0f;
						foreach (App.Achievements.BikerController biker in Track.Bikers) {
							offset = item.Position - biker.GetCameraTarget();
							distance = offset.b();
							// A biker within Radius + 1 (1.3 at the default radius) counts when
							// a() of its normalized GetBikePosition and the offset is not
							// negative; the first such biker ends the search.
							if (distance < item.Radius + 1f) {
								ClientUpdate.Vector3D heading = biker.GetBikePosition();
								heading.B();
								offset.B();
								float alignment = heading.a(offset);
								if (alignment >= 0f) {
									impact = ClientUpdate.MathUtil.b(2f, biker.GetSpeed() * alignment);
									touched = true;
									break;
								}
							}
						}
						if (!touched) {
							continue;
						}
						// From a default Timer of 0, a Group item reaches zero on the next Update,
						// turns Fallen and has all its children hidden.
						item.State = InteractiveManager.InteractiveState.Toppling;
						if (item.Kind != InteractiveManager.InteractiveKind.Group) {
							item.Timer = 8f;
						}
						if (item.Kind == InteractiveManager.InteractiveKind.Static) {
							// A Static item is launched away from the biker: kick along the
							// offset's agl and agm, kick*0.4 along agM, and a 5-degree turn per
							// tick about an axis built from those offset parts swapped, one of
							// them negated.
							float kick = ClientUpdate.MathUtil.b(2f, impact);
							offset.B();
							item.Velocity = new ClientUpdate.Vector3D(offset.agl * kick, kick * 0.4f, offset.agm * kick);
							item.SpinDelta = new ClientUpdate.CameraPose(Quaternion.AngleAxis(5f, new Vector3(-offset.agm, 0f, offset.agl)));
						}
					} else
						if (item.State == InteractiveManager.InteractiveState.Toppling) {
						// On time-out the item is retired and hidden: no child is shown, or Root
						// is deactivated when it has no children.
						item.Timer -= deltaTime;
						if (item.Timer <= 0f) {
							item.State = InteractiveManager.InteractiveState.Fallen;
							item.Active = false;
							this.SetVisibleChild(item, -1);
						} else
							if (item.Kind == InteractiveManager.InteractiveKind.Static) {
							item.Position += item.Velocity * deltaTime;
							item.Velocity += ClientUpdate.Vector3D.agn * 9.81f * deltaTime;
							item.Rotation = item.Rotation * item.SpinDelta;
							item.Root.transform.position = item.Position.A();
							item.Root.transform.rotation = item.Rotation.A();
							global::Physics.RayHit groundHit;
							// Checks the ground on one tick in ten, staggered by index, and only
							// while the agM velocity is negative. Landing needs the hit above the
							// item's bottom (Position.agM - Radius) and a material other than
							// ContactCrashMaterial; the item then rests at hit height plus Radius.
							if ((World.aUW + i) % 10 == 0 && item.Velocity.agM < 0f && World.A(out groundHit, item.Position + ClientUpdate.Vector3D.agR * 2f, item.Position + ClientUpdate.Vector3D.agn * 2f, true)) {
								FeatureMaterial featureMaterial = Track.FeatureMaterials.FindMaterialByKey(groundHit.aUR);
								if (groundHit.aUs.agM > item.Position.agM - item.Radius && (featureMaterial != Track.FeatureMaterials.ContactCrashMaterial)) {
									item.Position.agM = groundHit.aUs.agM + item.Radius;
									item.Active = false;
									item.State = InteractiveManager.InteractiveState.Fallen;
								}
							}
						}
						// Reached by a landing with time left: multi-child Static items stay put
						// with identity rotation, other Static items go back to Idle and active so
						// they can be hit again, and child ChildCount - 1 is shown.
						if (!item.Active && item.Timer > 0f) {
							if (item.Kind == InteractiveManager.InteractiveKind.Static) {
								if (item.ChildCount > 1) {
									item.Root.transform.position = item.Position.A();
									item.Root.transform.rotation = Quaternion.identity;
								} else {
									item.State = InteractiveManager.InteractiveState.Idle;
									item.Active = true;
								}
							}
							this.SetVisibleChild(item, item.ChildCount - 1);
						}
					}
				}
				Items[i] = item;
			}
		}

		/// <summary>
		/// Reads the stored item, so changes still held in a local copy are not seen.
		/// </summary>
		private void SetVisibleChild(int index, int child) {
			this.SetVisibleChild(Items[index], child);
		}

		/// <summary>
		/// With no children, Root itself is toggled and shown only for child 0; otherwise only the
		/// matching child is active, and -1 hides them all.
		/// </summary>
		private void SetVisibleChild(InteractiveManager.InteractiveItem item, int child) {
			if (item.ChildCount == 0) {
				item.Root.SetActive(child == 0);
				return;
			}
			for (int i = 0; i < item.ChildCount; i++) {
				item.Root.transform.GetChild(i).gameObject.SetActive(i == child);
			}
		}
	}
}
