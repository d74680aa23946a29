using System.Collections.Generic;
using App.Gameplay;
using App2;
using Magic.Game.Common.User;
using Startup;

/// <summary>
/// Schedules local notifications by id. Each id keeps its request code and texts in the user
/// config, so it can be cancelled or scheduled again after a restart. The texts are the string
/// table entries "Notification.&lt;id&gt;.Ticker", ".Title" and ".Message".
/// </summary>
public class NotificationScheduler : SceneState
{
    /// <summary>
    /// Shows the notification id in the given number of seconds, replacing one already pending.
    /// </summary>
    public void Schedule(string id, int seconds)
    {
        UserConfigStore store = SceneState.Get<UserConfigStore>();
        XmlUserConfig config = store.GetConfig();
        ScheduledNotification notification = config.ScheduledNotifications.Find(n => n.Id == id);
        if (notification == null)
        {
            int requestCode = 1;
            foreach (ScheduledNotification n in config.ScheduledNotifications)
            {
                if (n.RequestCode >= requestCode)
                {
                    requestCode = n.RequestCode + 1;
                }
            }
            string key = "Notification." + id;
            notification = new ScheduledNotification(id, requestCode, StringTable.Translate(key + ".Ticker"), StringTable.Translate(key + ".Title"), StringTable.Translate(key + ".Message"));
            config.ScheduledNotifications.Add(notification);
            store.SaveConfig();
        }
        List<string> texts = notification.GetTranslations();
        Core.Logger.L(LogCat.PLUGINS, "notification " + id + " in " + seconds + " s");
        Plugins.Notifications.LocalNotifications.Schedule(notification.RequestCode, seconds, texts[0], texts[1], texts[2]);
    }

    public void Cancel(string id)
    {
        UserConfigStore store = SceneState.Get<UserConfigStore>();
        XmlUserConfig config = store.GetConfig();
        ScheduledNotification notification = config.ScheduledNotifications.Find(n => n.Id == id);
        if (notification == null)
        {
            return;
        }
        Core.Logger.L(LogCat.PLUGINS, "notification " + id + " cancelled");
        Plugins.Notifications.LocalNotifications.Cancel(notification.RequestCode);
        config.ScheduledNotifications.Remove(notification);
        store.SaveConfig();
    }
}
