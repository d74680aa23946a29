// The game's state that replaces the inventory on the shop server (missing from the first commit, written from its callers).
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
