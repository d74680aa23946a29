/*
 * Shows a three-second countdown before the race continues. Activation loads the layout, schedules
 * the finish after three seconds and a label update each second, and the finish tells the race
 * manager the pause has ended and removes the screen. Back, or a removed child, returns to the
 * pause state instead.
 */
namespace App.RaceResults
{
	using App.Hud;
	using ClientUpdate;
	using Core;
	using Magic.Gui.Unity.Controls;
	using Magic.Gui.Unity.Reader;
	using Startup;

	public class RaceResumeScreen : SceneState
	{
		private const int CountdownSeconds = 3;
		public Button ButtonBack;
		public Canvas CanvasResume;
		public Label LabelResumeCountdown;

		public override void OnDeactivate()
		{
			// Clearing the timers keeps a pending finish from unpausing after the screen has gone.
			this.Timers.ClearAll();
			base.OnDeactivate();
		}

		public override void OnActivate()
		{
			base.OnActivate();
			this.ChangeActiveSubstate((GuiLayout)GuiReader.A(this, "StateGameRaceResume", null));
			this.ButtonBack.aQm = delegate(Button button)
			{
				this.EnsureRoot<RacePauseState>();
			};
			this.Timers.ScheduleAfterSeconds(new System.Action(this.FinishResume), 3.0);
			this.Timers.ScheduleRepeated(new TimedCallbacks.IndexedCallback(this.UpdateCountdown), 0.0, 1.0, 3);
		}

		public override void OnChildRemoved(ref bool handled)
		{
			handled = true;
			this.EnsureRoot<RacePauseState>();
		}

		private void FinishResume()
		{
			TickGuarded<RaceManager>().OnPauseChanged(false);
			this.RemoveSelf();
		}

		private void UpdateCountdown(int tick)
		{
			// With ticks 0, 1 and 2 the label reads 3, 2 and 1.
			this.LabelResumeCountdown.A((3 - tick).ToString());
		}
	}
}
