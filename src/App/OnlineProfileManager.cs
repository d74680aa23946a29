/*
 * Profile store that queues a gift popup for the online-user reward whenever a login or a
 * credential update returns a non-default profile.
 */
using UnityEngine;

using App.Gameplay;
using App.States;
using App2;
using Startup;

namespace App
{
	public class OnlineProfileManager : ProfileStore
	{
		public override Magic.Game.Common.Profile.XmlProfile LoginOrCreate (string user, string password)
		{
			Magic.Game.Common.Profile.XmlProfile profile = base.LoginOrCreate(user, password);
			// Default profiles get no gift. Each call that returns a non-default profile tries to
			// grant it again.
			if (! profile.IsDefaultProfile) {
				GrantOnlineGift();
			}
			return profile;
		}

		public override Magic.Game.Common.Profile.XmlProfile UpdateCurrentCredentials (string user, string password)
		{
			Magic.Game.Common.Profile.XmlProfile profile = base.UpdateCurrentCredentials(user, password);
			if (! profile.IsDefaultProfile) {
				GrantOnlineGift();
			}
			return profile;
		}

		void GrantOnlineGift ()
		{
			int credits = SceneState.aM <HealthEconomy>().GetItemCreditsLite("go");
			// A credit value of zero or less queues nothing. The %x% placeholder in the title
			// becomes the credit count, so 50 credits turns "%x%" into "50".
			if (credits > 0) {
				StateNotificationPopup.NotificationItem item = new StateNotificationPopup.NotificationItem();
				item.Title = StringTable.Translate("StateNotificationPopup.LabelTitle.GiftOnlineUser");
				item.Title = item.Title.Replace("%x%", credits.ToString());
				item.Description = StringTable.Translate("StateNotificationPopup.TextDesc.GiftOnlineUser");
				item.IconPath = StringTable.Translate("StateNotificationPopup.IconPath.GiftOnlineUser");
				SceneState.aM <StateNotificationPopup>().Enqueue(item);
			}
		}
	}
}
