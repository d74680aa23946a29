// Stands in for the game's server: race entries, leaderboards (global, friends, Facebook friends), ranks, private tournaments and achievements.
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace GameServer {
    public class RaceEntry {
        public string Player;
        public int Time;
        public int Bike;
        public int Credit;
        /// <summary>The race record as the client sends it (base64); it is the ghost.</summary>
        public string Data;
        public int GhostId;
        public long Utc;
    }

    public class Board {
        public int RaceId;
        public List<RaceEntry> Entries = new List<RaceEntry>();
    }

    public class PrivateTournament {
        public int Id;
        public string Owner;
        public long Start;
        public int Duration;
        public string Properties;
    }

    public class RankingData {
        public int NextGhostId = 1;
        /// <summary>Board key ("q:track:weather:gamemode", "t:tournament", "pt:tournament") -> entries.</summary>
        public Dictionary<string, Board> Boards = new Dictionary<string, Board>();
        /// <summary>Session -> the entry sent by tournamententry, filed by the next command that names its board.</summary>
        public Dictionary<string, RaceEntry> Pending = new Dictionary<string, RaceEntry>();
        /// <summary>Account key -> achievement id -> triggered value.</summary>
        public Dictionary<string, Dictionary<int, int>> Achievements = new Dictionary<string, Dictionary<int, int>>();
        public Dictionary<int, PrivateTournament> PrivateTournaments = new Dictionary<int, PrivateTournament>();
    }

    public class Ranking {
        private const string FileName = "ranking.json";
        private const int TopCount = 10;
        private readonly Server server;
        public RankingData Data;

        public Ranking(Server l) {
            server = l;
            Data = JsonFile.Load<RankingData>(server.DataFolder, FileName);
            server.On("tournamententry", TournamentEntry, true);
            server.On("privatetournamententry", PrivateTournamentEntry, true);
            server.On("qualifyingentry", QualifyingEntry, true);
            server.On("raceresult", RaceResult, true);
            server.On("privatetournamentresult", PrivateTournamentResult, true);
            server.On("friendranking", FriendRanking, true);
            server.On("getranks", GetRanks, true);
            server.On("createprivatetournament", CreatePrivateTournament, true);
            server.On("deleteprivatetournament", DeletePrivateTournament, true);
            server.On("sendachievements", SendAchievements, true);
            server.On("getachievements", GetAchievements, false);
            server.On("achievementlevels", AchievementLevels, false);
        }

        public void Save() {
            JsonFile.Save(server.DataFolder, FileName, Data);
        }

        public void Rename(string oldName, string newName) {
            foreach (Board board in Data.Boards.Values) {
                foreach (RaceEntry entry in board.Entries) {
                    if (Accounts.Key(entry.Player) == Accounts.Key(oldName)) {
                        entry.Player = newName;
                    }
                }
            }
            Dictionary<int, int> achievements;
            if (Data.Achievements.TryGetValue(Accounts.Key(oldName), out achievements)) {
                Data.Achievements.Remove(Accounts.Key(oldName));
                Data.Achievements[Accounts.Key(newName)] = achievements;
            }
        }

        /// <summary>
        /// The board a call names: position/weather/gamemode for qualifying, startposition (and
        /// private) for tournaments; null when it names none.
        /// </summary>
        public string BoardKey(Call call, bool privateTournament, out int raceId) {
            if (call.Has("position")) {
                raceId = call.Int("position");
                return "q:" + raceId + ":" + call.Int("weather") + ":" + call.Int("gamemode");
            }
            if (call.Has("startposition")) {
                raceId = call.Int("startposition");
                bool isPrivate = call.Has("private") ? call.Bool("private") : privateTournament;
                return (isPrivate ? "pt:" : "t:") + raceId;
            }
            raceId = 0;
            return null;
        }

        /// <summary>
        /// The board of a call with the caller's pending entry filed into it.
        /// </summary>
        public Board Open(Call call, Reply reply, bool privateTournament) {
            int raceId;
            string key = BoardKey(call, privateTournament, out raceId);
            if (key == null) {
                reply.Fail(ErrorCode.INVALIDPARAMETER, "no track or tournament given");
                return null;
            }
            // A private tournament's board is open only while the tournament created for it is kept.
            if (key.StartsWith("pt:", System.StringComparison.Ordinal) && !Data.PrivateTournaments.ContainsKey(raceId)) {
                Data.Pending.Remove(call.Session);
                reply.Fail(ErrorCode.INVALIDPARAMETER, "no private tournament " + raceId);
                return null;
            }
            Board board;
            if (!Data.Boards.TryGetValue(key, out board)) {
                board = new Board { RaceId = raceId };
                Data.Boards[key] = board;
            }
            RaceEntry pending;
            if (call.Session.Length > 0 && Data.Pending.TryGetValue(call.Session, out pending)) {
                Data.Pending.Remove(call.Session);
                RaceEntry old = Find(board, pending.Player);
                if (old == null) {
                    board.Entries.Add(pending);
                } else if (pending.Time < old.Time) {
                    board.Entries[board.Entries.IndexOf(old)] = pending;
                }
            }
            // Every submitted value is a result (a Points race submits negative ones): the lower first.
            board.Entries.Sort((a, b) => a.Time != b.Time ? a.Time.CompareTo(b.Time) : a.Utc.CompareTo(b.Utc));
            return board;
        }

        /// <summary>
        /// A shorter time is better; no time (0 or less) is worst.
        /// </summary>
        public static bool Better(int a, int b) {
            if (a <= 0) {
                return false;
            }
            return b <= 0 || a < b;
        }

        public static RaceEntry Find(Board board, string player) {
            return board.Entries.Find(e => Accounts.Key(e.Player) == Accounts.Key(player));
        }

        /// <summary>
        /// Client.QualifyingEntry.RaceSetupInfo as a tuple: name, rank, time, wins, edition,
        /// location, social name, percent, bike.
        /// </summary>
        public string Setup(Board board, RaceEntry entry) {
            int rank = board.Entries.IndexOf(entry) + 1;
            float percent = board.Entries.Count == 0 ? -1f : rank * 100f / board.Entries.Count;
            return SetupOf(entry.Player, rank, entry.Time, 0, percent, entry.Bike);
        }

        public string SetupOf(string player, int rank, int time, int wins, float percent, int bike) {
            Account account = server.Accounts.Find(player);
            return Tuples.Make(player, rank, time, wins, account == null ? string.Empty : account.Edition, account == null ? 0 : account.Location,
                account == null ? string.Empty : account.FbName, percent.ToString("0.#", CultureInfo.InvariantCulture), bike);
        }

        private string List(Board board, IEnumerable<RaceEntry> entries) {
            StringBuilder text = new StringBuilder();
            foreach (RaceEntry entry in entries) {
                text.Append(Setup(board, entry));
            }
            return text.ToString();
        }

        /// <summary>
        /// The best entries, and the caller's own after them when it is not among them.
        /// </summary>
        private string Global(Board board, Account account) {
            List<RaceEntry> entries = board.Entries.GetRange(0, System.Math.Min(TopCount, board.Entries.Count));
            RaceEntry own = Find(board, account.Name);
            if (own != null && !entries.Contains(own)) {
                entries.Add(own);
            }
            return List(board, entries);
        }

        private string Friends(Board board, Account account, System.Predicate<Account> isFriend) {
            return List(board, board.Entries.FindAll(e => {
                Account player = server.Accounts.Find(e.Player);
                return Accounts.Key(e.Player) == Accounts.Key(account.Name) || (player != null && isFriend(player));
            }));
        }

        private RaceEntry NewEntry(Call call, Reply reply) {
            if (call.Text("data").Length == 0) {
                reply.Fail(ErrorCode.INVALIDPARAMETER, "race data missing");
                return null;
            }
            return new RaceEntry {
                Player = call.Account.Name, Time = call.Int("time"), Bike = call.Int("bike"), Credit = call.Int("credit"),
                Data = call.Text("data"), GhostId = Data.NextGhostId++, Utc = JsonFile.NowMs()
            };
        }

        private static void EntryAnswer(Reply reply) {
            reply.Add("track", string.Empty);
            reply.Add("weather", string.Empty);
            reply.Add("errors", string.Empty);
            reply.Add("shared", string.Empty);
            reply.Add("unlocked", string.Empty);
        }

        /// <summary>
        /// The entry waits for the next command of the session that names its board
        /// (qualifyingentry, raceresult, ...), since the entry itself names none.
        /// </summary>
        private void TournamentEntry(Call call, Reply reply) {
            RaceEntry entry = NewEntry(call, reply);
            if (entry == null) {
                return;
            }
            Data.Pending[call.Session] = entry;
            EntryAnswer(reply);
        }

        private void PrivateTournamentEntry(Call call, Reply reply) {
            RaceEntry entry = NewEntry(call, reply);
            if (entry == null) {
                return;
            }
            Data.Pending[call.Session] = entry;
            if (Open(call, reply, true) == null) {
                return;
            }
            EntryAnswer(reply);
        }

        private void QualifyingEntry(Call call, Reply reply) {
            Board board = Open(call, reply, false);
            if (board == null) {
                return;
            }
            reply.Add("global", Global(board, call.Account));
            reply.Add("friends", Friends(board, call.Account, server.Duels.FriendTest(call.Account)));
        }

        private void RaceResult(Call call, Reply reply) {
            Board board = Open(call, reply, false);
            if (board == null) {
                return;
            }
            // The entry: its credit and the seconds left to race on it (more than the 660 the
            // client races at most on one entry).
            reply.Add("credit", 1);
            reply.Add("time", 900);
            RaceEntry own = Find(board, call.Account.Name);
            if (own != null) {
                reply.Add("record", own.Data);
                reply.Add("rank", Setup(board, own));
            }
        }

        private void PrivateTournamentResult(Call call, Reply reply) {
            Board board = Open(call, reply, true);
            if (board == null) {
                return;
            }
            reply.Add("ranking", List(board, board.Entries));
        }

        /// <summary>
        /// The board among the players whose Facebook ids are listed, and the caller.
        /// </summary>
        private void FriendRanking(Call call, Reply reply) {
            Board board = Open(call, reply, false);
            if (board == null) {
                return;
            }
            HashSet<string> ids = new HashSet<string>(call.Text("friends").Split(','));
            reply.Add("ranking", Friends(board, call.Account, a => a.FbId.Length > 0 && ids.Contains(a.FbId)));
        }

        /// <summary>
        /// (race id, rank, time) for every board the caller has an entry on.
        /// </summary>
        private void GetRanks(Call call, Reply reply) {
            StringBuilder text = new StringBuilder();
            foreach (Board board in Data.Boards.Values) {
                RaceEntry own = Find(board, call.Account.Name);
                if (own != null) {
                    text.Append(Tuples.Make(board.RaceId, board.Entries.IndexOf(own) + 1, own.Time));
                }
            }
            reply.Add("ranks", text.ToString());
        }

        private void CreatePrivateTournament(Call call, Reply reply) {
            int id = call.Int("tournamentid");
            PrivateTournament existing;
            if (Data.PrivateTournaments.TryGetValue(id, out existing) && Accounts.Key(existing.Owner) != Accounts.Key(call.Account.Name)) {
                reply.Fail(ErrorCode.INVALIDPARAMETER, "tournament " + id + " belongs to another player");
                return;
            }
            if (call.Int("duration") <= 0) {
                reply.Fail(ErrorCode.INVALIDPARAMETER, "invalid duration");
                return;
            }
            Data.PrivateTournaments[id] = new PrivateTournament {
                Id = id, Owner = call.Account.Name, Start = call.Long("starttime"), Duration = call.Int("duration"), Properties = call.Text("properties")
            };
        }

        private void DeletePrivateTournament(Call call, Reply reply) {
            int id = call.Int("ptid");
            PrivateTournament existing;
            if (!Data.PrivateTournaments.TryGetValue(id, out existing) || Accounts.Key(existing.Owner) != Accounts.Key(call.Account.Name)) {
                reply.Fail(ErrorCode.INVALIDPARAMETER, "no tournament " + id + " of yours");
                return;
            }
            Data.PrivateTournaments.Remove(id);
            Data.Boards.Remove("pt:" + id);
        }

        private void SendAchievements(Call call, Reply reply) {
            if (call.Int("credit") <= 0) {
                reply.Fail(ErrorCode.INVALIDCREDIT, "invalid credit");
                return;
            }
            Dictionary<int, int> triggered;
            if (!Data.Achievements.TryGetValue(Accounts.Key(call.Account.Name), out triggered)) {
                triggered = new Dictionary<int, int>();
                Data.Achievements[Accounts.Key(call.Account.Name)] = triggered;
            }
            foreach (string[] fields in Tuples.Parse(call.Text("triggered"))) {
                triggered[Tuples.Int(fields, 0)] = Tuples.Int(fields, 1);
            }
        }

        /// <summary>
        /// The triggered achievements the player sent; medals and collectibles are not kept by
        /// this server, so their lists are empty.
        /// </summary>
        private void GetAchievements(Call call, Reply reply) {
            if (server.Accounts.Find(call.Text("nickname")) == null) {
                reply.Fail(ErrorCode.INVALIDPARAMETER, "unknown player " + call.Text("nickname"));
                return;
            }
            StringBuilder text = new StringBuilder();
            Dictionary<int, int> triggered;
            if (Data.Achievements.TryGetValue(Accounts.Key(call.Text("nickname")), out triggered)) {
                foreach (KeyValuePair<int, int> entry in triggered) {
                    text.Append(Tuples.Make(entry.Key, entry.Value));
                }
            }
            reply.Add("triggered", text.ToString());
            reply.Add("medals", string.Empty);
            reply.Add("collectibles", string.Empty);
        }

        private void AchievementLevels(Call call, Reply reply) {
            reply.Add("levels", string.Empty);
        }
    }
}
