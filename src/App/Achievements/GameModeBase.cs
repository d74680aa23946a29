/*
 * Tracks one run of a gate-based riding mode. It turns a track's gate objects into an ordered list
 * of gates and waypoints, then checks the runner's movement against those gates each frame,
 * collects star parts and handles crash recovery. Initialize must run first: it resets every
 * counter, stores the runner and track, and calls BuildGates, which fills Gates and TrackPoints
 * for CheckGates, GetInterpolatedDistance and the camera methods. Subclasses call base.Update each
 * frame, then map the GateResult from CheckGates to their own scoring. Gate and star state is
 * always kept, but scene objects change only while IsFocused is set, and SetFocused replays the
 * stored state onto them.
 */
using System.Collections.Generic;

using App.Hud;

using ClientUpdate;

using UnityEngine;

namespace App.Achievements
{
	public abstract class GameModeBase
	{
		public const float Half = 0.5f;

		public const float Double = 2f;

		public const float One = 1f;

		/// <summary>
		/// Multiplied by the physics c() value to give the per-frame Rotate angle of each active
		/// star part in Update.
		/// </summary>
		public const float RotationSpeed = 100f;

		public const float HeightRange = 5f;

		/// <summary>
		/// Scales the MathUtil.g term that Update adds to each active star part's stored agM
		/// coordinate.
		/// </summary>
		public const float BobAmplitude = 0.2f;

		/// <summary>
		/// Id given to the next ScoreEntry in AddPositionEvent; it grows by one per event and
		/// Initialize sets it back to zero.
		/// </summary>
		protected int EventCounter;

		protected GameObject StartObject;

		/// <summary>
		/// Counts down from 0.5 while the runner stays crashed. At zero or below, Update
		/// repositions the camera and clears IsCrashed.
		/// </summary>
		protected float ResetTimer;

		/// <summary>
		/// Incremented in Update on the first frame of each crash, not by lap logic; GetLapCount
		/// returns it.
		/// </summary>
		protected int LapCounter;

		/// <summary>
		/// Sum of DistanceToNext for the gates banked so far by AddGateDistance; GetTotalDistance
		/// adds the progress towards the next gate.
		/// </summary>
		protected float DistanceTravelled;

		protected GameObject ExtraItemsRoot;

		protected float FinishValue;

		protected GameObject GatesRoot;

		/// <summary>
		/// Gates in name order, built by BuildGates. CheckGates treats index 0 as the start gate
		/// and the last index as the finish gate.
		/// </summary>
		protected GameModeBase.Gate[] Gates;

		/// <summary>
		/// Gate centres and single-child waypoints in the same name order, forming a closed loop in
		/// which the last point links back to the first.
		/// </summary>
		protected GameModeBase.TrackPoint[] TrackPoints;

		protected bool Failed;

		protected bool Completed;

		protected float ElapsedBonus;

		protected GameObject InteractivesRoot;

		protected bool IsFocused;

		/// <summary>
		/// Index of the last gate crossed correctly; PositionCamera and AdvanceGate also move it.
		/// CheckGates uses CurrentGate + 1 to decide which crossing counts as a miss.
		/// </summary>
		protected int CurrentGate;

		protected GameObject ObstaclesRoot;

		protected bool EventPending;

		protected RunnerBase RaceState;

		protected int Score;

		protected GameModeBase.StarPart[] StarStates;

		protected float ElapsedTime;

		protected TrackSetup Track;

		/// <summary>
		/// Value of RaceState.IsCrashed on the previous Update, so the first frame of a crash can
		/// be told apart from later frames of the same crash.
		/// </summary>
		protected bool WasActive;

		private bool paused;

		/// <summary>
		/// Counts star parts collected by UpdateStars.
		/// </summary>
		private int gatesPassed;

		/// <summary>
		/// Events raised during the run: a ScoreEntry from AddPositionEvent, a FlagHolder at each
		/// crash onset, and a Placeholder from some subclasses on a miss while not paused.
		/// </summary>
		public List<ParamsBase> Events = new List<ParamsBase>();

		protected GameModeBase()
		{
		}

		public abstract float GetDisplayValue();

		public abstract float GetTrackValue();

		public abstract GameModeBase.ModeKind GetScoreKind();

		public bool IsPaused()
		{
			return this.paused;
		}

		protected void SetPaused(bool value)
		{
			this.paused = value;
		}

		public int GetGatesPassed()
		{
			return this.gatesPassed;
		}

		protected void SetGatesPassed(int value)
		{
			this.gatesPassed = value;
		}

		/// <summary>
		/// Returns 0 before Initialize has stored a track, so callers need no null check.
		/// </summary>
		public int GetStarPartCount()
		{
			if (this.Track != null)
			{
				return this.Track.StarParts.Count;
			}
			return 0;
		}

		public bool IsEventPending()
		{
			return this.EventPending;
		}

		protected void SetEventPending(bool value)
		{
			this.EventPending = value;
		}

