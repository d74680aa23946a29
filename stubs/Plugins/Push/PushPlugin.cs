// Stands in for the push-notification native plugins (Google Cloud Messaging on Android, Apple push on iOS). Registration answers at once with a token derived from the device id (and the sender id when one is given).
using System;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace Plugins.Push {
    public static class PushPlugin {
        /// <summary>Answers "register;&lt;token&gt;", or "general;error" when Android registration has no sender id.</summary>
        public static void Register(string platform, string senderId, Action<string> reply) {
            if (platform == "android" && string.IsNullOrEmpty(senderId)) {
                reply("general;error");
                return;
            }
            string source = platform + ":" + senderId + ":" + SystemInfo.deviceUniqueIdentifier;
            byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(source));
            reply("register;" + Convert.ToHexString(hash).ToLowerInvariant());
        }
    }
}
