/*
 * Popup for a locked level that shows its name, its unlock price and how many stars are still
 * missing. Cancel closes it. Buy has the level shop fill the purchase screen for this level, then
 * opens that screen. When the purchase screen closes, this popup closes too.
 */
using Magic.Gui.Unity.Reader;
using App.FriendDuels;
using App2;
using Client;
using Core;
using Startup;


namespace App.Screens
{
	public class LevelInfoScreen : LockedLevelMenu
	{
		public Magic.Gui.Unity.Controls.Label LabelName;
		public Magic.Gui.Unity.Controls.Label LabelPrice;
		public Magic.Gui.Unity.Controls.Text TextStars;
		public Magic.Gui.Unity.Controls.Button ButtonBuy;
		public Magic.Gui.Unity.Controls.Button ButtonCancel;

		HealthEconomy economy;

		public override void OnDeactivate ()
		{
			aM <MenuBarManager>().RequestStateChange(this);
			base.OnDeactivate();
		}

		public override void OnChildRemoved (ControlNode child)
		{
			base.OnChildRemoved(child);
			if (child is ShopPurchaseScreen) {
				RemoveSelf();
			}
		}

		protected override void OnLateEnable ()
		{
			base.OnLateEnable();
			
			ChangeActiveSubstate((GuiLayout)GuiReader.A(this, "StateMenuLevelInfo", null));
			aM <MenuBarManager>().ChangeToState(this);

			economy = aM <HealthEconomy>();
			int price = economy.GetTotalLevelCredits(Level.Name);
			LabelPrice.A(economy.FormatCurrency(price, false));
			// For a level with Order 3, the label reads "Level 3: " followed by the translated
			// level name.
			LabelName.A(StringTable.Translate("Level") + " " + Level.Order + ": " + StringTable.Translate(Level.Name));

			ButtonCancel.aQm = OnCancelClicked;
			ButtonBuy.aQm = OnBuyClicked;

			// The value is not clamped. With 12 stars needed and 9 held, the text shows 3; with
			// more stars than needed, it shows zero or a negative number.
			int missingStars = Level.StarsForUnlock - economy.CurrentStars;
			string text = StringTable.Translate(TextStars.GetFullId());
			text = text.Replace("%s%", string.Empty + missingStars);
			TextStars.A(text);
		}

		void OnCancelClicked (Magic.Gui.Unity.Controls.Button button)
		{
			RemoveSelf();
		}

		void OnBuyClicked (Magic.Gui.Unity.Controls.Button button)
		{
			// Sets the purchase screen's item or bundle for this level before the screen is
			// opened.
			aM <LevelShopScreen>().ShowBundleFor(Level);
			ak <ShopPurchaseScreen>();
		}

		public LevelInfoScreen ()
		{
		}
	}
}