		/// <summary>
		/// Adds only the stored DistanceToNext of gateIndex. nextGate is not read, so a jump over
		/// several gates still adds one gate's span.
		/// </summary>
		protected virtual void AddGateDistance(int gateIndex, int nextGate)
		{
			global::Core.Logger.A(LogCat.GAMEPLAY, "added " + this.Gates[gateIndex].DistanceToNext + "m to distance");
			this.DistanceTravelled += this.Gates[gateIndex].DistanceToNext;
		}

		/// <summary>
		/// Collects star parts the runner comes close to, and stops star handling once all are
		/// gone. A part counts as collected when the b() value of its offset from CurrentPosition
		/// is below 1. The scene object is hidden only while focused, but the stored Active flag
		/// and the gatesPassed counter change either way.
		/// </summary>
		protected virtual void UpdateStars()
		{
			if (this.StarStates == null || this.IsPaused())
			{
				return;
			}
			// Counts parts collected earlier and parts collected in this pass together, so the
			// all-collected check below sees the full set.
			int collected = 0;
			for (int i = 0; i < this.StarStates.Length; i++)
			{
				if (!this.StarStates[i].Active)
				{
					collected++;
					continue;
				}
				if ((this.StarStates[i].Position - this.RaceState.CurrentPosition()).b() < 1f)
				{
					if (this.IsFocused)
					{
						this.Track.StarParts[i].SetActive(false);
					}
					this.SetGatesPassed(this.GetGatesPassed() + 1);
					this.StarStates[i].Active = false;
					collected++;
				}
			}
			// Once every part is collected, the paused flag makes later calls return at once; only
			// Initialize clears it again.
			if (collected == this.StarStates.Length)
			{
				this.SetPaused(true);
			}
		}

		/// <summary>
		/// Tests every gate not yet passed for a crossing between previous and current, and returns
		/// one GateResult for the frame. A crossing needs MathUtil.G to differ for the Normal.a
		/// values of the two positions measured from the gate centre. It is accepted when the
		/// squared agl/agm distance is below HalfWidthSq, the agM difference lies between -1 and 5,
		/// and Normal.a of the movement is positive. Gates are visited in index order and each hit
		/// overwrites result, so the highest-index event of the frame wins.
		/// </summary>
		protected virtual GameModeBase.GateResult CheckGates(Vector3D previous, Vector3D current)
		{
			GameModeBase.GateResult result = GameModeBase.GateResult.None;
			for (int i = 0; i < this.Gates.Length; i++)
			{
				GameModeBase.Gate gate = this.Gates[i];
				if (gate.Passed)
				{
					continue;
				}
				float dx = current.agl - gate.Center.agl;
				float dz = current.agm - gate.Center.agm;
				float distanceSq = dx * dx + dz * dz;
				float heightDiff = current.agM - gate.Center.agM;
				// Quick rejection: gates whose squared agl/agm distance is at least HalfWidthSq +
				// 25 are skipped before the crossing test and the debug drawing.
				if (distanceSq >= gate.HalfWidthSq + 25f)
				{
					continue;
				}
				float sideNow = gate.Normal.a(current - gate.Center);
				float sideBefore = gate.Normal.a(previous - gate.Center);
				Vector3D lowLeft = new Vector3D(gate.Left.agl, gate.Center.agM - 1f, gate.Left.agm);
				Vector3D lowRight = new Vector3D(gate.Right.agl, gate.Center.agM - 1f, gate.Right.agm);
				Vector3D highLeft = new Vector3D(gate.Left.agl, gate.Center.agM + 5f, gate.Left.agm);
				Vector3D highRight = new Vector3D(gate.Right.agl, gate.Center.agM + 5f, gate.Right.agm);
				// Outlines the gate opening in the Unity scene view, from 1 below to 5 above the
				// centre's agM value, which matches the heightDiff limits of the acceptance test.
				Debug.DrawLine(lowLeft.A(), lowRight.A(), Color.green);
				Debug.DrawLine(highLeft.A(), highRight.A(), Color.green);
				Debug.DrawLine(lowLeft.A(), highLeft.A(), Color.green);
				Debug.DrawLine(lowRight.A(), highRight.A(), Color.green);
				if (MathUtil.G(sideNow) == MathUtil.G(sideBefore))
				{
					continue;
				}
				float direction = gate.Normal.a(current - previous);
				if (distanceSq < gate.HalfWidthSq && heightDiff > -1f && heightDiff < 5f && direction > 0f)
				{
					// CurrentGate moves inside the loop, so a later gate in the same pass is
					// judged for Missed against the updated index.
					this.CurrentGate = i;
					this.SetGateOpen(i, true);
					bool allPassed = true;
					bool anyPassed = false;
					// Only the start and finish gates look at the interior gates 1 to Length - 2.
					// With two gates that loop is empty, so allPassed stays true and anyPassed
					// false, and crossing gate 0 gives LapCompleted rather than Started.
					if (i == 0 || i == this.Gates.Length - 1)
					{
						for (int j = 1; j < this.Gates.Length - 1; j++)
						{
							allPassed &= this.Gates[j].Passed;
							anyPassed |= this.Gates[j].Passed;
						}
					}
					// Gate 0 is checked before the finish test, so with a single gate every
					// crossing is handled as the start gate.
					if (i == 0)
					{
						if (allPassed)
						{
							result = GameModeBase.GateResult.LapCompleted;
						}
						else if (!anyPassed)
						{
							result = GameModeBase.GateResult.Started;
						}
						else
						{
							result = GameModeBase.GateResult.LapIncomplete;
						}
					}
					else if (i == this.Gates.Length - 1)
					{
						result = allPassed ? GameModeBase.GateResult.Finished : GameModeBase.GateResult.FinishedIncomplete;
						// Marks the start gate not passed again so it can be crossed for the next
						// lap.
						this.SetGateOpen(0, false);
					}
					else
					{
						result = GameModeBase.GateResult.Passed;
					}
				}
				else
				{
					global::Core.Logger.A(LogCat.GAMEPLAY, "missed gate " + i + ", heightdiff = " + heightDiff + ", dist = " + distanceSq + ", dir = " + direction);
					// A miss is reported only for the gate right after CurrentGate while the
					// movement value is positive; misses of other gates are only logged.
					if (direction > 0f && i == this.CurrentGate + 1)
					{
						result = GameModeBase.GateResult.Missed;
					}
				}
			}
			if (result != GameModeBase.GateResult.None)
			{
				global::Core.Logger.A(LogCat.GAMEPLAY, "CheckGates: " + result);
			}
			return result;
		}

