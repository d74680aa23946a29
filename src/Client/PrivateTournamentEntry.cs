using i;
using Startup;

namespace Client {
    /// <summary>
    /// Submits a private tournament race; answers like TournamentEntry.
    /// </summary>
    public class PrivateTournamentEntry : TournamentEntry {
        public PrivateTournamentEntry(SceneState l, TournamentEntry.TournamentEntryData m, int n) : base(l, "privatetournamententry", m) {
            AddParameter("startposition", n);
        }
    }
}
