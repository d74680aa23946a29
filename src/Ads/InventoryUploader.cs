namespace Ads
{
	/// <summary>
	/// Sends Payload (an inventory text) to the shop server and removes itself when answered.
	/// </summary>
	public class InventoryUploader : NetworkCommandState
	{
		public string Payload;

		public override void OnActivate()
		{
			base.OnActivate();
			this.stepIndex = 1;
			AppSettings settings = Startup.SceneState.TickGuarded<AppSettings>();
			this.AddCommand(new H.Hu(this, settings.edition.Id, this.Payload, true));
			this.ProcessQueue();
		}

		protected override void RunCommand(i.GhostData q)
		{
			this.OnFailed();
		}
	}
}