		/// <summary>
		/// Returns how far along the step from previous to current the finish gate was crossed, as
		/// -sideNow / (sideBefore - sideNow). It returns 0 when the gate was not crossed with a
		/// positive movement value. Example: sideBefore = -3 and sideNow = 1 give -1 / (-3 - 1) =
		/// 0.25. Callers add this fraction times c() to ElapsedTime and subtract one c().
		/// </summary>
		protected float InterpolateFinish(Vector3D previous, Vector3D current)
		{
			GameModeBase.Gate finish = this.Gates[this.Gates.Length - 1];
			float sideNow = finish.Normal.a(current - finish.Center);
			float sideBefore = finish.Normal.a(previous - finish.Center);
			if (MathUtil.G(sideNow) == MathUtil.G(sideBefore) || finish.Normal.a(current - previous) <= 0f)
			{
				return 0f;
			}
			float fraction = -sideNow / (sideBefore - sideNow);
			// A result outside 0 to 1 is logged and replaced by 0, so the caller's adjustment
			// stays within one c() step.
			if (fraction < 0f || fraction > 1f)
			{
				global::Core.Logger.a(LogCat.GAMEPLAY, "finishgateinterpolation error", null);
				fraction = 0f;
			}
			return fraction;
		}

		/// <summary>
		/// Marks the run completed and records whether it failed; both flags stay set until
		/// Initialize.
		/// </summary>
		protected void EndRun(bool failed)
		{
			this.Completed = true;
			this.Failed = failed;
		}

		public int GetLapCount()
		{
			return this.LapCounter;
		}

		/// <summary>
		/// Adds the interpolated progress from CurrentGate towards the next gate to the distance
		/// banked so far. After the last gate, the next gate wraps to gate 0.
		/// </summary>
		public virtual float GetTotalDistance()
		{
			return this.DistanceTravelled + this.GetInterpolatedDistance(this.CurrentGate, this.CurrentGate + 1, this.RaceState.CurrentPosition());
		}

