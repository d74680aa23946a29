/*
 * Track selection menu with a shop entry. The shop button, a shop action event, or an error screen
 * closing while openShopAfterError is set all go through OnMenuButtonClicked. That method hides
 * the content and replaces the state with the game shop. The menu also adds a layout tag chosen
 * from the edition's track count.
 */
using System.Collections.Generic;

using Ads;
using App.FriendDuels;
using App.Screens;
using App.States;
using Core;
using Startup;

namespace App
{
	public class GameMenuScreen : TrackSelectionScreen
	{
		public Magic.Gui.Unity.Controls.Button ButtonShop;

		XmlGameEdition gameEdition;
		bool openShopAfterError;

		protected override void OnMenuButtonClicked (Magic.Gui.Unity.Controls.Button button)
		{
			base.OnMenuButtonClicked(button);
		
			if (button == ButtonShop) {
				CanvasContent.IsVisible = false;
				ReplaceState(aM <GameShopState>());
			}
		}

		protected override List<string> GetStateTags ()
		{
			List<string> tags = base.GetStateTags();
			// Exactly seven tracks select "dots7". Any other count, such as 8 or 10, selects
			// "dots10".
			string tag = gameEdition.GetTracks().Count == 7 ? "dots7" : "dots10";
			tags.Add(tag);
			return tags;
		}

		public override void OnChildRemoved (ControlNode child)
		{
			base.OnChildRemoved(child);
			if ((child is ErrorScreen) && openShopAfterError) {
				openShopAfterError = false;
				OnMenuButtonClicked(ButtonShop);
			}
		}

		public override void OnEvent (object message, ref bool handled)
		{
			if (message is GameShopState.ShopActionContext) {
				OnMenuButtonClicked(ButtonShop);
			}
			
			base.OnEvent(message, ref handled);
		}

		#region MonoBehaviour

		protected override void OnLateEnable ()
		{
			// Assigned first because GetStateTags dereferences gameEdition.
			gameEdition = (XmlGameEdition)aM <AppSettings>().edition;
			
			openShopAfterError = false;
			base.OnLateEnable();
			
			ButtonShop.aQm = OnShopClicked;
			// The shop button shows only for editions with in-app billing.
			ButtonShop.IsVisible = gameEdition.InAppBilling;
		}

		protected override void ApplyPendingTrack ()
		{
			// Without a last selected track there is nothing to apply, so the base step is
			// skipped.
			if (LastSelectedTrack == null) {
				return;
			}
			
			base.ApplyPendingTrack();
		}

		#endregion
		
		void OnShopClicked (Magic.Gui.Unity.Controls.Button button)
		{
			OnMenuButtonClicked(button);
		}
	}
}
