/*
 * Level selection menu whose locked entries carry a buy panel. Each entry shows the cumulative
 * price of all locked levels up to and including it. Buying builds either a single purchase or a
 * bundle of the still-locked required levels for the purchase screen. Purchases, closed info
 * popups and inventory change events refresh every entry, and the shop button replaces the state
 * with the game shop.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using App.Configuration;
using App.FriendDuels;
using App2;
using Ads;
using Startup;
using H;

namespace App.Screens
{
	public class LevelShopScreen : LevelSelectionMenu
	{
		public Magic.Gui.Unity.Controls.Button ButtonShop;
		public class LevelBuyEntry : LevelItem
		{
			public Magic.Gui.Unity.Controls.Button ButtonBuy;
			public Magic.Gui.Unity.Controls.Label LabelPrice;
			public Magic.Gui.Unity.Controls.Canvas CanvasBuy;

			public LevelBuyEntry (XmlGameLevel level, Magic.Gui.Unity.Controls.Canvas canvas) : base(level, canvas)
			{
				// If the entry's canvas has no "CanvasBuy", the panel, price label and button all
				// stay null. Otherwise the first label and the first button inside the panel are
				// used.
				CanvasBuy = canvas.GetControlById<Magic.Gui.Unity.Controls.Canvas>("CanvasBuy");
				if (CanvasBuy != null) {
					LabelPrice = CanvasBuy.GetAllControlsByType<Magic.Gui.Unity.Controls.Label>().FirstOrDefault();
					ButtonBuy = CanvasBuy.GetAllControlsByType<Magic.Gui.Unity.Controls.Button>().FirstOrDefault();
				}
			}
		}

		protected override void OnOpened ()
		{
			base.OnOpened();
		}

		protected override void RefreshLevelItem (LevelItem item)
		{
			base.RefreshLevelItem(item);

			// The cast relies on CreateLevelItem making every entry a LevelBuyEntry.
			LevelBuyEntry entry = item as LevelBuyEntry;
			if (entry.CanvasBuy != null) {
				// The buy panel shows only on locked levels.
				entry.CanvasBuy.IsVisible = item.IsLocked;
			}
			if (item.IsLocked) {
				if (entry.CanvasBuy == null) {
					return;
				}
				// The price covers this level and every locked level before it, so unlocking level
				// 6 also pays for locked levels 4 and 5.
				int price = GetUnlockPrice(item);
				entry.LabelPrice.A(aM <HealthEconomy>().FormatCurrency(price, false));
				entry.ButtonBuy.aQm = delegate(Magic.Gui.Unity.Controls.Button obj) {
					PurchaseLevel(item.Level);
				};
			} else if (Edition.InAppBilling) {
				XmlInAppItem inAppItem = FindInAppItem(item.Level);
				// This applies to an unlocked level with a matching in-app item. When the
				// inventory lookup for that id returns 0, the inventory call below is made with
				// the same id.
				if (inAppItem != null && aM <IViewHost>().aF().A().A(inAppItem.Id) == 0) {
					aM <IViewHost>().aF().A(string.Empty, 0, inAppItem.Id, 1, true);
				}
			}
		}

		protected override void OnNavigationClicked (Magic.Gui.Unity.Controls.Button button)
		{
			base.OnNavigationClicked(button);
			
			if (button == ButtonShop) {
				ButtonBack.IsVisible = true;
				CanvasContent.IsVisible = false;
				ReplaceState(aM <GameShopState>());
			}
		}

		protected override LevelItem CreateLevelItem (XmlGameLevel level, Magic.Gui.Unity.Controls.Canvas canvas)
		{
			return new LevelBuyEntry(level, canvas);
		}

		public override void OnChildRemoved (global::Core.ControlNode child)
		{
			base.OnChildRemoved(child);
			if (child is ShopPurchaseScreen) {
				ShopPurchaseScreen purchase = child as ShopPurchaseScreen;
				// Only a completed purchase triggers a refresh, while a closed level info popup
				// always does.
				if (purchase.Purchased) {
					RefreshAllItems();
				}
			} else if (child is LevelInfoScreen) {
				RefreshAllItems();
			}
		}

		public override void OnEvent (object message, ref bool handled)
		{
			if (message is GameShopState.ShopActionContext) {
				OnNavigationClicked(ButtonShop);
			} else if (! (message is IViewHost.InventoryEmptyEvent) && message is IViewHost.InventoryChangedEvent) {
				RefreshAllItems();
			}
			base.OnEvent(message, ref handled);
		}

		protected override void OnLateEnable ()
		{
			// RefreshLevelItem and GetUnlockPrice read Edition for their billing checks.
			Edition = (XmlGameEdition)aM <AppSettings>().edition;
			
			base.OnLateEnable();
			
			ButtonShop.aQm = OnNavigationClicked;
			ButtonShop.IsVisible = Edition.InAppBilling;
		}

		XmlInAppItem FindInAppItem (XmlGameLevel level)
		{
			string productId = aM <AppConfig>().Ws.ProductIdentifier;
			List<XmlInAppItem> items = AppConfigLoader.GetSection <XmlInAppBilling>().GetItemsForApplication(productId);
			XmlInAppItem found = items.Find(delegate(XmlInAppItem obj) {
				// The item id must equal the level name exactly. Null is returned when the current
				// product has no such item.
				return obj.Id == level.Name;
			});
			return found;
		}

		void PurchaseLevel (XmlGameLevel level)
		{
			ShowBundleFor(level);
			ak <ShopPurchaseScreen>();
		}

		public void ShowBundleFor (XmlGameLevel level)
		{
			// Nothing is set on the purchase screen when the level has no in-app item.
			XmlInAppItem item = FindInAppItem(level);
			
			if (item != null) {
				List<LevelItem> unlocked = LevelItems.FindAll(delegate(LevelItem obj) {
					return ! obj.IsLocked;
				});
				List<XmlInAppItem> required = AppConfigLoader.GetSection <XmlInAppBilling>().GetRequiredItems(item);
				// Required items whose levels are already unlocked are dropped, then the level's
				// own item is added last.
				foreach (LevelItem unlockedItem in unlocked) {
					required.RemoveAll(delegate(XmlInAppItem obj) {
						return obj.Id.Equals(unlockedItem.Level.Name);
					});
				}
				required.Add(item);
				
				// If only the level itself is left, it is sold alone; otherwise a bundle is built.
				if (required.Count == 1) {
					aM <ShopPurchaseScreen>().SetSingleItem(item);
				} else {
					string title = StringTable.Translate("StateGameShop.TextLevelBundle");
					int first = LevelItems.Find(delegate(LevelItem obj) {
						return obj.Level.Name.Equals(required[0].Id, System.StringComparison.CurrentCultureIgnoreCase);
					}).Level.Order;
					// The title range assumes the remaining items are consecutive levels starting
					// at required[0]. Example: levels 1 and 2 unlocked and requirements 1 to 4
					// leave 3 and 4; adding level 5 gives a count of 3, so first is 3 and last is
					// 3 + 3 - 1 = 5. The Find must match required[0], or reading .Level throws.
					int last = first + required.Count - 1;
					title = title.Replace("%a%", string.Empty + first);
					title = title.Replace("%b%", string.Empty + last);
					Texture2D image = ResourceLoader.A(this, "Gui/Textures/" + "Item_level.png") as Texture2D;
					ShopConfirmDialog.ItemBundle bundle = new ShopConfirmDialog.ItemBundle(required, image, title, level.Name);
					aM <ShopPurchaseScreen>().SetCart(bundle);
				}
			}
		}

		int GetUnlockPrice (LevelItem item)
		{
			if (! Edition.InAppBilling) {
				// Without in-app billing, locked levels cost nothing.
				return 0;
			}
			List<LevelItem> locked = LevelItems.FindAll(delegate(LevelItem obj) {
				return obj.IsLocked && obj.Level.Order <= item.Level.Order;
			});
			int price = 0;
			foreach (LevelItem lockedItem in locked) {
				price += aM <HealthEconomy>().GetItemCredits(lockedItem.Level.Name, string.Empty, 0, true);
			}
			return price;
		}

		void RefreshAllItems ()
		{
			foreach (LevelItem item in LevelItems) {
				RefreshLevelItem(item);
			}
		}
	}
}