		/// <summary>
		/// Estimates how far along the track polyline position lies, measured from fromGate's track
		/// point. It scans each segment from fromGate's point up to toGate's point, wrapping past
		/// the last point, and keeps the two segments whose closest point has the smallest b()
		/// offset. Their along-track values are blended with weight secondDistance / (bestDistance
		/// + secondDistance). For example, best 1 and second 3 give 0.75 for the nearest segment
		/// and 0.25 for the other.
		/// </summary>
		protected virtual float GetInterpolatedDistance(int fromGate, int toGate, Vector3D position)
		{
			// Both indices wrap, so CurrentGate + 1 on the last gate means gate 0.
			fromGate %= this.Gates.Length;
			toGate %= this.Gates.Length;
			int startPoint = this.Gates[fromGate].TrackPointIndex;
			int endPoint = this.Gates[toGate].TrackPointIndex;
			// The scanned segments replace the initial 1000 distances. If fromGate and toGate
			// share a track point the loop never runs, both along values stay 0 and the result is
			// 0.
			float bestDistance = 1000f;
			float bestFraction = 0f;
			int bestPoint = startPoint;
			float secondDistance = 1000f;
			float secondFraction = 0f;
			int secondPoint = startPoint;
			Point2 flatPosition = new Point2(position.agl, position.agm);
			int index = startPoint;
			while (index != endPoint)
			{
				int next = (index + 1) % this.TrackPoints.Length;
				Point2 segmentStart = new Point2(this.TrackPoints[index].Position.agl, this.TrackPoints[index].Position.agm);
				Point2 segmentEnd = new Point2(this.TrackPoints[next].Position.agl, this.TrackPoints[next].Position.agm);
				float fraction;
				Point2 closest = this.ClosestPointOnSegment(segmentStart, segmentEnd, flatPosition, out fraction);
				float distance = (closest - flatPosition).b();
				if (distance < bestDistance)
				{
					secondDistance = bestDistance;
					secondFraction = bestFraction;
					secondPoint = bestPoint;
					bestDistance = distance;
					bestFraction = fraction;
					bestPoint = index;
				}
				else if (distance < secondDistance)
				{
					secondDistance = distance;
					secondFraction = fraction;
					secondPoint = index;
				}
				index = next;
			}
			// Along value is the track distance from the start point to the segment's first point,
			// plus the segment length scaled by the fraction. Example: 40 - 10 + 20 * 0.5 = 40.
			float bestAlong = this.TrackPoints[bestPoint].DistanceFromStart - this.TrackPoints[startPoint].DistanceFromStart + this.TrackPoints[bestPoint].SegmentLength * bestFraction;
			float secondAlong = this.TrackPoints[secondPoint].DistanceFromStart - this.TrackPoints[startPoint].DistanceFromStart + this.TrackPoints[secondPoint].SegmentLength * secondFraction;
			float weight = secondDistance / (bestDistance + secondDistance);
			return bestAlong * weight + secondAlong * (1f - weight);
		}

		/// <summary>
		/// Projects point onto the segment from start to end using the agF and agf components, and
		/// returns the nearest point with its fraction along the segment. Example with (agF, agf)
		/// pairs: start (0,0), end (10,0) and point (4,3) give (4*10 + 3*0) / (10*10 + 0*0) = 0.4,
		/// which returns start + 0.4 * segment = (4,0).
		/// </summary>
		protected Point2 ClosestPointOnSegment(Point2 start, Point2 end, Point2 point, out float fraction)
		{
			Point2 toPoint = point - start;
			Point2 segment = end - start;
			fraction = (toPoint.agF * segment.agF + toPoint.agf * segment.agf) / (segment.agF * segment.agF + segment.agf * segment.agf);
			fraction = MathUtil.A(fraction, 0f, 1f);
			// The ends are returned directly once fraction reaches 0 or 1; for example, a raw
			// value of 1.3 yields end.
			if (fraction <= 0f)
			{
				return start;
			}
			if (fraction >= 1f)
			{
				return end;
			}
			return start + fraction * segment;
		}

		public virtual int GetCurrentLap()
		{
			return 0;
		}

		public virtual int GetTotalLaps()
		{
			return 0;
		}

		public virtual float GetElapsedTime()
		{
			return this.ElapsedTime;
		}

		/// <summary>
		/// Scales Velocity by 3.6, so 10 becomes 36.
		/// </summary>
		public float GetSpeedKmh()
		{
			return this.RaceState.Velocity * 3.6f;
		}

		public virtual bool IsFailed()
		{
			return this.Failed;
		}

		public virtual bool IsCompleted()
		{
			return this.Completed;
		}

		/// <summary>
		/// Resets every per-run field, stores runner and track, then builds gates and star state.
		/// Returns false if the track has no gate root or BuildGates yields no gates. RaceState
		/// must be set before BuildGates, because gate centres are found through
		/// RaceState.GetPhysics(). Star part positions are captured from the scene here, and later
		/// used to reset and animate the parts.
		/// </summary>
		public virtual bool Initialize(RunnerBase runner, TrackSetup track)
		{
			this.Completed = false;
			this.Failed = false;
			this.Score = 0;
			this.ElapsedTime = 0f;
			this.FinishValue = 0f;
			this.ElapsedBonus = 0f;
			this.CurrentGate = 0;
			this.DistanceTravelled = 0f;
			this.LapCounter = 0;
			this.WasActive = false;
			this.SetPaused(false);
			this.SetGatesPassed(0);
			this.EventPending = false;
			this.EventCounter = 0;
			this.RaceState = runner;
			this.Track = track;
			this.ObstaclesRoot = track.Obstacles;
			this.GatesRoot = track.Gates;
			this.ExtraItemsRoot = track.ExtraItems;
			this.InteractivesRoot = track.Interactives;
			this.RaceState.IsGrounded = false;
			if (track.Gates == null)
			{
				global::Core.Logger.a(LogCat.GAMEPLAY, "ERROR: no gates in tracksetup", null);
				return false;
			}
			this.BuildGates(track.Gates);
			if (this.Gates == null || this.Gates.Length == 0)
			{
				global::Core.Logger.a(LogCat.GAMEPLAY, "ERROR, no gates preset for this game mode", null);
				return false;
			}
			// One StarPart per Track.StarParts entry in the same order, so index i links stored
			// state to its scene object throughout the class.
			this.StarStates = new GameModeBase.StarPart[this.Track.StarParts.Count];
			for (int i = 0; i < this.StarStates.Length; i++)
			{
				this.StarStates[i].Position = new Vector3D(this.Track.StarParts[i].transform.position);
				this.StarStates[i].Active = true;
			}
			// ResetStarParts touches the scene only while focused; CloseAllGates marks every gate
			// not passed.
			this.ResetStarParts();
			this.CloseAllGates();
			return true;
		}

