using System.Collections.Generic;
using Magic.Game.Common.Profile;

namespace Ads {
    /// <summary>
    /// Handle calculated ranks for competition
    /// </summary>
    public class CompetitionRanks
        : Startup.SceneState {
        /// <summary>
        /// A ranking position for each competition
        /// </summary>
        public List<H.HJ> pendingEntries;

        /// <summary>
        /// cached ranks for switching profiles
        /// </summary>
        private Dictionary<string, Dictionary<int, global::Client.AchievementValue>> cachedRanks = new Dictionary<string, Dictionary<int, global::Client.AchievementValue>>();

        /// <summary>
        /// Initializes a new instance of the <see cref="CompetitionRanks"/> class.
        /// </summary>
        public CompetitionRanks() : base() {
        }

        /// <summary>
        /// Return the cached competition ranking for the current profile if we have seen this profile before, i.e. NOT for the default profile 
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public Dictionary<int, global::Client.AchievementValue> GetRanks() {
            Dictionary<int, global::Client.AchievementValue> ranks;
            // Lookup is by nickname; an unseen profile yields null.
            this.cachedRanks.TryGetValue(global::Startup.SceneState.TickGuarded<global::App.States.ProfileStore>().GetCurrentProfile().Player.Nickname, out ranks);
            return ranks;
        }

        /// <summary>
        /// Cache competition ranking for the current profile, unless it is the default profile
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public void SetRanks(Dictionary<int, global::Client.AchievementValue> ranks) {
            XmlProfile profile = global::Startup.SceneState.TickGuarded<global::App.States.ProfileStore>().GetCurrentProfile();
            // The default profile is never cached, so GetRanks returns null for it unless another
            // profile shares its nickname.
            if (profile.IsDefaultProfile) {
                global::Core.Logger.a("Trying to add competition ranks for the default profile", null);
                return;
            }
            // A later set for the same nickname replaces the earlier ranks.
            this.cachedRanks[profile.Player.Nickname] = ranks;
        }
    }
}
