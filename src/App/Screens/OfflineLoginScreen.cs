/*
 * Signup prompt shown to offline players. Its layout tags pick a gift variant and a signup or
 * reminder mode. With a positive online gift, the login and register buttons lose their captions
 * and price labels show the gift instead. Reminder mode hides Back, and the optional play-offline
 * button leaves as if Back were pressed.
 */
using System.Collections.Generic;

using App.Achievements;
using App.Gameplay;
using Ads;
using Core;
using Startup;

namespace App.Screens
{
	public class OfflineLoginScreen : SignupMenuState
	{
		[PlatformAttribute(new MagicPlatform[] { })]
		public Magic.Gui.Unity.Controls.Label LabelPriceLogin;
		[PlatformAttribute(new MagicPlatform[] { })]
		public Magic.Gui.Unity.Controls.Label LabelPriceRegister;

		[PlatformAttribute(new MagicPlatform[] { })]
		public Magic.Gui.Unity.Controls.Button ButtonPlayOffline;
		
		public Magic.Gui.Unity.Controls.Text TextHint;
		
		XmlGameEdition gameEdition;

		protected override List<string> GetStateTags ()
		{
			// Only these two tags are returned; the base tags are not included.
			string giftTag = "default";
			if (gameEdition.InAppBilling && aM <HealthEconomy>().GetItemCreditsById("go") > 0) {
				giftTag = "coingift";
			}
			string modeTag = "signup";
			if (aM <PromptController>().LoginPrompt.ShouldShowPrompt()) {
				modeTag = "reminder";
			}
			return new List<string>() {
				giftTag,
				modeTag
			};
		}

		public override void OnActivate ()
		{
			// Assigned before the base activation because GetStateTags dereferences gameEdition.
			gameEdition = (XmlGameEdition)aM <AppSettings>().edition;
			
			base.OnActivate();
			
			if (gameEdition.InAppBilling) {
				int credits = aM <HealthEconomy>().GetItemCreditsById("go");
				// Both price labels show the same "go" credit amount, formatted with the true
				// flag.
				if (credits > 0) {
					ButtonLogin.A(string.Empty);
					ButtonRegister.A(string.Empty);
					LabelPriceRegister.A(aM <HealthEconomy>().FormatCurrency(credits, true));
					LabelPriceLogin.A(aM <HealthEconomy>().FormatCurrency(credits, true));
				}
			}
			
			if (aM <PromptController>().LoginPrompt.ShouldShowPrompt()) {
				ButtonBack.IsVisible = false;
			}
			
			if (ButtonPlayOffline != null) {
				ButtonPlayOffline.aQm = OnPlayOfflineClicked;
			}
		}

		void OnPlayOfflineClicked (Magic.Gui.Unity.Controls.Button button)
		{
			// The exit is marked as a back press before the screen removes itself.
			BackPressed = true;
			RemoveSelf();
		}
	}
}
