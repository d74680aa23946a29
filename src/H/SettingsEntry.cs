using System.Collections.Generic;
using i;
using Magic.Game.Common.Online;

namespace H {
    /// <summary>
    /// Stores one profile part on the server, under the lower-case property name.
    /// </summary>
    public class SettingsEntry : GhostData {
        private readonly List<string> keys = new List<string>();

        public SettingsEntry(Property l, string m) : base(null, "setsettings") {
            string key = l.ToString().ToLower();
            keys.Add(key);
            AddParameter(key, m);
        }

        /// <summary>
        /// The property names sent.
        /// </summary>
        public List<string> GetKeys() {
            return keys;
        }
    }
}
