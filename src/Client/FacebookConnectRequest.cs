/*
 * Sends a Facebook id and name as "fbid" and "fbname", passing no scene state to the base, and
 * keeps both for callers to read. ParseResponse returns HasError, so it is true when the response
 * has an error.
 */
using i;

namespace Client
{
    public class FacebookConnectRequest : GhostData
    {
        private string fbId;

        private string fbName;

        public FacebookConnectRequest(string l, string m) : base(null, "facebookconnect")
        {
            SetFbId(l);
            AddParameter("fbid", l);
            SetFbName(m);
            AddParameter("fbname", m);
        }

        public string FbId()
        {
            return fbId;
        }

        private void SetFbId(string l)
        {
            fbId = l;
        }

        public string FbName()
        {
            return fbName;
        }

        private void SetFbName(string l)
        {
            fbName = l;
        }

        public override bool ParseResponse()
        {
            return HasError();
        }
    }
}
