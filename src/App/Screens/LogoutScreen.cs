/*
 * Facebook post handler that replaces the starting and retry login states with a bonus prompt and
 * acts on the player's answer. SetState opens BonusMessageScreen with source gfp and keeps the
 * state in State2. When that child is removed, OnChildRemoved branches on State2 and on whether
 * the player took the reward. A successful post queues a gift notification before the base success
 * handling runs.
 */
using Ads;
using App.Gameplay;
using App.States;
using App2;
using Core;

namespace App.Screens
{
    public class LogoutScreen : FacebookPostHandler
    {
        // -------------------------------------------------------------------------------------------- public: E
        public override void OnChildRemoved(ControlNode child)
        {
            base.OnChildRemoved(child);

            if (child is BonusMessageScreen)
            {
                var bonus = child as BonusMessageScreen;

                switch (State2)
                {
                    case FacebookLoginBase.LoginState.Starting: // gift fb
                        {
                            if (bonus.Rewarded())
                            {
                                this.GetActivationLevel();
                            }
                            else
                            {
                                this.GetParent();
                            }

                            break;
                        }
                    // In the retry state, taking the reward hides the social login canvases, saves
                    // the user config and switches to LoggingIn, then calls logout on the Facebook
                    // plugin. SetState passes LoggingIn to the base class because it is neither
                    // starting nor retry.
                    case FacebookLoginBase.LoginState.Retry: // fb connect for avatar create
                        {
                            if (!bonus.Rewarded())
                            {
                                this.GetParent();
                            }
                            else
                            {
                                // disables avatar create and login modal canvases
                                TickGuarded<FacebookLoginBase>().SetShowSocialLogin(true);

                                // reset
                                TickGuarded<UserConfigStore>().SaveConfig();

                                // connect FB
                                this.SetState(FacebookLoginBase.LoginState.LoggingIn, this.GetStateMessage());

                                this.PreUpdate<FbPluginManager>().Call("logout");
                            }
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Starting and Retry never reach the base class here. Any active MultiMessageState is
        /// removed first, and then the bonus prompt opens with the given message as its text.
        /// </summary>
        protected override void SetState(FacebookLoginBase.LoginState state, string message)
        {
            // init
            if (state == FacebookLoginBase.LoginState.Starting || state == FacebookLoginBase.LoginState.Retry)
            {
                this.State2 = state;

                if (TickGuarded<MultiMessageState>().IsActive())
                {
                    TickGuarded<MultiMessageState>().RemoveSelf();
                }

                TickGuarded<BonusMessageScreen>().Source = "gfp";
                TickGuarded<BonusMessageScreen>().Message = message;

                this.PreUpdate<BonusMessageScreen>();
            }
            else
            {
                base.SetState(state, message);
            }
        }

        // -------------------------------------------------------------------------------------------- private: B
        protected override void HandleSuccess()
        {
            // The gift notification is queued before the base handling runs.
            this.ShowGiftNotification();

            base.HandleSuccess();
        }

        // -------------------------------------------------------------------------------------------- private: A
        private void ShowGiftNotification()
        {
            // The credits for gfp decide the notification: zero or less queues nothing. Otherwise
            // %x% in the translated title becomes the credit count, so 50 credits put 50 into the
            // title.
            int credits = TickGuarded<HealthEconomy>().GetItemCreditsLite("gfp");

            if (credits > 0)
            {
                var item = new StateNotificationPopup.NotificationItem();
                item.Title = StringTable.Translate("StateNotificationPopup.LabelTitle.GiftFbPost");
                item.Title = item.Title.Replace("%x%", credits.ToString());
                item.Description = StringTable.Translate("StateNotificationPopup.TextDesc.GiftFbPost");
                item.IconPath = StringTable.Translate("StateNotificationPopup.IconPath.GiftFbPost");

                TickGuarded<StateNotificationPopup>().Enqueue(item);
            }
        }
    }
}
