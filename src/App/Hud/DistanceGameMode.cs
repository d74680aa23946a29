/*
 * Times a run that completes once Score reaches TargetDistance (3000). CheckGates still runs each
 * frame and updates gate flags and CurrentGate, but its result is ignored. IsGrounded is set to
 * true after the base setup.
 */
using App.Achievements;


using UnityEngine;

namespace App.Hud
{
	public class DistanceGameMode : GameModeBase
	{
		public const int TargetDistance = 3000;

		public DistanceGameMode()
		{
		}

		public override float GetDisplayValue()
		{
			return this.FinishValue;
		}

		public override float GetTrackValue()
		{
			return this.ElapsedTime;
		}

		public override GameModeBase.ModeKind GetScoreKind()
		{
			return GameModeBase.ModeKind.Time;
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
			this.CheckGates(this.RaceState.CurrentRotation(), this.RaceState.CurrentPosition());
			if (this.Score >= TargetDistance)
			{
				this.Completed = true;
			}
		}
	}
}