		/// <summary>
		/// Closes all gates and, only while focused, restores the star parts. Timers, score,
		/// distance and the paused flag are left as they are.
		/// </summary>
		public virtual void Restart()
		{
			this.CloseAllGates();
			this.ResetStarParts();
		}

		/// <summary>
		/// Takes one queued jump from the runner when it is a BikeController and adds points. It
		/// adds count times a per-state value (Lean 50, LeanBack 80, Wheelie 150, WheelieBack 120,
		/// Stoppie 110, StoppieBack 140, Jump 180), plus a quality bonus of 10 below 0.4, 100 below
		/// 0.8 and 300 otherwise. Example: a Wheelie with count 2 and quality 0.5 adds 300 + 100 =
		/// 400.
		/// </summary>
		protected virtual void AddTrickScore()
		{
			BikeController bike = this.RaceState as BikeController;
			if (bike == null)
			{
				return;
			}
			BikeController.JumpState state;
			float quality;
			int count;
			bike.TryDequeueJump(out state, out quality, out count);
			// A default state or Flipping scores nothing, not even the quality bonus.
			if (state == default(BikeController.JumpState) || state == BikeController.JumpState.Flipping)
			{
				return;
			}
			int points = 0;
			switch (state)
			{
				case BikeController.JumpState.Lean:
					points += count * 50;
					break;
				case BikeController.JumpState.LeanBack:
					points += count * 80;
					break;
				case BikeController.JumpState.Wheelie:
					points += count * 150;
					break;
				case BikeController.JumpState.WheelieBack:
					points += count * 120;
					break;
				case BikeController.JumpState.Stoppie:
					points += count * 110;
					break;
				case BikeController.JumpState.StoppieBack:
					points += count * 140;
					break;
				case BikeController.JumpState.Jump:
					points += count * 180;
					break;
			}
			if (quality < 0.4f)
			{
				points += 10;
			}
			else if (quality < 0.8f)
			{
				points += 100;
			}
			else
			{
				points += 300;
			}
			this.Score += points;
		}

		/// <summary>
		/// Records a ScoreEntry with value and extra scaled by 1000 and truncated to int (12.5
		/// becomes 12500), and flags an event for this frame. The id is the counter before it is
		/// incremented, so the first event gets 0.
		/// </summary>
		public void AddPositionEvent(float value, float extra)
		{
			this.EventPending = true;
			this.Events.Add(new ScoreEntry(this.EventCounter++, (int)(value * 1000f), (int)(extra * 1000f), false));
		}

		protected virtual void CloseAllGates()
		{
			for (int i = 0; i < this.Gates.Length; i++)
			{
				this.SetGateOpen(i, false);
			}
		}

		/// <summary>
		/// Moves each star part back to its captured position, shows it and marks it active. While
		/// not focused nothing changes, including the stored Active flags.
		/// </summary>
		protected virtual void ResetStarParts()
		{
			if (!this.IsFocused)
			{
				return;
			}
			for (int i = 0; i < this.StarStates.Length; i++)
			{
				this.Track.StarParts[i].transform.position = this.StarStates[i].Position.A();
				this.Track.StarParts[i].SetActive(true);
				this.StarStates[i].Active = true;
			}
		}

		/// <summary>
		/// Returns whether focus changed. On gaining focus, gate renderers and star part visibility
		/// are rebuilt from the stored Passed and Active flags, because those flags were updated
		/// without touching the scene while unfocused.
		/// </summary>
		public virtual bool SetFocused(bool focused)
		{
			bool changed = focused != this.IsFocused;
			this.IsFocused = focused;
			if (changed && this.IsFocused && this.Gates != null && this.StarStates != null)
			{
				for (int i = 0; i < this.Gates.Length; i++)
				{
					this.SetGateOpen(i, this.Gates[i].Passed);
				}
				for (int i = 0; i < this.StarStates.Length; i++)
				{
					this.Track.StarParts[i].SetActive(this.StarStates[i].Active);
				}
			}
			return changed;
		}

