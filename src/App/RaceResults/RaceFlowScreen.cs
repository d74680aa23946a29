/*
 * Holds the finished race for a short delay, then routes to the follow-up screen. OnActivate sets
 * the HUD to FINISHED, caches RaceManager and arms the delay; Tick subtracts frame time until it
 * runs out, then Proceed chooses among four root states.
 */
using App.Achievements;
using App.Hud;
using Startup;

namespace App.RaceResults
{
	public class RaceFlowScreen : SceneState
	{
		private const float FinishDelay = 1.5f;

		private RaceManager raceManager;

		private float delay;

		public RaceFlowScreen()
		{
		}

		public override void OnActivate()
		{
			base.OnActivate();
			PreUpdate<RaceHud>().SetState(RaceHud.HudState.FINISHED);
			raceManager = SceneState.TickGuarded<RaceManager>();
			delay = 1.5f;
		}

		public override void Tick()
		{
			base.Tick();
			if (delay > 0f)
			{
				delay -= UnityEngine.Time.deltaTime;
				return;
			}
			delay = -1f;
			Proceed();
		}

		private void Proceed()
		{
			// True only when both RaceManager checks return false.
			bool mustSubmit = !raceManager.OnFixedUpdate() && !raceManager.CreateScriptProxy();
			if (mustSubmit)
			{
				if (raceManager.IsDuel())
				{
					EnsureRoot<RaceMessageHandler>();
				}
				else
				{
					EnsureRoot<RaceSubmitScreen>();
				}
			}
			else if (raceManager.IsDuel())
			{
				EnsureRoot<RaceFinishedState>();
			}
			else
			{
				EnsureRoot<RaceResultScreen>();
			}
		}
	}
}
