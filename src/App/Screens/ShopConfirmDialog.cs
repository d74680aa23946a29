/*
 * Confirmation dialog for buying one in-app item or a bundle of them. The caller selects an item
 * or a bundle before activation. Activation loads the layout and shows the selection's image,
 * description and price. Ok or Cancel close the dialog and record whether Ok was used. Heal items
 * are re-priced every tick.
 */
using System.Collections.Generic;

using UnityEngine;
using Magic.Gui.Unity.Reader;
using App.Configuration;
using App2;
using Client;
using Startup;

namespace App.Screens
{
	public class ShopConfirmDialog : SceneState
	{
		/// <summary>
		/// A set of in-app items sold together under one description, image and bundle id.
		/// </summary>
		public class ItemBundle
		{
			public List<XmlInAppItem> Items = new List<XmlInAppItem>();
			public Texture2D Image;
			public string TextDescription;
			public string BundleId;
			/// <summary>
			/// -1 marks the price as not yet computed.
			/// </summary>
			int totalPrice = -1;
			public ItemBundle (List<XmlInAppItem> items, Texture2D image, string description, string bundleId)
			{
				BundleId = bundleId;
				Image = image;
				TextDescription = description;
				Items = items;
			}

			public int GetTotalPrice ()
			{
				// The total is summed once and cached: items costing 100 and 150 give 250. Later
				// changes to Items or to prices are not picked up.
				if (totalPrice < 0) {
					totalPrice = 0;
					foreach (XmlInAppItem item in Items) {
						totalPrice += aM <HealthEconomy>().GetItemCredits(item.Id, string.Empty, 0, true);
					}
				}
				return totalPrice;
			}
		}

		public Magic.Gui.Unity.Controls.Label LabelCoins;
		public Magic.Gui.Unity.Controls.Image ImageItem;
		public Magic.Gui.Unity.Controls.Text TextTitle;
		public Magic.Gui.Unity.Controls.Text TextItem;
		public Magic.Gui.Unity.Controls.Button ButtonCancel;
		public Magic.Gui.Unity.Controls.Button ButtonOk;

		HealthEconomy economy;
		bool confirmed;

		#region get; set;
		/// <summary>
		/// Reports whether the dialog was closed with Ok.
		/// </summary>
		public bool IsActive2 ()
		{
			return confirmed;
		}

		void SetConfirmed (bool value)
		{
			confirmed = value;
		}

		XmlInAppItem selectedItem;
		public void SelectItem (XmlInAppItem item)
		{
			// Item and bundle selection exclude each other: setting one clears the other.
			selectedItem = item;
			selectedBundle = null;
		}
		public XmlInAppItem GetSelectedItem ()
		{
			return selectedItem;
		}
		
		ItemBundle selectedBundle;
		public void SelectBundle (ItemBundle bundle)
		{
			selectedBundle = bundle;
			selectedItem = null;
		}
		public ItemBundle GetSelectedBundle ()
		{
			return selectedBundle;
		}
		#endregion

		public override void OnDeactivate ()
		{
			aM <MenuBarManager>().RequestStateChange(this);
			base.OnDeactivate();
		}

		public override void OnActivate ()
		{
			base.OnActivate();
			
			KeepActive = true;
			aM <MenuBarManager>().ChangeToState(this);
			ChangeActiveSubstate((global::Core.GuiLayout)GuiReader.A(this, "StateGameShopConfirm", null));

			economy = aM <HealthEconomy>();

			// An item wins over a bundle. With neither selected, nothing is shown.
			if (GetSelectedItem() != null) {
				ShowItem(GetSelectedItem());
			} else if (GetSelectedBundle() != null) {
				ShowBundle(GetSelectedBundle());
			}

			ButtonOk.aQm = OnOkClicked;
			ButtonCancel.aQm = OnCancelClicked;
		}

		public override void Tick ()
		{
			base.Tick();
			
			if (LabelCoins != null) {
				if (GetSelectedItem() != null) {
					// For the heal item, the price is recomputed each tick, and Ok stays disabled
					// while the price is zero or less.
					if (GetSelectedItem().Id == "fhf") {
						int cost = GetHealCost ();
						LabelCoins.A(economy.FormatCurrency(cost, false));
						ButtonOk.SetEnabledSelf(cost > 0);
					}
				}
			}
		}

		void CloseDialog (Magic.Gui.Unity.Controls.Button button)
		{
			// The check compares references with ButtonOk, so any other button, including Cancel,
			// leaves confirmed false.
			SetConfirmed((object)button == ButtonOk);
			RemoveSelf();
		}

		int GetHealCost ()
		{
			bool fullHeal = economy.CanAffordFullHeal();
			
			// The full heal's coin cost is used when a full heal is affordable. Otherwise the
			// value comes from the inventory lookup for id "c".
			if (fullHeal) {
				return economy.CoinsToFullHeal();
			}
			return aM <H.IViewHost>().aF().A().A("c");
		}

		void ShowBundle (ItemBundle bundle)
		{
			if (bundle == null) {
				global::Core.Logger.a("0", null);
				RemoveSelf();
			}
			
			SelectBundle(bundle);
			
			TextItem.A(bundle.TextDescription);
			ImageItem.A(bundle.Image);
			LabelCoins.A(economy.FormatCurrency(bundle.GetTotalPrice(), false));
		}

		void ShowItem (XmlInAppItem item)
		{
			if (item == null) {
				global::Core.Logger.a("1", null);	
				RemoveSelf();
			}
			SelectItem(item);
			
			// The image defaults to "Item_<id>.png", for example "Item_abc.png" for id "abc",
			// unless the item names its own image. Heal items switch to the full or partial heal
			// image below.
			string image = "Item_" + GetSelectedItem().Id + ".png";
			if (! string.IsNullOrEmpty(GetSelectedItem().Image)) {
				image = GetSelectedItem().Image;
			}
			int price;
			// The heal item takes its title and image from whether a full heal is affordable, so
			// they match the price GetHealCost returns.
			if (GetSelectedItem().Id == "fhf") {
				price = GetHealCost();
				bool fullHeal = economy.CanAffordFullHeal();
				string healType = fullHeal ? "fullheal" : "partialheal";
				image = "Item_" + healType + ".png";
				TextItem.A(StringTable.Translate("StateGameShop.TextTitle." + healType));
			} else {
				price = economy.GetItemCredits(GetSelectedItem().Id, string.Empty, 0, true);
				TextItem.A(StringTable.Translate("StateGameShop.TextTitle." + GetSelectedItem().Id));
			}
			
			ImageItem.A(ResourceLoader.A(this, "Gui/Textures/" + image) as Texture2D);
			LabelCoins.A(economy.FormatCurrency(price, false));
		}

		void OnOkClicked (Magic.Gui.Unity.Controls.Button button)
		{
			CloseDialog(button);
		}

		void OnCancelClicked (Magic.Gui.Unity.Controls.Button button)
		{
			CloseDialog(button);
		}

		public ShopConfirmDialog ()
		{
		}
	}
}