		/// <summary>
		/// Shows one of two alternative visuals and hides the other. If first has its own Renderer,
		/// both top-level renderers are toggled. Otherwise the child renderers of both are paired
		/// by index, so the two hierarchies need the same number of renderers in matching order.
		/// </summary>
		private void SwapRenderers(Transform first, Transform second, bool showSecond)
		{
			Renderer firstRenderer = first.renderer;
			Renderer secondRenderer = second.renderer;
			if (firstRenderer != null)
			{
				firstRenderer.enabled = !showSecond;
				secondRenderer.enabled = showSecond;
				return;
			}
			Renderer[] firstRenderers = first.GetComponentsInChildren<Renderer>();
			Renderer[] secondRenderers = second.GetComponentsInChildren<Renderer>();
			global::Core.Logger.A(firstRenderers != null && secondRenderers != null && firstRenderers.Length == secondRenderers.Length);
			for (int i = 0; i < firstRenderers.Length; i++)
			{
				firstRenderers[i].enabled = !showSecond;
				secondRenderers[i].enabled = showSecond;
			}
		}

		/// <summary>
		/// Passed is always stored, but the marker and posts change only while focused. The marker
		/// and left post show child 1 when open; the right post shows child 1 when not open.
		/// </summary>
		protected void SetGateOpen(int index, bool open)
		{
			this.Gates[index].Passed = open;
			if (!this.IsFocused)
			{
				return;
			}
			if (this.Gates[index].Marker != null)
			{
				this.SwapRenderers(this.Gates[index].Marker.transform.GetChild(0), this.Gates[index].Marker.transform.GetChild(1), open);
			}
			if (this.Gates[index].HasPosts)
			{
				this.SwapRenderers(this.Gates[index].LeftPost.transform.GetChild(0), this.Gates[index].LeftPost.transform.GetChild(1), open);
				this.SwapRenderers(this.Gates[index].RightPost.transform.GetChild(0), this.Gates[index].RightPost.transform.GetChild(1), !open);
			}
		}

