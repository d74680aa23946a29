/*
 * Main menu with signup controls. If billing is on and the economy has not started, building the
 * menu is postponed, and Tick builds it once the economy runs. The built menu shows the online
 * gift price on the login and register buttons, which open the login or terms flow. Closing the
 * register screen leads into Facebook connect, and closing a connected Facebook handler leads into
 * Facebook invites.
 */
using System.Collections.Generic;

using App.FriendDuels;
using App.Gameplay;
using App.States;
using Ads;
using Core;
using Startup;

namespace App.Screens
{
	public class SignupScreen : MainMenuState
	{
		[PlatformAttribute(new MagicPlatform[] { })]
		public Magic.Gui.Unity.Controls.Button ButtonLogin;
		[PlatformAttribute(new MagicPlatform[] { })]
		public Magic.Gui.Unity.Controls.Button ButtonRegister;
		[PlatformAttribute(new MagicPlatform[] { })]
		public Magic.Gui.Unity.Controls.Label LabelPriceLogin;
		[PlatformAttribute(new MagicPlatform[] { })]
		public Magic.Gui.Unity.Controls.Label LabelPriceRegister;
		
		[PlatformAttribute(new MagicPlatform[] { })]
		public Magic.Gui.Unity.Controls.Canvas CanvasSignup;

		HealthEconomy economy;
		bool waitingForEconomy;
		
		protected override List<string> GetTags ()
		{
			List<string> tags = base.GetTags();
			string tag = "default";
			// A positive "go" credit under billing selects "coingift"; otherwise the tag is
			// "default".
			if (edition.InAppBilling && economy.GetItemCreditsById("go") > 0) {
				tag = "coingift";
			}
			// online user
			if (! aM <ProfileStore>().GetCurrentProfile().IsDefaultProfile) {
				// Non-default (online) profiles get no extra tag at all.
				tag = string.Empty;
			}
			if (! string.IsNullOrEmpty(tag)) {
				tags.Add(tag);
			}
			return tags;
		}

		protected override void BuildMenu ()
		{
			// The flag is cleared first, so each call decides afresh whether to wait.
			waitingForEconomy = false;
			if (edition.InAppBilling && ! economy.IsRunning()) {
				waitingForEconomy = true;
			} else {
				base.BuildMenu();
				int credits = economy.GetItemCreditsById("go");
				// Only the register label is checked; the login label and both buttons are
				// expected to be present with it.
				if (LabelPriceRegister != null) {
					LabelPriceRegister.A(economy.FormatCurrency(credits, true));
					LabelPriceLogin.A(economy.FormatCurrency(credits, true));
					ButtonLogin.A(string.Empty);
					ButtonRegister.A(string.Empty);
				}
				if (ButtonLogin != null) {
					ButtonRegister.aQm = delegate(Magic.Gui.Unity.Controls.Button obj) {
						// Acceptance is reset, so the terms must be accepted again on each
						// registration.
						aM <AgbMenu>().AgbAccepted = false;
						ak<AgbMenu>();
					};
					ButtonLogin.aQm = delegate(Magic.Gui.Unity.Controls.Button obj) {
						ak<LoginMenu>();
					};
				}
			}
		}
		
		public override void OnChildRemoved (ControlNode child)
		{
			base.OnChildRemoved(child);
			
			// online user no signup
			if (! aM <ProfileStore>().GetCurrentProfile().IsDefaultProfile && CanvasSignup != null) {
				CanvasSignup.IsVisible = false;
			}
			
			if (child is RegisterScreen) {
				ak <FacebookConnectHandler>();
			} else if (child is FacebookConnectHandler && (child as FacebookConnectHandler).IsConnected()) {
				ak <FacebookInviteHandler>();
			}
		}

		#region MonoBehaviour

		public override void OnActivate ()
		{
			base.OnActivate();
			
			economy = aM <HealthEconomy>();
		}
		
		public override void Tick ()
		{
			base.Tick();
			
			// The menu is rebuilt only once. The flag is cleared before BuildMenu, which sets it
			// again only if the economy is not running.
			if (waitingForEconomy && economy.IsRunning() && edition.InAppBilling) {
				waitingForEconomy = false;
				BuildMenu();
			}
		}

		#endregion
	}
}
