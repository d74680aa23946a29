/*
 * Sends "getachievements" for one nickname and, on success, turns three tuple-list results into
 * triggered achievements, tournament medals and collectibles. Each list comes from ParseInts,
 * which gH also calls for its levels. ParseInts walks the named result tuple by tuple with
 * TupleTokenizer and makes one fixed-width int array per tuple. The constructors below read those
 * arrays by position.
 */
using System.Collections.Generic;
using System.Globalization;
using i;

namespace Client {
    /// <summary>
    /// Fetches a player's achievements: triggered ones (aJU, "(id,count)"), tournament medals
    /// (aJt, "(id,count,level,track,competition)") and collectibles (aJs,
    /// "(type,count,level,index,needed,next)"); aJT is the nickname asked for.
    /// </summary>
    public class gI : GhostData {
        public string aJT;
        public List<TriggeredAchievement> aJU;
        public List<TournamentMedal> aJt;
        public List<CollectibleAchievement> aJs;

        public gI(string l) : base(null, "getachievements") {
            aJT = l;
            AddParameter("nickname", l);
        }

        public override bool ParseResponse() {
            if (HasError()) {
                return false;
            }
            // Each list is rebuilt on every parse and is empty rather than null when its result is
            // missing.
            aJU = new List<TriggeredAchievement>();
            foreach (int[] f in ParseInts(this, "triggered", 2)) {
                aJU.Add(new TriggeredAchievement(f[0], f[1]));
            }
            aJt = new List<TournamentMedal>();
            foreach (int[] f in ParseInts(this, "medals", 5)) {
                aJt.Add(new TournamentMedal(f[0], f[1], f[2], f[3], f[4]));
            }
            aJs = new List<CollectibleAchievement>();
            foreach (int[] f in ParseInts(this, "collectibles", 6)) {
                aJs.Add(new CollectibleAchievement(f[0], f[1], f[2], f[3], f[4], f[5]));
            }
            return true;
        }

        /// <summary>
        /// The tuples of result m of command l as integers, each padded to n fields.
        /// </summary>
        internal static List<int[]> ParseInts(GhostData l, string m, int n) {
            List<int[]> list = new List<int[]>();
            string s;
            // A missing or empty result yields an empty list without creating a tokenizer.
            if (!l.GetResult(m, out s) || string.IsNullOrEmpty(s)) {
                return list;
            }
            TupleTokenizer tokenizer = new TupleTokenizer(ref s);
            while (tokenizer.Next()) {
                string[] fields = TupleTokenizer.Fields(tokenizer.Current());
                // Starts as n zeros, so fields missing from a short tuple stay 0.
                int[] values = new int[n];
                // Fields beyond n are ignored, and a field that fails TryParse is left at 0. For
                // example, with n = 5, "(7,2)" gives [7,2,0,0,0]; with n = 2, "(7,x,3)" gives
                // [7,0].
                for (int i = 0; i < n && i < fields.Length; i++) {
                    int.TryParse(fields[i], NumberStyles.Integer, CultureInfo.InvariantCulture, out values[i]);
                }
                list.Add(values);
            }
            return list;
        }
    }
}
