/*
 * Scores 100 per interior gate passed and ends the run at the finish gate, failing it when
 * interior gates were missed. Misses while the runner is not paused add a Placeholder event.
 */
using App.Achievements;

using UnityEngine;

namespace App.Hud
{
	public class PointsGameMode : GameModeBase
	{
		public PointsGameMode()
		{
		}

		public override float GetDisplayValue()
		{
			// Subtracts ten points per unit of FinishValue, truncated: Score 800 with FinishValue
			// 42.37 gives 800 - 423 = 377.
			return this.Score - (int)(this.FinishValue * 10f);
		}

		public override float GetTrackValue()
		{
			return this.Score;
		}

		public override GameModeBase.ModeKind GetScoreKind()
		{
			return GameModeBase.ModeKind.Score;
		}

		public override bool Initialize(RunnerBase runner, TrackSetup track)
		{
			bool flag = base.Initialize(runner, track);
			this.RaceState.IsGrounded = true;
			return flag;
		}

		public override void Update()
		{
			base.Update();
			this.ElapsedTime += this.RaceState.GetPhysics().c();
			switch (this.CheckGates(this.RaceState.CurrentRotation(), this.RaceState.CurrentPosition()))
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
					this.Score += 100;
					break;
				}
				case GameModeBase.GateResult.Finished:
				{
					// FinishValue is the physics C() value at the moment the finish gate is
					// crossed.
					this.FinishValue = this.RaceState.GetPhysics().C();
					this.Completed = true;
					break;
				}
				case GameModeBase.GateResult.FinishedIncomplete:
				{
					this.FinishValue = this.RaceState.GetPhysics().C();
					this.Completed = true;
					this.Failed = true;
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
