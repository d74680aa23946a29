/*
 * Runs a beacon hunt timed by the physics C() value. Beacons are taken from the track's extra
 * items, sorted by name and must be reached one at a time. Only the current beacon is shown while
 * focused, and reaching the last one stores the finish value and completes the run.
 */
using App.Achievements;

using ClientUpdate;

using System;
using UnityEngine;

namespace App.Hud
{
	public class BeaconGameMode : GameModeBase
	{
		private const float ReachMargin = 2.25f;

		protected BeaconGameMode.BeaconItem[] Beacons;

		protected int CurrentBeacon;

		public BeaconGameMode()
		{
		}

		public override float GetDisplayValue()
		{
			return this.ElapsedTime;
		}

		public override float GetTrackValue()
		{
			return this.ElapsedTime;
		}

		public override GameModeBase.ModeKind GetScoreKind()
		{
			return GameModeBase.ModeKind.Time;
		}

		/// <summary>
		/// Builds the beacon list after the base setup. Returns false when the track has no extra
		/// items, otherwise the base result. Every beacon starts hidden, and the first is shown
		/// only if the mode is already focused.
		/// </summary>
		public override bool Initialize(RunnerBase runner, TrackSetup track)
		{
			bool flag = base.Initialize(runner, track);
			if (track.ExtraItems == null)
			{
				global::Core.Logger.a(LogCat.PHYSICS, "GameModeBeacon: no extra items setup", null);
				return false;
			}
			this.Beacons = new BeaconGameMode.BeaconItem[this.ExtraItemsRoot.transform.childCount];
			for (int i = 0; i < this.ExtraItemsRoot.transform.childCount; i++)
			{
				BeaconGameMode.BeaconItem item = new BeaconGameMode.BeaconItem();
				item.Reached = false;
				item.Position = new Vector3D(this.ExtraItemsRoot.transform.GetChild(i).position);
				item.Radius = 1f;
				item.Beacon = this.ExtraItemsRoot.transform.GetChild(i).gameObject;
				item.Beacon.SetActive(false);
				this.Beacons[i] = item;
			}
			// Name sort, so beacons are reached in name order; B, A, C become A, B, C.
			for (int j = 0; j < this.Beacons.Length; j++)
			{
				for (int k = j + 1; k < this.Beacons.Length; k++)
				{
					if (this.Beacons[j].Beacon.name.CompareTo(this.Beacons[k].Beacon.name) > 0)
					{
						BeaconGameMode.BeaconItem swap = this.Beacons[j];
						this.Beacons[j] = this.Beacons[k];
						this.Beacons[k] = swap;
					}
				}
			}
			this.CurrentBeacon = 0;
			if (this.IsFocused)
			{
				global::Core.Logger.e("set beacon active");
				this.Beacons[0].Beacon.SetActive(true);
			}
			return flag;
		}

		/// <summary>
		/// On a focus change, shows only the current beacon, because visibility was not updated
		/// while unfocused.
		/// </summary>
		public override bool SetFocused(bool focused)
		{
			bool flag = base.SetFocused(focused);
			global::Core.Logger.e(string.Concat("set focused ", focused, ", ", flag));
			if (flag && this.Beacons != null)
			{
				for (int i = 0; i < this.Beacons.Length; i++)
				{
					this.Beacons[i].Beacon.SetActive(i == this.CurrentBeacon);
				}
			}
			return flag;
		}

		public override void Update()
		{
			base.Update();
			// ElapsedTime is read from the physics C() value rather than accumulated by c() as in
			// the other timed modes.
			this.ElapsedTime = this.RaceState.GetPhysics().C();
			Vector3D beaconPosition = this.Beacons[this.CurrentBeacon].Position;
			float single = (beaconPosition - this.RaceState.CurrentPosition()).b();
			// A beacon counts as reached when the b() value of its offset is below Radius + 2.25,
			// which is 3.25 for the radius of 1 set in Initialize.
			if (single < this.Beacons[this.CurrentBeacon].Radius + 2.25f)
			{
				this.Beacons[this.CurrentBeacon].Reached = true;
				if (this.IsFocused)
				{
					this.Beacons[this.CurrentBeacon].Beacon.SetActive(false);
				}
				this.CurrentBeacon++;
				if (this.CurrentBeacon != this.Beacons.Length)
				{
					if (this.IsFocused)
					{
						this.Beacons[this.CurrentBeacon].Beacon.SetActive(true);
					}
				}
				else
				{
					this.FinishValue = this.RaceState.GetPhysics().C();
					this.Completed = true;
				}
			}
		}

		protected struct BeaconItem
		{
			public bool Reached;

			public GameObject Beacon;

			public Vector3D Position;

			public float Radius;
		}
	}
}
