using i;
using Startup;

namespace Client {
    /// <summary>
    /// Asks the server for the player's country (ajc, the country code of the caller's address).
    /// </summary>
    public class gl : GhostData {
        public string ajc;

        public gl() : base(null, "country") {
        }

        public override bool ParseResponse() {
            if (HasError()) {
                return false;
            }
            GetResult("country", out ajc);
            return true;
        }
    }
}
