using System;
using App.Gameplay;
using App.Hud;
using App.RaceResults;
using App.Screens;
using App2;
using Startup;

namespace App
{
	/// <summary>Represents a state in which the results of a race are displayed.</summary>
	public class GiftRaceResultState : RaceResultScreen
	{
		/// <summary>Initializes a new instance of the <see cref="GiftRaceResultState"/> class.</summary>
		public GiftRaceResultState()
		{
		}

		/// <summary>Gets a value indicating whether another state blocks the results screen.</summary>
		/// <returns><c>true</c> if the results screen is blocked; otherwise, <c>false</c>.</returns>
		protected override bool HasBlockingOverlay()
		{
			// The results count as blocked while a sponsored ski popup is among the children, so
			// the popup is dismissed before the results take input.
			return this.OnChildRemoved(e => e is SponsoredSkiWinState) != null || base.HasBlockingOverlay();
		}

		public override void OnActivate()
		{
			base.OnActivate();
			// The gift is collected only when the session has no script proxy; collecting empties
			// it, so a second activation finds nothing and shows no notice.
			if (SceneState.TickGuarded<RaceManager>().CreateScriptProxy() == false)
			{
				int coins = SceneState.TickGuarded<HealthEconomy>().CollectGift();
				if (coins > 0)
				{
					StateNotificationPopup.NotificationItem notification = new StateNotificationPopup.NotificationItem();
					notification.Title = StringTable.Translate("StateNotificationPopup.LabelTitle.GiftRaceFinished");
					// The translated title carries a %x% placeholder that is filled with the coin
					// count, e.g. 250 coins gives "... 250 ...".
					notification.Title = notification.Title.Replace("%x%", coins.ToString());
					notification.Description = StringTable.Translate("StateNotificationPopup.TextDesc.GiftRaceFinished");
					notification.IconPath = StringTable.Translate("StateNotificationPopup.IconPath.GiftRaceFinished");
					SceneState.TickGuarded<StateNotificationPopup>().Enqueue(notification);
					// The same icon path is reused for the reward entry, so the notice and the
					// reward row show one icon.
					SceneState.TickGuarded<RaceManager>().AddReward("coins", notification.IconPath, String.Empty, coins);
				}
			}
		}

		public override void OnEvent(object eventObject, ref bool handled)
		{
			base.OnEvent(eventObject, ref handled);
			if (eventObject is GameShopState.ShopActionContext)
			{
				// A shop action reopens the shop without focusing its own page.
				this.ShowConfirm(false);
			}
		}

		/// <summary>Continues the navigation through the menu.</summary>
		public void OpenStandings()
		{
			ReplaceState(SceneState.TickGuarded<RepairCreditsState>());
		}

		/// <summary>Opens the shop on top of the results.</summary>
		/// <param name="withRewards">if set to <c>true</c>, the shop focuses its own page.</param>
		public void ShowConfirm(bool withRewards)
		{
			// The results canvas is hidden before switching, so it does not show through the shop.
			if (CanvasContent != null) CanvasContent.IsVisible = false;

			// The close callback is set before the replace, so closing the shop returns here
			// through OnOpened.
			SceneState.TickGuarded<GameShopState>().OnClosed = OnShopClosed;
			SceneState.TickGuarded<GameShopState>().FocusOwnedPage = withRewards;
			ReplaceState(SceneState.TickGuarded<GameShopState>());
		}

		/// <summary>Reopens the results once the shop is closed.</summary>
		private void OnShopClosed()
		{
			OnOpened();
		}
	}
}
