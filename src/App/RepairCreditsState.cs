/*
 * Offers a repair or a trip to the shop after a race. On activation it loads the
 * StateGameRaceBuyCredits layout. With in-app billing it shows a price read through H.IViewHost,
 * wires both buttons, and enables the repair canvas only for a positive price. Repair opens a
 * ShopConfirmDialog for the full-health item. When that dialog is removed with IsActive2() true,
 * the armor is repaired and a root ScreenHolderOne event naming this state is raised.
 */
using Magic.Gui.Unity.Reader;
using Magic.Gui.Unity.Controls;

using App.Screens;
using App.States;
using Core;
using Startup;
using Ads;

namespace App
{
	
	public class RepairCreditsState : SceneState
	{
		
        public Canvas CanvasRepair;
        public Canvas CanvasBuyCredits;
        public Button ButtonRepair;
        public Button ButtonShop;
        public Image ImageCoin;
        public Label LabelPrice;
		
        public RepairCreditsState()
		{
		}
		
		public override void OnChildRemoved(ControlNode q)
		{
			base.OnChildRemoved(q);
			if (q is ShopConfirmDialog) {
				ShopConfirmDialog l = q as ShopConfirmDialog;
				if (l.IsActive2()) {
					SceneState.aM<HealthEconomy>().RepairArmor();
					ControlNode.RaiseRootEvent(new ScreenHolderOne() { Screen = this }, true);
				}
			}
		}
		
		public override void OnActivate()
		{
			base.OnActivate();
			
			ChangeActiveSubstate((GuiLayout)GuiReader.A(this, "StateGameRaceBuyCredits", null));
			
			AppSettings settings = SceneState.aM<AppSettings>();
			XmlGameEdition l = settings.edition as XmlGameEdition;
			if (l.InAppBilling) {
				int n = SceneState.aM<H.IViewHost>().aF().A().A("c");
				LabelPrice.A(SceneState.aM<HealthEconomy>().FormatCurrency(n, false));
				Button p = ButtonRepair as Button;
				p.aQm = this.OnRepairClicked;
				p = ButtonShop as Button;
				p.aQm = this.OnShopClicked;
				Canvas q = CanvasRepair as Canvas;
				// A price of zero or less disables the repair canvas, so 0 disables it and 150
				// enables it.
				q.SetEnabledSelf(n>0 ? true : false);
				Image r = ImageCoin as Image;
				// The coin icon is fully opaque when ButtonRepair is enabled, and at 0.65 alpha
				// otherwise.
				r.TintColor.a = ButtonRepair.IsEnabled() ? 1f : 0.65f;
			}
		}
		
		private void OpenRepairPurchase()
		{
			ShopConfirmDialog l = SceneState.aM<ShopConfirmDialog>();
			l.SelectItem(HealthEconomy.FullHealthItem);
			this.ak<ShopConfirmDialog>();
		}
		
		private void OpenShop()
		{
			// The shop opens through a root ScreenHolderThree event carrying GameShopState, not
			// through a direct state change.
			ControlNode.RaiseRootEvent(new ScreenHolderThree() { Screen = SceneState.aM<GameShopState>() }, true);
		}
		
		private void OnRepairClicked(Button q)
		{
			OpenRepairPurchase();
		}
		
		private void OnShopClicked(Button q)
		{
			OpenShop();
		}
		
	}
	
}
