using i;
using Startup;

namespace H {
    /// <summary>
    /// Registers the device for push messages: edition, language and the push token (none when
    /// the token is not valid).
    /// </summary>
    public class HU : GhostData {
        public HU(SceneState l, string m, string n, string o) : base(l, "registerpush") {
            AddParameter("edition", m);
            AddParameter("language", n);
            if (o != null) {
                AddParameter("token", o);
            }
        }
    }
}
