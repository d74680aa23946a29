/*
 * Runs a point-to-point time trial from the first gate to the last. Each Update advances the clock
 * by c(), rejects crossings that jump past a gate, banks distance for accepted gates and ends the
 * run at the finish gate, failing it if interior gates were missed. The finish time is
 * interpolated within the frame and reported through AddPositionEvent.
 */
using App.Achievements;


using UnityEngine;

namespace App.Hud
{
	public class SprintGameMode : GameModeBase
	{
		public SprintGameMode()
		{
		}

		public override float GetDisplayValue()
		{
			return this.FinishValue;
		}

		public override float GetTrackValue()
		{
			return this.ElapsedTime + this.RaceState.Session.Interpolation * this.RaceState.GetPhysics().c();
		}

		public override GameModeBase.ModeKind GetScoreKind()
		{
			return GameModeBase.ModeKind.Time;
		}

		public override bool Initialize(RunnerBase runner, TrackSetup track)
		{
			bool flag = base.Initialize(runner, track);
			this.RaceState.IsGrounded = false;
			// At least two gates are needed so that start and finish differ. With exactly two, the
			// start crossing comes back as LapCompleted, which falls to the default case here.
			if (this.Gates == null || this.Gates.Length < 2)
			{
				global::Core.Logger.a(LogCat.GAMEPLAY, "ERROR, a minimum amount of 2 gates is needed for this game type", null);
				return false;
			}
			// Excludes the closing segment back to point 0, so segments 10, 20 and 30 give 30.
			float single = this.TrackPoints[this.TrackPoints.Length - 1].DistanceFromStart;
			global::Core.Logger.A(LogCat.GAMEPLAY, string.Concat("total track length = ", single, "m"));
			return flag;
		}

		public override void Update()
		{
			base.Update();
			this.ElapsedTime += this.RaceState.GetPhysics().c();
			int num = this.CurrentGate;
			GameModeBase.GateResult result = this.CheckGates(this.RaceState.CurrentRotation(), this.RaceState.CurrentPosition());
			if (result == GameModeBase.GateResult.Passed || result == GameModeBase.GateResult.FinishedIncomplete)
			{
				// Example: holding gate 1 and crossing gate 3 makes CurrentGate 3, which is above
				// 2, so gates 2 and 3 are closed and the camera goes back to gate 1.
				if (this.CurrentGate > num + 1)
				{
					global::Core.Logger.A(LogCat.GAMEPLAY, "skipped a gate, reset");
					this.SetGateOpen(this.CurrentGate - 1, false);
					this.SetGateOpen(this.CurrentGate, false);
					this.PositionCamera(num);
					result = GameModeBase.GateResult.None;
				}
			}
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
				case GameModeBase.GateResult.Passed:
				{
					break;
				}
				case GameModeBase.GateResult.Finished:
				{
					// ElapsedTime 30, fraction 0.5 and c() 0.02 give 30 + 0.01 - 0.02 = 29.99.
					this.FinishValue = this.ElapsedTime + this.InterpolateFinish(this.RaceState.CurrentRotation(), this.RaceState.CurrentPosition()) * this.RaceState.GetPhysics().c() - this.RaceState.GetPhysics().c();
					this.AddPositionEvent(this.FinishValue, 0f);
					this.EndRun(false);
					break;
				}
				case GameModeBase.GateResult.FinishedIncomplete:
				{
					this.FinishValue = this.ElapsedTime + this.InterpolateFinish(this.RaceState.CurrentRotation(), this.RaceState.CurrentPosition()) * this.RaceState.GetPhysics().c() - this.RaceState.GetPhysics().c();
					this.AddPositionEvent(this.FinishValue, 0f);
					this.EndRun(true);
					break;
				}
				default:
				{
					return;
				}
			}
		}
	}
}
