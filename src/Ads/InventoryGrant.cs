namespace Ads
{
	/// <summary>
	/// Sends aIu (an inventory text) to the shop server; once it is accepted the same grant is
	/// applied to the local inventory. Removes itself when answered.
	/// </summary>
	public class InventoryGrant : NetworkCommandState
	{
		public string aIu;

		public override void OnActivate()
		{
			base.OnActivate();
			this.stepIndex = 1;
			AppSettings settings = Startup.SceneState.TickGuarded<AppSettings>();
			this.AddCommand(new H.Hu(this, settings.edition.Id, this.aIu, true));
			this.ProcessQueue();
		}

		protected override void RunCommand(i.GhostData q)
		{
			Go.Apply(this.aIu);
			this.OnFailed();
		}
	}
}
