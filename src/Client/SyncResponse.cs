using System;
using System.Collections.Generic;
using i;
using Magic.Game.Common.Online;

namespace Client {
    /// <summary>
    /// Fetches the profile parts stored on the server (Properties: one value per Property, the
    /// result key being the lower-case property name).
    /// </summary>
    public class SyncResponse : GhostData {
        public Dictionary<Property, string> Properties = new Dictionary<Property, string>();

        public SyncResponse() : base(null, "getsettings") {
        }

        public override bool ParseResponse() {
            Properties.Clear();
            if (HasError()) {
                return false;
            }
            foreach (Property property in Enum.GetValues(typeof(Property))) {
                string value;
                if (GetResult(property.ToString().ToLower(), out value)) {
                    Properties[property] = value;
                }
            }
            return true;
        }
    }
}
