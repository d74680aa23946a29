using i;

namespace H {
    /// <summary>
    /// Stores the account's home location.
    /// </summary>
    public class LocationEntry : GhostData {
        public LocationEntry(int l) : base(null, "setlocation") {
            AddParameter("location", l);
        }
    }
}
