using App.RaceResults;

namespace App
{
	/// <summary>Represents the state that sends the race data.</summary>
	public class BillingCheckState : RaceSubmitScreen
	{
		public BillingCheckState()
		{
		}

		protected override void SendRaceData()
		{
			base.SendRaceData();
		}
	}
}
