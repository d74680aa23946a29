/*
 * Counts down from 60 by c() on each Update and completes once the remainder reaches zero or
 * below. Score is both the displayed and the tracked value, and IsGrounded is set to true after
 * the base setup.
 */
using App.Achievements;


using UnityEngine;

namespace App.Hud
{
	public class TimedGameMode : GameModeBase
	{
		private const float Duration = 60f;

		public TimedGameMode()
		{
		}

		public override float GetDisplayValue()
		{
			return this.Score;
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
			this.ElapsedTime = Duration;
			return flag;
		}

		public override void Update()
		{
			base.Update();
			this.ElapsedTime -= this.RaceState.GetPhysics().c();
			if (this.ElapsedTime <= 0f)
			{
				this.Completed = true;
			}
		}
	}
}
