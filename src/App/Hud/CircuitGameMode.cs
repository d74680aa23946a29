/*
 * Runs a multi-lap time trial over a closed loop of gates. Each Update advances the clock by c(),
 * takes this frame's CheckGates result, undoes crossings that jump past a gate, banks distance for
 * accepted gates and counts laps at the start gate. The run ends on the lap where LapsDone reaches
 * TotalLaps. The finish time is interpolated within the frame, and the run fails if any lap was
 * incomplete.
 */
using App.Achievements;

using UnityEngine;

namespace App.Hud
{
	public class CircuitGameMode : GameModeBase
	{
		protected int LapsDone;

		/// <summary>
		/// Set once any lap ends with interior gates missing; the finish then ends the run as
		/// failed.
		/// </summary>
		protected bool Reversed;

		protected CircuitConfig TrackConfig;

		public int TotalLaps;

		public CircuitGameMode()
		{
			this.TotalLaps = 2;
		}

		public override float GetDisplayValue()
		{
			return this.FinishValue;
		}

		/// <summary>
		/// ElapsedTime plus Session.Interpolation times c(); for example, 10 + 0.5 * 0.02 = 10.01.
		/// </summary>
		public override float GetTrackValue()
		{
			return this.ElapsedTime + this.RaceState.Session.Interpolation * this.RaceState.GetPhysics().c();
		}

		public override GameModeBase.ModeKind GetScoreKind()
		{
			return GameModeBase.ModeKind.Time;
		}

		public override int GetCurrentLap()
		{
			return this.LapsDone;
		}

		public override int GetTotalLaps()
		{
			return this.TotalLaps;
		}

		public override bool Initialize(RunnerBase runner, TrackSetup track)
		{
			bool flag = base.Initialize(runner, track);
			this.RaceState.IsGrounded = false;
			if (this.Gates == null || this.Gates.Length < 1)
			{
				global::Core.Logger.a(LogCat.GAMEPLAY, "ERROR, a minimum amount of 1 gates is needed for this game type", null);
				return false;
			}
			this.TrackConfig = track.gameObject.GetComponent<CircuitConfig>();
			if (this.TrackConfig == null)
			{
				global::Core.Logger.A(LogCat.GAMEPLAY, "warning: no circuit track config script found! using default of 2 laps");
			}
			else
			{
				this.TotalLaps = this.TrackConfig.Laps;
			}
			// Full loop length, including the closing segment from the last point back to the
			// first; segments 10, 20 and 30 give 30 + 30 = 60.
			float single = this.TrackPoints[this.TrackPoints.Length - 1].DistanceFromStart + this.TrackPoints[this.TrackPoints.Length - 1].SegmentLength;
			global::Core.Logger.A(LogCat.GAMEPLAY, string.Concat("total track length = ", single, "m"));
			// Lap numbering starts at 1, so with TotalLaps 2 the second LapCompleted ends the run.
			this.LapsDone = 1;
			this.Reversed = false;
			return flag;
		}

		public override void Update()
		{
			base.Update();
			this.ElapsedTime += this.RaceState.GetPhysics().c();
			int num = this.CurrentGate;
			GameModeBase.GateResult result = this.CheckGates(this.RaceState.CurrentRotation(), this.RaceState.CurrentPosition());
			// A Passed or FinishedIncomplete result that moved CurrentGate more than one past the
			// gate held before this frame counts as a skip. Example: holding gate 2 and crossing
			// gate 4 closes gates 4 and 3, puts the camera back at gate 2 and drops the result.
			if (result == GameModeBase.GateResult.Passed || result == GameModeBase.GateResult.FinishedIncomplete)
			{
				if (this.CurrentGate > num + 1)
				{
					global::Core.Logger.A(LogCat.GAMEPLAY, "skipped a gate");
					this.SetGateOpen(this.CurrentGate, false);
					this.SetGateOpen(this.CurrentGate - 1, false);
					this.PositionCamera(num);
					result = GameModeBase.GateResult.None;
				}
			}
			else if (result == GameModeBase.GateResult.LapIncomplete && num < this.Gates.Length - 1)
			{
				global::Core.Logger.A(LogCat.GAMEPLAY, "skipped a gate");
				this.SetGateOpen(this.Gates.Length - 1, false);
				this.SetGateOpen(0, false);
				this.PositionCamera(num);
				result = GameModeBase.GateResult.None;
			}
			// Distance is banked for every accepted crossing except the start; AddGateDistance
			// adds the span after the gate held before this frame.
			if (result != GameModeBase.GateResult.Missed && result != GameModeBase.GateResult.None && result != GameModeBase.GateResult.Started)
			{
				this.AddGateDistance(num, this.CurrentGate);
			}
			switch (result)
			{
				case GameModeBase.GateResult.Missed:
				{
					if (!this.RaceState.IsPaused)
					{
						base.Events.Add(new Placeholder());
						break;
					}
					else
					{
						break;
					}
				}
				case GameModeBase.GateResult.Started:
				{
					break;
				}
				case GameModeBase.GateResult.Reserved:
				{
					break;
				}
				case GameModeBase.GateResult.Finished:
				case GameModeBase.GateResult.Passed:
				{
					break;
				}
				case GameModeBase.GateResult.LapCompleted:
				{
					if (this.LapsDone >= this.TotalLaps)
					{
						// Places the crossing within the frame: ElapsedTime 30, fraction 0.25 and
						// c() 0.02 give 30 + 0.005 - 0.02 = 29.985.
						this.FinishValue = this.ElapsedTime + this.InterpolateFinish(this.RaceState.CurrentRotation(), this.RaceState.CurrentPosition()) * this.RaceState.GetPhysics().c() - this.RaceState.GetPhysics().c();
						this.EndRun(this.Reversed);
						this.AddPositionEvent(this.FinishValue, 0f);
						break;
					}
					else
					{
						this.LapsDone++;
						// Closes all gates so the next lap must pass each one again.
						this.CloseAllGates();
						this.AddPositionEvent(this.GetTrackValue(), 0f);
						break;
					}
				}
				case GameModeBase.GateResult.LapIncomplete:
				{
					this.Reversed = true;
					if (this.LapsDone >= this.TotalLaps)
					{
						this.FinishValue = this.ElapsedTime + this.InterpolateFinish(this.RaceState.CurrentRotation(), this.RaceState.CurrentPosition()) * this.RaceState.GetPhysics().c() - this.RaceState.GetPhysics().c();
						this.EndRun(true);
						this.AddPositionEvent(this.FinishValue, 0f);
						break;
					}
					else
					{
						this.LapsDone++;
						this.CloseAllGates();
						this.AddPositionEvent(this.GetTrackValue(), 0f);
						break;
					}
				}
				default:
				{
					return;
				}
			}
		}
	}
}
