/*
 * Sends "getlocation" with no scene state and no parameters; unless the answer is an error, the
 * integer "location" result goes into Location.
 */
using i;
using Startup;

namespace Client {
    /// <summary>
    /// Fetches the account's home location (Location).
    /// </summary>
    public class LocationMessage : GhostData {
        public int Location;

        public LocationMessage() : base(null, "getlocation") {
        }

        public override bool ParseResponse() {
            if (HasError()) {
                return false;
            }
            GetResult("location", out Location);
            return true;
        }
    }
}
