/*
 * Adds a wallet button, a status panel and a heal button to the user bar menu. Wallet features
 * exist only when the edition enables in-app billing. In that case the wallet canvas shows, a
 * StatusPanel receives every event and each frame's delta time, and the heal button is enabled
 * only while current health differs from maximum. Pressing the wallet opens the shop when the host
 * session is in state aMi and otherwise shows WalletErrorScreen. Pressing heal presents a single
 * full-health purchase.
 */
using Magic.Gui.Unity.Controls;
using UnityEngine;
using Canvas = Magic.Gui.Unity.Controls.Canvas;

namespace App.Screens
{
	public class WalletScreen : global::App.UserBarMenu
	{
		public Button ButtonWallet;

		public Canvas CanvasWallet;

		private global::App.Screens.StatusPanel statusPanel;

		private global::H.IViewHost viewHost;

		private XmlGameEdition gameEdition;

		private global::App.HealthEconomy healthEconomy;

		private void OpenWallet()
		{
			global::H.IViewHost.SessionState state = this.viewHost.aG();
			if (state == global::H.IViewHost.SessionState.aMi)
			{
				global::Core.ControlNode.RaiseRootEvent(new global::App.Screens.GameShopState.ShopActionContext(), true);
			}
			else
			{
				this.ak<global::App.Screens.WalletErrorScreen>();
			}
		}

		public override void OnDeactivate()
		{
			this.viewHost = null;
			this.statusPanel = null;
			base.OnDeactivate();
		}

		public override void OnEvent(object eventData, ref bool handled)
		{
			base.OnEvent(eventData, ref handled);
			if (this.statusPanel != null)
			{
				this.statusPanel.OnSessionEvent(eventData);
			}
		}

		public override void OnActivate()
		{
			base.OnActivate();
			((Control)(object)this.GetNextSibling()).InvokeLayout();
			this.gameEdition = (global::Startup.SceneState.aM<global::Ads.AppSettings>().edition as XmlGameEdition);
			this.viewHost = global::Startup.SceneState.aM<global::H.IViewHost>();
			// Without billing, healthEconomy and statusPanel stay null, so Tick skips them and the
			// heal button keeps its current enabled state.
			this.healthEconomy = (this.gameEdition.InAppBilling ? global::Startup.SceneState.aM<global::App.HealthEconomy>() : null);
			this.CanvasWallet.IsVisible = this.gameEdition.InAppBilling;
			this.ButtonWallet.aQm = new global::System.Action<Button>(this.OnWalletPressed);
			if (this.gameEdition.InAppBilling)
			{
				this.statusPanel = new global::App.Screens.StatusPanel(this.CanvasWallet);
			}
			this.ButtonHeal.aQm = new global::System.Action<Button>(this.OnHealPressed);
		}

		public override void Tick()
		{
			base.Tick();
			if (this.statusPanel != null)
			{
				this.statusPanel.Update(Time.deltaTime);
			}
			if ((Object)this.healthEconomy != (Object)null)
			{
				this.ButtonHeal.SetEnabledSelf(this.healthEconomy.CurrentHealth() != this.healthEconomy.MaxHealth());
			}
		}

		private void OnWalletPressed(Button button)
		{
			this.OpenWallet();
		}

		private void OnHealPressed(Button button)
		{
			// An already active purchase screen is removed before its item is set and it is passed
			// to ak.
			if (((global::Core.ControlNode)global::Startup.SceneState.aM<global::App.Screens.ShopPurchaseScreen>()).IsActive())
			{
				global::Startup.SceneState.aM<global::App.Screens.ShopPurchaseScreen>().RemoveSelf();
			}
			global::Startup.SceneState.aM<global::App.Screens.ShopPurchaseScreen>().SetSingleItem(global::App.HealthEconomy.FullHealthItem);
			this.ak<global::App.Screens.ShopPurchaseScreen>();
		}
	}
}
