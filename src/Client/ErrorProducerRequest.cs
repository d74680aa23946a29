/*
 * Calls the server's "errorproducer" action, with or without an error code. ParseResponse returns
 * true exactly when the response carries an error.
 */
using i;
using Startup;

namespace Client
{
    public class ErrorProducerRequest : GhostData
    {
        public ErrorProducerRequest(SceneState l) : base(l, "errorproducer")
        {
        }

        public ErrorProducerRequest(SceneState l, int m) : base(l, "errorproducer")
        {
            AddParameter("errorcode", m);
        }

        public override bool ParseResponse()
        {
            return HasError();
        }
    }
}
