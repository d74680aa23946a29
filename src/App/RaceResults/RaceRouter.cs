/*
 * On activation, prepares the race through the race manager and commits its ghosts. It then picks
 * the racing state when OnFixedUpdate is true, the entry state when GetChildrenOfType is false or
 * ghosts need reloading, and the racing state otherwise.
 */
namespace App.RaceResults
{
	using App.Hud;
	using Startup;

	public class RaceRouter : SceneState
	{
		public override void OnActivate()
		{
			base.OnActivate();
			RaceManager raceManager = TickGuarded<RaceManager>();
			raceManager.Begin();
			raceManager.OnLoadedChanged(false);
			raceManager.ghostManager.Commit();
			this.SelectRaceState();
		}

		private void SelectRaceState()
		{
			RaceManager raceManager = TickGuarded<RaceManager>();
			if (raceManager.OnFixedUpdate())
			{
				this.EnsureRoot<RaceRacingState>();
			}
			else if (!raceManager.GetChildrenOfType() || raceManager.ghostManager.NeedsReload)
			{
				this.EnsureRoot<RaceEntryState>();
			}
			else
			{
				this.EnsureRoot<RaceRacingState>();
			}
		}
	}
}
