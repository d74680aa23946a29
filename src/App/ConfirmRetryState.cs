using App.RaceResults;
using App.Screens;
using Startup;

namespace App
{
	/// <summary>Represents a state that opens the shop after a game race.</summary>
	public class ConfirmRetryState : RaceStartMenu
	{
		/// <summary>Initializes a new instance of the <see cref="ConfirmRetryState"/> class.</summary>
		public ConfirmRetryState()
		{
		}

		/// <summary>Processes the specified event object.</summary>
		/// <param name="eventObject">The event object.</param>
		/// <param name="handled">if set to <c>true</c> then the event has been handled.</param>
		public override void OnEvent(object eventObject, ref bool handled)
		{
			base.OnEvent(eventObject, ref handled);
			if (eventObject is GameShopState.ShopActionContext)
			{
				// A shop action reopens the shop without focusing its own page.
				this.ShowConfirm(false);
			}
		}

		/// <summary>Opens the repair credits state.</summary>
		public void PreLateUpdate()
		{
			ReplaceState(SceneState.TickGuarded<RepairCreditsState>());
		}

		/// <summary>Opens the shop on top of this state.</summary>
		/// <param name="focusOwnedPage">if set to <c>true</c>, the shop focuses its own page.</param>
		public void ShowConfirm(bool focusOwnedPage)
		{
			// The close callback is set before the replace so closing the shop reopens this state.
			SceneState.TickGuarded<GameShopState>().OnClosed = OnShopClosed;
			SceneState.TickGuarded<GameShopState>().FocusOwnedPage = focusOwnedPage;
			ReplaceState(SceneState.TickGuarded<GameShopState>());
		}

		/// <summary>Reopens this state once the shop is closed.</summary>
		private void OnShopClosed()
		{
			OnOpened();
		}
	}
}
