/*
 * Decides whether a race may start given the vehicle's health, and shows a repair prompt when it
 * may not. On activation the state removes itself if the health economy is inactive, if
 * RaceManager.aK() is true, or if CanRepair() is true. Otherwise it loads the
 * "StateGameRaceCheckHealth" layout and wires its buttons. A repair opens a ShopConfirmDialog
 * child. When that dialog is removed while IsActive2() is true, OnChildRemoved repairs the armor
 * and closes this state. The allowSkipRepair flag, settled in OnActivate before ShowDialog runs,
 * picks the message and whether the skip options are shown.
 */
using App.Screens;
using App.Hud;
using App.RaceResults;
using Client;
using Core;
using Startup;

using Magic.Gui.Unity.Reader;
using Magic.Gui.Unity.Controls;

namespace App
{
	
	public class CheckHealthState : OnlineProfileSyncer
	{
		
        public Button ButtonBack;
        public Button ButtonOkay;
        public Button ButtonShop;
        public Button ButtonRepair;
        public Label LabelPrice;
        public Text Text;
        public Text TextDontRepair;

        /// <summary>
        /// Reset to true on each activation and cleared when CanRepair() is false. ShowDialog reads
        /// it to choose between the LowHealth and NoHealth text and to show or hide ButtonOkay and
        /// TextDontRepair.
        /// </summary>
        private bool allowSkipRepair;
        /// <summary>
        /// Fetched in OnActivate, and used by ShowDialog, StartRepair and OnChildRemoved, so those
        /// depend on activation having run first.
        /// </summary>
        private HealthEconomy economy;
		
        public CheckHealthState()
		{
		}
		
		protected override void OnOpened()
		{
			if (((Core.ControlNode)this).GetParent() is SceneState) {
				(((Core.ControlNode)this).GetParent() as SceneState).al<RaceStartMenu>();
			}
		}
		
		/// <summary>
		/// Only a removed ShopConfirmDialog whose IsActive2() is true leads to RepairArmor and
		/// removal of this state. A dialog closed any other way leaves the check screen open.
		/// </summary>
		public override void OnChildRemoved(ControlNode q)
		{
			base.OnChildRemoved(q);
			if (q is ShopConfirmDialog) {
				ShopConfirmDialog l = q as ShopConfirmDialog;
				if (l.IsActive2()) {
					economy.RepairArmor();
					RemoveSelf();
				}
			}
		}
		
		/// <summary>
		/// This state is handed to MenuBarManager.RequestStateChange before the base deactivation
		/// runs.
		/// </summary>
		public override void OnDeactivate()
		{
			MenuBarManager l = SceneState.aM<MenuBarManager>();
			l.RequestStateChange(this);
			base.OnDeactivate();
		}
		
		public override void OnActivate()
		{
			base.OnActivate();
			allowSkipRepair = true;
			KeepActive = true;
			economy = SceneState.aM<HealthEconomy>();
			bool l = economy.IsActive();
			// The whole check is skipped when the economy reports inactive or RaceManager.aK() is
			// true.
			if (l==false || SceneState.aM<RaceManager>().aK()==true) {
				RemoveSelf();
				return;
			} else {
				// Only a CanRepair() result of false keeps the state alive. A true result also
				// removes it, so ShowDialog is reached on this one path.
				if (economy.CanRepair()==false) {
					allowSkipRepair = false;
				} else {
					RemoveSelf();
					return;
				}
			}
			ShowDialog();
		}
		
		/// <summary>
		/// With enough coins for a full heal, FullHealthItem is preselected in the
		/// ShopConfirmDialog, which is then opened through ak. Its later removal is handled by
		/// OnChildRemoved. Without enough coins, OnOpened runs and ConfirmRetryState.PreLateUpdate
		/// is called instead.
		/// </summary>
		private void StartRepair()
		{
			if (economy.CanAffordFullHeal()==true) {
				ShopConfirmDialog l = SceneState.aM<ShopConfirmDialog>();
				l.SelectItem(HealthEconomy.FullHealthItem);
				this.ak<ShopConfirmDialog>();
			} else {
				this.OnOpened();
				ConfirmRetryState m = SceneState.aM<ConfirmRetryState>();
				m.PreLateUpdate();
			}
		}
		
		private void ShowDialog()
		{
			MenuBarManager l = SceneState.aM<MenuBarManager>();
			l.ChangeToState(this);

			// Loads the layout as the active substate; the text, label and button fields are
			// filled in right after it.
			ChangeActiveSubstate((GuiLayout)GuiReader.A(this, "StateGameRaceCheckHealth", null));

			if (allowSkipRepair) {
				// The translation key is the control's full id plus a suffix, so an id of X looks
				// up X.LowHealth here and X.NoHealth below.
				Text.A(App2.StringTable.Translate(Text.GetFullId()+".LowHealth"));
			} else {
				Text.A(App2.StringTable.Translate(Text.GetFullId()+".NoHealth"));
			}
			// The price shown is CoinsToFullHeal(), formatted by the economy's FormatCurrency.
			LabelPrice.A(economy.FormatCurrency(economy.CoinsToFullHeal(), false));
			Control Control = ButtonBack as Control;
			Button p = Control as Button;
			p.aQm = this.OnBackClicked;
			Control = ButtonOkay as Control;
			p = Control as Button;
			p.aQm = this.OnOkayClicked;
			// ButtonOkay is shown only when skipping repair is allowed, and TextDontRepair follows
			// the same flag.
			Control.IsVisible = allowSkipRepair;
			Control = TextDontRepair as Control;
			Control.IsVisible = allowSkipRepair;
			Control = ButtonRepair as Control;
			p = Control as Button;
			p.aQm = this.OnRepairClicked;
			Control = ButtonShop as Control;
			p = Control as Button;
			// The shop button raises a root ShopActionContext event rather than opening a state
			// directly; PostRaceState reacts to that event type.
			p.aQm = delegate( Button button ) {
				ControlNode.RaiseRootEvent(new GameShopState.ShopActionContext(), true);
			};
		}
		
		private void OnBackClicked(Button q)
		{
			this.OnOpened();
		}
		
		private void OnOkayClicked(Button q)
		{
			RemoveSelf();
		}
		
		private void OnRepairClicked(Button q)
		{
			StartRepair();
		}
		
	}
	
}
