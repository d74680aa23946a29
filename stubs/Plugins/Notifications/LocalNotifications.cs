// Stands in for the local-notification native plugins (Android alarms, iOS local notifications). Nothing is shown on a desktop: it keeps the pending notifications by request code.
using System;
using System.Collections.Generic;

namespace Plugins.Notifications {
    public static class LocalNotifications {
        public class Pending {
            public int RequestCode;
            public DateTime FireTime;
            public string Ticker;
            public string Title;
            public string Message;
        }

        public static readonly List<Pending> Scheduled = new List<Pending>();

        public static void Schedule(int requestCode, int seconds, string ticker, string title, string message) {
            Cancel(requestCode);
            Scheduled.Add(new Pending { RequestCode = requestCode, FireTime = DateTime.UtcNow.AddSeconds(seconds), Ticker = ticker, Title = title, Message = message });
        }

        public static void Cancel(int requestCode) {
            Scheduled.RemoveAll(p => p.RequestCode == requestCode);
        }
    }
}
