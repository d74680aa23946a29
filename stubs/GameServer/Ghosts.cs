// Stands in for the game's server: ghosts (the stored race records of the leaderboards) fetched by name, rank, time, best, next or own, and several at once.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace GameServer {
    public class Ghosts {
        /// <summary>Client.Ghost.GhostModes.</summary>
        private enum Mode {
            UNKNOWN = 0,
            NAME = 1,
            RANK = 2,
            TIME = 3,
            BEST = 4,
            NEXT = 5,
            OWN = 6
        }

        private readonly Server server;

        public Ghosts(Server l) {
            server = l;
            server.On("ghost", Ghost, true);
            server.On("multighost", MultiGhost, true);
        }

        /// <summary>
        /// Client.Ghost.GhostEntryData as a tuple: ghost id, race record, then the owner's setup.
        /// </summary>
        public string GhostTuple(Board board, RaceEntry entry) {
            string setup = server.Ranking.Setup(board, entry);
            return "(" + entry.GhostId.ToString(CultureInfo.InvariantCulture) + "," + Tuples.Field(entry.Data) + "," + setup.Substring(1);
        }

        /// <summary>
        /// The caller's own setup on the board (rank 0 and no time when there is no entry).
        /// </summary>
        private string OwnSetup(Board board, Account account) {
            RaceEntry own = Ranking.Find(board, account.Name);
            return own != null ? server.Ranking.Setup(board, own) : server.Ranking.SetupOf(account.Name, 0, 0, 0, -1f, 0);
        }

        private static int Number(string digits) {
            return digits.Length == 0 ? 0 : int.Parse(digits, CultureInfo.InvariantCulture);
        }

        private void Ghost(Call call, Reply reply) {
            Board board = server.Ranking.Open(call, reply, false);
            if (board == null) {
                return;
            }
            if (board.Entries.Count == 0) {
                // No one has raced here yet: a ghost without a record, which the client skips.
                string setup = OwnSetup(board, call.Account);
                reply.Add("ghost", "(0,," + setup.Substring(1));
                reply.Add("rank", setup);
                return;
            }
            List<RaceEntry> entries = board.Entries;
            RaceEntry own = Ranking.Find(board, call.Account.Name);
            string name = call.Text("name");
            RaceEntry ghost = null;
            switch ((Mode)call.Int("mode")) {
                case Mode.NAME:
                    ghost = Ranking.Find(board, name);
                    break;
                case Mode.RANK:
                    int rank;
                    int.TryParse(name, NumberStyles.Integer, CultureInfo.InvariantCulture, out rank);
                    ghost = entries[Math.Max(0, Math.Min(entries.Count, rank) - 1)];
                    break;
                case Mode.TIME:
                    int time;
                    if (!int.TryParse(name, NumberStyles.Integer, CultureInfo.InvariantCulture, out time)) {
                        // As the ghost screen takes it: "m:ss.t" (minutes, seconds, tenths).
                        Match m = Regex.Match(name, "^(\\d{0,2}):(\\d{0,2}).?(\\d?)$");
                        time = m.Success ? (Number(m.Groups[1].Value) * 60 + Number(m.Groups[2].Value)) * 1000 + Number(m.Groups[3].Value) * 100 : 0;
                    }
                    // The slowest entry that is still at least as fast as the time asked for.
                    ghost = entries.FindLast(e => e.Time > 0 && e.Time <= time) ?? entries[0];
                    break;
                case Mode.NEXT:
                    int index = own == null ? entries.Count : entries.IndexOf(own);
                    ghost = entries[Math.Max(0, index - 1)];
                    break;
                case Mode.OWN:
                    ghost = own;
                    break;
                default:
                    ghost = entries[0];
                    break;
            }
            if (ghost == null) {
                reply.Fail(ErrorCode.INVALIDPARAMETER, "no ghost of " + (call.Int("mode") == (int)Mode.OWN ? call.Account.Name : name) + " on this track");
                return;
            }
            reply.Add("ghost", GhostTuple(board, ghost));
            reply.Add("rank", OwnSetup(board, call.Account));
        }

        /// <summary>
        /// Up to maxghosts ghosts of other players: the nearest ahead of the caller first, then the
        /// nearest behind.
        /// </summary>
        private void MultiGhost(Call call, Reply reply) {
            Board board = server.Ranking.Open(call, reply, false);
            if (board == null) {
                return;
            }
            List<RaceEntry> entries = board.Entries;
            RaceEntry own = Ranking.Find(board, call.Account.Name);
            int at = own == null ? entries.Count : entries.IndexOf(own);
            List<RaceEntry> picked = new List<RaceEntry>();
            int max = Math.Max(0, call.Int("maxghosts"));
            for (int i = at - 1; i >= 0 && picked.Count < max; i--) {
                picked.Add(entries[i]);
            }
            for (int i = at + 1; i < entries.Count && picked.Count < max; i++) {
                picked.Add(entries[i]);
            }
            StringBuilder text = new StringBuilder();
            foreach (RaceEntry entry in picked) {
                text.Append(GhostTuple(board, entry));
            }
            reply.Add("ghosts", text.ToString());
            reply.Add("rank", OwnSetup(board, call.Account));
        }
    }
}
