using App.RaceResults;
using Startup;

namespace App
{
	/// <summary>Represents a pause state that hides the race display.</summary>
	public class RaceSummaryState : RacePauseState
	{
		/// <summary>Initializes a new instance of the <see cref="RaceSummaryState"/> class.</summary>
		public RaceSummaryState()
		{
		}

		public override void OnActivate()
		{
			base.OnActivate();

			// The race display is hidden after the base pause setup.
			SceneState.TickGuarded<RaceHudController>().SetControlsVisible(false);
		}

		protected override void OnOpened()
		{
			base.OnOpened();
		}
	}
}
