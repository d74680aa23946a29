using System.Collections.Generic;
using System.Globalization;
using App.Gameplay;
using Magic.Game.Common.User;
using Startup;

namespace Ads
{
    /// <summary>
    /// Keeps the current player's ad and race statistics (DIGA data) until they reach the game
    /// server. Each player's data is kept in the user config's ProfileStats as one entry
    /// "&lt;player key&gt;\t&lt;data&gt;"; the data is its records joined by '|', each record ';'-separated
    /// fields starting with its kind ("ad" or "race").
    /// </summary>
    public class DigaDataStore
    {
        private const char KeySeparator = '\t';
        private const char RecordSeparator = '|';

        private string playerKey;
        private readonly Records records = new Records();

        /// <summary>
        /// Switches to the data of another player: a registered player by nickname, or the
        /// device's guest player. The data of the previous player stays in the user config.
        /// </summary>
        public void A(string player, bool registered)
        {
            string key = (registered ? "player:" : "guest:") + player;
            if (key == playerKey)
            {
                return;
            }
            if (playerKey != null)
            {
                b();
            }
            playerKey = key;
            records.Lines.Clear();
            string stored = FindEntry(SceneState.aM<UserConfigStore>().GetConfig().ProfileStats);
            if (!string.IsNullOrEmpty(stored))
            {
                records.Lines.AddRange(stored.Substring(key.Length + 1).Split(RecordSeparator));
            }
        }

        /// <summary>
        /// Clears the stored data.
        /// </summary>
        public void A()
        {
            records.Lines.Clear();
        }

        /// <summary>
        /// The data new statistics are added to.
        /// </summary>
        public Records a()
        {
            return records;
        }

        /// <summary>
        /// The request that sends the stored data for this edition, or null when there is none.
        /// </summary>
        public Client.StatsDigaRequest A(SceneState owner)
        {
            if (records.Lines.Count == 0)
            {
                return null;
            }
            return new Client.StatsDigaRequest(owner, string.Join(RecordSeparator.ToString(), records.Lines), SceneState.aM<AppSettings>().edition.Id);
        }

        /// <summary>
        /// Writes the data into the user config (which the caller saves).
        /// </summary>
        public void b()
        {
            if (playerKey == null)
            {
                return;
            }
            List<string> stats = SceneState.aM<UserConfigStore>().GetConfig().ProfileStats;
            string stored = FindEntry(stats);
            if (stored != null)
            {
                stats.Remove(stored);
            }
            if (records.Lines.Count > 0)
            {
                stats.Add(playerKey + KeySeparator + string.Join(RecordSeparator.ToString(), records.Lines));
            }
        }

        private string FindEntry(List<string> stats)
        {
            return stats.Find(e => e.StartsWith(playerKey + KeySeparator));
        }

        /// <summary>
        /// The collected statistics, one line per record.
        /// </summary>
        public class Records
        {
            internal readonly List<string> Lines = new List<string>();

            /// <summary>
            /// Adds how long a slot's banner was seen per share bucket:
            /// "ad;slot;group;banner;s0;s1;s2;s3;s4" (seconds). Slots never seen add nothing.
            /// </summary>
            public void A(AdSlotBase slot)
            {
                List<string> fields = new List<string> { "ad", Text(slot.Id), Text(slot.AdGroup.Id), Text(slot.AdGroup.BannerId) };
                float total = 0f;
                foreach (float seconds in slot.SecondsSeen)
                {
                    total += seconds;
                    fields.Add(seconds.ToString("0.##", CultureInfo.InvariantCulture));
                }
                if (total > 0f)
                {
                    Lines.Add(string.Join(";", fields));
                }
            }

            /// <summary>
            /// Adds a finished race: "race;" and the values in the order given.
            /// </summary>
            public void A(int trackId, int contextId, int weather, GameMode gameMode, RaceType raceType, int raceTime, int switches, int finished, int hasGolden, int isMulti, int bestDistance, int ghostsOvertaken, int eventCoins)
            {
                int[] values = { trackId, contextId, weather, (int) gameMode, (int) raceType, raceTime, switches, finished, hasGolden, isMulti, bestDistance, ghostsOvertaken, eventCoins };
                List<string> fields = new List<string> { "race" };
                foreach (int value in values)
                {
                    fields.Add(Text(value));
                }
                Lines.Add(string.Join(";", fields));
            }

            private static string Text(int value)
            {
                return value.ToString(CultureInfo.InvariantCulture);
            }
        }
    }
}
