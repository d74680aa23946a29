using System.Collections.Generic;
using System.Text;
using i;

namespace H {
    /// <summary>
    /// Sends the credit earned and the achievements triggered since the last send (id -> count),
    /// parameter "triggered" as tuples "(id,count)".
    /// </summary>
    public class Hb : GhostData {
        public Hb(int l, Dictionary<int, int> m) : base(null, "sendachievements") {
            AddParameter("credit", l);
            StringBuilder triggered = new StringBuilder();
            foreach (KeyValuePair<int, int> entry in m) {
                triggered.Append('(').Append(entry.Key).Append(',').Append(entry.Value).Append(')');
            }
            AddParameter("triggered", triggered.ToString());
        }
    }
}
