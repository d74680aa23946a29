/*
 * Sends a private tournament id as "ptid" to delete it, and succeeds when the response has no
 * error.
 */
using i;
using Startup;

namespace Client
{
    public class DeletePrivateTournamentRequest : GhostData
    {
        public DeletePrivateTournamentRequest(SceneState l, int m) : base(l, "deleteprivatetournament")
        {
            AddParameter("ptid", m);
        }

        public override bool ParseResponse()
        {
            return !HasError();
        }
    }
}