		/// <summary>
		/// Turns the children of root into gates and waypoints in name order. A child with 2 or 3
		/// sub-objects becomes a gate between its two post objects, with its own track point at the
		/// gate centre. A child with 1 sub-object becomes a waypoint at that sub-object's position,
		/// and other children are ignored. Afterwards it fills segment lengths, running distances
		/// and each gate's DistanceToNext, then orients each Normal along the track point order.
		/// </summary>
		protected virtual void BuildGates(GameObject root)
		{
			List<GameModeBase.Gate> gates = new List<GameModeBase.Gate>();
			List<GameModeBase.TrackPoint> points = new List<GameModeBase.TrackPoint>();
			int[] order = new int[root.transform.childCount];
			for (int i = 0; i < order.Length; i++)
			{
				order[i] = i;
			}
			// Exchange sort of child indices by name with CompareTo, so gate order depends on
			// naming; children named B, A, C are visited as A, B, C.
			for (int i = 0; i < order.Length; i++)
			{
				for (int j = i + 1; j < order.Length; j++)
				{
					if (root.transform.GetChild(order[i]).name.CompareTo(root.transform.GetChild(order[j]).name) > 0)
					{
						int swap = order[i];
						order[i] = order[j];
						order[j] = swap;
					}
				}
			}
			for (int i = 0; i < root.transform.childCount; i++)
			{
				Transform child = root.transform.GetChild(order[i]);
				int leftIndex = 0;
				int rightIndex = 1;
				int markerIndex = -1;
				// With three sub-objects, the two with equal names are the posts and the third is
				// the marker. When neither adjacent pair matches, 0 and 2 are taken as the posts.
				// A marker without exactly two children is dropped.
				if (child.childCount == 3)
				{
					if (child.GetChild(0).name.Equals(child.GetChild(1).name))
					{
						leftIndex = 0;
						rightIndex = 1;
						markerIndex = 2;
					}
					else if (child.GetChild(1).name.Equals(child.GetChild(2).name))
					{
						leftIndex = 1;
						rightIndex = 2;
						markerIndex = 0;
					}
					else
					{
						leftIndex = 0;
						rightIndex = 2;
						markerIndex = 1;
					}
					if (child.GetChild(markerIndex).childCount != 2)
					{
						markerIndex = -1;
					}
				}
				if (child.childCount == 2 || child.childCount == 3)
				{
					GameModeBase.Gate gate = new GameModeBase.Gate();
					gate.Left = new Vector3D(child.GetChild(leftIndex).position);
					gate.Right = new Vector3D(child.GetChild(rightIndex).position);
					// The centre starts as the midpoint of the posts. HalfWidthSq is taken from
					// the post-to-centre offset before the physics hit below may move the centre.
					gate.Center = (gate.Left + gate.Right) * 0.5f;
					gate.HalfWidthSq = (gate.Left - gate.Center).b();
					global::Physics.RayHit hit;
					// Queries RaceState physics between the centre offset by 2 * agR and by 2 *
					// agn. On a hit the centre becomes the hit's aUs; otherwise the midpoint stays
					// and the gate is logged.
					if (this.RaceState.GetPhysics().A(out hit, gate.Center + Vector3D.agR * 2f, gate.Center + Vector3D.agn * 2f, true))
					{
						gate.Center = hit.aUs;
					}
					else
					{
						global::Core.Logger.a(LogCat.GAMEPLAY, "gate raycast missed for gate " + child.name, null);
					}
					Vector3D across = gate.Left - gate.Right;
					across.B();
					gate.Normal = across.A(Vector3D.agR);
					gate.Normal.B();
					gate.Passed = false;
					gate.HasPosts = false;
					gate.Name = root.transform.GetChild(order[i]).name;
					if (markerIndex > -1)
					{
						gate.Marker = child.GetChild(markerIndex).gameObject;
						// The marker starts with child 0 shown, even while unfocused.
						this.SwapRenderers(gate.Marker.transform.GetChild(0), gate.Marker.transform.GetChild(1), false);
					}
					// Posts are swappable only when both post objects have exactly two children.
					if (child.GetChild(leftIndex).childCount == 2 && child.GetChild(rightIndex).childCount == 2)
					{
						gate.LeftPost = child.GetChild(leftIndex).gameObject;
						gate.RightPost = child.GetChild(rightIndex).gameObject;
						gate.HasPosts = true;
					}
					GameModeBase.TrackPoint point = new GameModeBase.TrackPoint();
					point.Position = gate.Center;
					point.GateIndex = gates.Count;
					point.Name = gate.Name;
					gate.TrackPointIndex = points.Count;
					points.Add(point);
					gates.Add(gate);
				}
				if (child.childCount == 1)
				{
					GameModeBase.TrackPoint waypoint = new GameModeBase.TrackPoint();
					waypoint.Position = new Vector3D(child.GetChild(0).position);
					waypoint.GateIndex = -1;
					waypoint.Name = child.name;
					points.Add(waypoint);
				}
			}
			this.Gates = gates.ToArray();
			this.TrackPoints = points.ToArray();
			// Each SegmentLength runs to the next point, with the last one wrapping back to point
			// 0, and DistanceFromStart is the running sum. Segment lengths 10, 20 and 30 give
			// DistanceFromStart values of 0, 10 and 30.
			for (int i = 0; i < this.TrackPoints.Length; i++)
			{
				int next = (i + 1) % this.TrackPoints.Length;
				this.TrackPoints[i].SegmentLength = (this.TrackPoints[i].Position - this.TrackPoints[next].Position).C();
				this.TrackPoints[i].DistanceFromStart = i > 0 ? this.TrackPoints[i - 1].DistanceFromStart + this.TrackPoints[i - 1].SegmentLength : 0f;
			}
			// Sums the segments from each gate's point up to the next gate's point, wrapping after
			// the last gate. With a single gate both points are the same, so DistanceToNext is 0.
			for (int i = 0; i < this.Gates.Length; i++)
			{
				int nextGate = (i + 1) % this.Gates.Length;
				int pointIndex = this.Gates[i].TrackPointIndex;
				int endPoint = this.Gates[nextGate].TrackPointIndex;
				float length = 0f;
				while (pointIndex != endPoint)
				{
					length += this.TrackPoints[pointIndex].SegmentLength;
					pointIndex = (pointIndex + 1) % this.TrackPoints.Length;
				}
				this.Gates[i].DistanceToNext = length;
			}
			// Flips a gate normal when Normal.a of the offset back to the preceding track point is
			// positive, so positive movement values in CheckGates follow the point order. A gate
			// at point 0 has no preceding point; gate 0 is checked against its following point
			// below.
			for (int i = 1; i < this.TrackPoints.Length; i++)
			{
				int gateIndex = this.TrackPoints[i].GateIndex;
				if (gateIndex > -1 && this.Gates[gateIndex].Normal.a(this.TrackPoints[i - 1].Position - this.TrackPoints[i].Position) > 0f)
				{
					this.Gates[gateIndex].Normal = -this.Gates[gateIndex].Normal;
				}
			}
			if (this.Gates.Length > 1)
			{
				GameModeBase.Gate first = this.Gates[0];
				// Gate is a struct, so first is a copy and must be written back after the flip,
				// whereas the loop above flips array elements in place.
				Vector3D nextPosition = this.TrackPoints[this.Gates[0].TrackPointIndex + 1].Position;
				if (first.Normal.a(first.Center - nextPosition) > 0f)
				{
					first.Normal = -first.Normal;
					this.Gates[0] = first;
				}
			}
		}

