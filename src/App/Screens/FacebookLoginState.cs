/*
 * Facebook connect flow that sends the default and Retry login states through a bonus message
 * screen and reacts when that screen closes. A rewarded choice either advances the login or
 * restarts it with a logout, and an unrewarded one goes back. Reaching Connected queues a gift
 * popup.
 */
using Ads;
using App.Gameplay;
using App.States;
using App2;
using Core;
using Startup;

namespace App.Screens
{
	public class FacebookLoginState : FacebookConnectHandler
	{
		// constructor
		public FacebookLoginState ()
		{
		}

		public override void OnChildRemoved (ControlNode child)
		{
			base.OnChildRemoved(child);
			if (child is BonusMessageScreen) {
				BonusMessageScreen bonus = child as BonusMessageScreen;
				// State2 holds the login state SetState recorded when it opened the bonus screen.
				if (State2 == FacebookLoginBase.LoginState.Starting) {
					if (bonus.Rewarded()) {
						GetActivationLevel();
					} else {
						GetParent();
					}
				} else if (State2 == FacebookLoginBase.LoginState.Retry) {
					if (! bonus.Rewarded()) {
						GetParent();
					} else {
						// Retrying after a reward turns social login back on and calls ae on the
						// user config store. It then moves to LoggingIn and asks the Facebook
						// plugin to log out.
						aM <FacebookLoginBase>().SetShowSocialLogin(true);
						aM <UserConfigStore>().ae();
						SetState(FacebookLoginBase.LoginState.LoggingIn, GetStateMessage());
						ak <FbPluginManager>().Call("logout");
					}
				}
			}
		}

		protected override void SetState (FacebookLoginBase.LoginState state, string message)
		{
			// default(...) is the enum's zero value. Only that value and Retry are handled here,
			// and every other state goes to the base.
			if (state == default(FacebookLoginBase.LoginState) || state == FacebookLoginBase.LoginState.Retry) {
				State2 = state;
				if (aM <MultiMessageState>().IsActive()) {
					aM <MultiMessageState>().RemoveSelf();
				}
				aM <BonusMessageScreen>().Source = "gfc";
				aM <BonusMessageScreen>().Message = message;
				ak <BonusMessageScreen>();
			} else {
				base.SetState(state, message);
			}
			
			// Checked after either branch, so Connected grants the gift once the base has handled
			// the state.
			if (state == FacebookLoginBase.LoginState.Connected) {
				GrantConnectGift();
			}
		}

		void GrantConnectGift ()
		{
			int credits = aM <HealthEconomy>().GetItemCreditsLite("gfc");
			// Zero credits queue no popup. %x% in the title is replaced with the credit count.
			if (credits > 0) {
				StateNotificationPopup.NotificationItem item = new StateNotificationPopup.NotificationItem();
				item.Title = StringTable.Translate("StateNotificationPopup.LabelTitle.GiftFbConnect");
				item.Title = item.Title.Replace("%x%", credits.ToString());
				item.Description = StringTable.Translate("StateNotificationPopup.TextDesc.GiftFbConnect");
				item.IconPath = StringTable.Translate("StateNotificationPopup.IconPath.GiftFbConnect");
				aM <StateNotificationPopup>().Enqueue(item);
			}
		}
	}
}
