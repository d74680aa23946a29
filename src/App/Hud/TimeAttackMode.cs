using UnityEngine;

namespace App.Hud {
	/**
	 * Time Attack gamemode
	 */
	public class TimeAttackMode : App.Achievements.GameModeBase {
		protected int PassedGates;
		protected bool TimeUp;
		protected float FinishValue2;

		protected TimeAttackConfig Config;

		public TimeAttackMode() : base() {
		}

		override public float GetDisplayValue() {
			return this.FinishValue2;
		}

		override public float GetTrackValue() {
			return this.GetTotalDistance() + RaceState.Session.Interpolation * RaceState.Velocity;
		}

		override public global::App.Achievements.GameModeBase.ModeKind GetScoreKind() {

			return global::App.Achievements.GameModeBase.ModeKind.Score;
		}


		/**
		 * Current lap
		 */
		override public int GetCurrentLap() {
			return this.PassedGates;
		}

		/**
		 * Initialize
		 **/
		override public bool Initialize(RunnerBase runner, TrackSetup setup) {
			var retval = base.Initialize(runner, setup);

			RaceState.IsGrounded = false;

			if (this.Gates == null || this.Gates.Length < 1) {
				global::Core.Logger.a(LogCat.GAMEPLAY, "ERROR, a minimum amount of 1 gates is needed for this game type", null);
				return false;
			}

			Config = setup.gameObject.GetComponent<TimeAttackConfig>() as TimeAttackConfig;
			if (Config == null) {
				global::Core.Logger.a(LogCat.GAMEPLAY, "no parameter script found for timeattack gamemode", null);

				return false;
			}

			// determine total track distance
			var td = this.TrackPoints[this.TrackPoints.Length - 1].DistanceFromStart + this.TrackPoints[this.TrackPoints.Length - 1].SegmentLength;

			global::Core.Logger.A(LogCat.GAMEPLAY, "total track length = " + td + "m");

			// reset values
			this.PassedGates = 1;
			this.TimeUp = false;

			// The run starts with one BonusTime worth of time on the clock.
			ElapsedTime = Config.BonusTime;
			this.FinishValue2 = 0;

			return retval;
		}


		/**
		 * Update
		 **/
		override public void Update() {
			base.Update();

			// store the last gate to see if we actually advance the gate counter
			var lastGate = CurrentGate;

			// resolve current gate status
			GateResult gb = this.CheckGates(RaceState.CurrentRotation(), RaceState.CurrentPosition());

			if (gb == GateResult.Passed || gb == GateResult.FinishedIncomplete) {
				// Only a jump of more than one gate counts as a skip; advancing by exactly one is
				// a normal pass.
				if (CurrentGate > lastGate + 1) {
					// if we skipped a gate, reset that gate and this gate, go back to the last gate
					global::Core.Logger.A(LogCat.GAMEPLAY, "skipped a gate, reset");
					this.SetGateOpen(CurrentGate, false);
					this.SetGateOpen(CurrentGate - 1, false);
					this.PositionCamera(lastGate);
				}
			} else if (gb == GateResult.LapIncomplete && lastGate < this.Gates.Length - 1) {
				// if we skipped a gate, reset that gate and this gate, go back to the last gate
				global::Core.Logger.A(LogCat.GAMEPLAY, "skipped a gate, reset");
				this.SetGateOpen(this.Gates.Length - 1, false);
				this.SetGateOpen(0, false);
				this.PositionCamera(lastGate);
				gb = GateResult.None;
			}


			// if we did not just arrive at a checkpoint, set the checkpoints to safe (this will otherwise need to be done at start, lots must be checked..)
			if (gb != GateResult.Missed && gb != GateResult.None && gb != GateResult.Started) {
				this.AddGateDistance(lastGate, CurrentGate);
			}


			switch (gb)  {
				case GateResult.Missed:
					if (!RaceState.IsPaused) {
						Events.Add(new App.Achievements.Placeholder());
					}
					break;

				case GateResult.Started:
				break;

				case GateResult.Reserved:
				break;

				case GateResult.Finished:
				case GateResult.Passed:
				break;

				case GateResult.LapCompleted:
					PassedGates++;
					// Despite its name, IsPaused returns the time bonus for the gate just passed.
					var bonus = this.IsPaused();
					this.CloseAllGates();

					if (this.IsFocused) {
						this.AddPositionEvent(this.GetTrackValue(), bonus);
					}

					// The countdown is topped up by the shrinking bonus, so each later gate buys
					// less time.
					ElapsedTime += bonus;

					break;

				case GateResult.LapIncomplete:
					PassedGates++;
					CloseAllGates();

					if (this.IsFocused) {
						this.AddPositionEvent(this.GetTrackValue(), 0);
					}

					break;
			}

			// The clock runs down by one physics step every update, including the update in which
			// a bonus was added.
			ElapsedTime -= RaceState.GetPhysics().c();

			if (ElapsedTime <= 0) {
				//finished!
				this.FinishValue2 = this.GetTotalDistance();
				// ElapsedTime is negative or zero here, so this adds the distance that would have
				// been covered during the overshoot of the last step.
				this.FinishValue2 += -ElapsedTime * RaceState.Velocity;
				this.EndRun(this.TimeUp);
			}
		}

		/**
		 * Add time bonus per checkpoint
		 **/
		protected float IsPaused() {
			var retval = Config.BonusTime * global::ClientUpdate.MathUtil.c(Config.LapFactor, PassedGates);

			global::Core.Logger.A(LogCat.GAMEPLAY, "adding bonus of " + retval);

			return retval;
		}
	}
}