		/// <summary>
		/// Sets CurrentGate and passes the runner, through CanAccept, a CameraPose built from the
		/// gate's Normal and agR at the gate centre. An out-of-range index returns without change.
		/// WasActive is cleared, so a crash still in progress is treated as new on the next Update.
		/// </summary>
		protected virtual void PositionCamera(int gateIndex)
		{
			if (this.Gates == null || this.Gates.Length <= gateIndex)
			{
				return;
			}
			this.WasActive = false;
			this.CurrentGate = gateIndex;
			GameModeBase.Gate gate = this.Gates[gateIndex];
			Vector3D center = gate.Center;
			Vector3D normal = gate.Normal;
			Vector3D side = Vector3D.A(Vector3D.agR, normal);
			FrameBasis basis = new FrameBasis(side, Vector3D.agR, normal, false);
			CameraPose pose = CameraPose.A(basis);
			this.RaceState.CanAccept(pose, center);
		}

		protected virtual void RefreshCamera()
		{
			if (this.Gates == null || this.Gates.Length <= this.CurrentGate)
			{
				return;
			}
			this.PositionCamera(this.CurrentGate);
		}

		/// <summary>
		/// Steps to the next gate, wrapping from the last gate to 0, and repositions the camera
		/// there.
		/// </summary>
		public virtual void AdvanceGate()
		{
			if (this.Gates == null || this.Gates.Length <= this.CurrentGate)
			{
				return;
			}
			this.CurrentGate++;
			if (this.Gates.Length == this.CurrentGate)
			{
				this.CurrentGate = 0;
			}
			this.PositionCamera(this.CurrentGate);
		}

		public virtual void FocusFirstGate()
		{
			this.PositionCamera(0);
		}

		/// <summary>
		/// Per-frame base work that every overriding subclass here calls first: it clears
		/// EventPending, updates stars, animates active star parts while focused, and runs crash
		/// recovery. On the first crashed frame it sets the timer to 0.5, increments LapCounter and
		/// adds a FlagHolder event. On later crashed frames it counts the timer down by c(); at
		/// zero it repositions the camera at CurrentGate and clears IsCrashed.
		/// </summary>
		public virtual void Update()
		{
			// EventPending therefore reports only events added after this point in the same frame.
			this.EventPending = false;
			this.UpdateStars();
			if (this.IsFocused)
			{
				for (int i = 0; i < this.StarStates.Length; i++)
				{
					if (this.StarStates[i].Active)
					{
						this.Track.StarParts[i].transform.Rotate(0f, this.RaceState.GetPhysics().c() * RotationSpeed, 0f);
						// Position is recomputed from the stored position each frame, so the bob
						// offset never accumulates.
						this.Track.StarParts[i].transform.position = new Vector3(this.StarStates[i].Position.agl, this.StarStates[i].Position.agM + MathUtil.g(this.RaceState.GetPhysics().C() * 5f) * BobAmplitude, this.StarStates[i].Position.agm);
					}
				}
			}
			if (this.RaceState.IsCrashed)
			{
				if (!this.WasActive)
				{
					this.ResetTimer = 0.5f;
					this.LapCounter++;
					this.Events.Add(new FlagHolder(this.RaceState.IsPaused));
				}
				else
				{
					this.ResetTimer -= this.RaceState.GetPhysics().c();
					if (this.ResetTimer <= 0f)
					{
						this.RefreshCamera();
						this.RaceState.IsCrashed = false;
					}
				}
			}
			this.WasActive = this.RaceState.IsCrashed;
		}

		/// <summary>
		/// Outcome of one CheckGates call; subclasses switch on it.
		/// </summary>
		public enum GateResult
		{
			None = 0,
			Missed = 1,
			Started = 2,
			FinishedIncomplete = 3,
			Finished = 4,
			LapCompleted = 5,
			LapIncomplete = 6,
			Reserved = 7,
			Passed = 8
		}

		public enum ModeKind
		{
			Score = 0,
			Time = 1
		}

		/// <summary>
		/// One node of the track loop. GateIndex is the gate's index for gate centres and -1 for
		/// waypoints.
		/// </summary>
		public struct TrackPoint
		{
			public Vector3D Position;

			public int GateIndex;

			public float SegmentLength;

			public float DistanceFromStart;

			public string Name;
		}

		public enum Tier
		{
			Bronze = 0,
			Silver = 1,
			Gold = 2
		}

		/// <summary>
		/// Per-gate geometry and state built by BuildGates. SetGateOpen and CheckGates read and
		/// write Passed, and TrackPointIndex links the gate to its node in TrackPoints.
		/// </summary>
		public struct Gate
		{
			public Vector3D Center;

			public Vector3D Right;

			public bool HasPosts;

			public GameObject LeftPost;

			public GameObject Marker;

			public string Name;

			public Vector3D Normal;

			public bool Passed;

			public float HalfWidthSq;

			public GameObject RightPost;

			public Vector3D Left;

			/// <summary>
			/// Track length from this gate's point to the next gate's point, added by
			/// AddGateDistance.
			/// </summary>
			public float DistanceToNext;

			public int TrackPointIndex;
		}

		public struct StarPart
		{
			public bool Active;

			public Vector3D Position;
		}
	}
}
