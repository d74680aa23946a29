using H;
using Startup;

namespace Ads
{
	/// <summary>
	/// Applies aIu, an inventory text ("id,count,...,tail"; a "*" entry replaces the inventory), to
	/// the local inventory as admin transfers, saves it and removes itself.
	/// </summary>
	public class Go : SceneState
	{
		public string aIu;

		public override void OnActivate()
		{
			base.OnActivate();
			Apply(aIu);
			RemoveSelf();
		}

		internal static void Apply(string grant)
		{
			if (string.IsNullOrEmpty(grant))
			{
				return;
			}
			string tail;
			ItemCounts items = ItemCounts.Parse(grant, out tail);
			InAppInventory inventory = SceneState.TickGuarded<IViewHost>().aF();
			inventory.MergeItems(items);
			inventory.Save();
			Core.ControlNode.RaiseRootEvent(new IViewHost.hc(), true);
		}
	}
}
