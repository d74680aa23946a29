/*
 * Supplies the mode's values: FinishValue for display, ElapsedTime for the track, and Time as its
 * score kind.
 */
using App.Achievements;

namespace App.Hud
{
	public partial class StubGameMode
	{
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
	}
}
