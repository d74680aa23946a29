/*
 * Sends "data" and "edition" strings to the "stats_diga" action. ParseResponse returns true when
 * the response has an error.
 */
using i;
using Startup;

namespace Client
{
    public class StatsDigaRequest : GhostData
    {
        public StatsDigaRequest(SceneState l, string m, string n) : base(l, "stats_diga")
        {
            AddParameter("data", m);
            AddParameter("edition", n);
        }

        public override bool ParseResponse()
        {
            return HasError();
        }
    }
}
