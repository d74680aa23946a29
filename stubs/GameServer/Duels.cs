// Stands in for the game's server: friend duels (challenge, answer, result, replay, stats), public duels and their ranking, friends, groups and player search.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace GameServer {
    public class Duel {
        public int Id;
        public string Inviter;
        public string Invitee;
        public int Track;
        public int GameMode;
        public int Weather;
        /// <summary>0 open, 1 accepted, 2 finished, 3 declined.</summary>
        public int State;
        public bool InviterPlayed;
        public bool InviteePlayed;
        public int InviterTime;
        public int InviteeTime;
        public string InviterGhost = string.Empty;
        public string InviteeGhost = string.Empty;
        public int InviterGhostId;
        public int InviteeGhostId;
        public long Utc;
    }

    public class PublicDuel {
        public int Id;
        public string Player;
        public string Opponent;
        public int Track;
        public int GameMode;
        public int Weather;
        public int OpponentTime;
        public string OpponentGhost;
        public int OpponentGhostId;
        public bool Played;
        public int Time;
        public bool Won;
        public long Utc;
    }

    public class Group {
        public int Id;
        public string Name;
        public string Owner;
        public List<string> Members = new List<string>();
    }

    public class DuelsData {
        public int NextDuelId = 1;
        public int NextGroupId = 1;
        public List<Duel> Duels = new List<Duel>();
        public List<PublicDuel> PublicDuels = new List<PublicDuel>();
        public List<Group> Groups = new List<Group>();
        /// <summary>Account key -> names of its friends.</summary>
        public Dictionary<string, List<string>> Friends = new Dictionary<string, List<string>>();
    }

    public class Duels {
        private const string FileName = "duels.json";
        private const int MaxOpenChallenges = 3;
        private const int TopCount = 10;
        /// <summary>Client.gq.gR: the state of a member who is in the list.</summary>
        private const int MemberState = 3;
        private readonly Server server;
        public DuelsData Data;

        public Duels(Server l) {
            server = l;
            Data = JsonFile.Load<DuelsData>(server.DataFolder, FileName);
            server.On("challenge", Challenge, true);
            server.On("answerchallenge", AnswerChallenge, true);
            server.On("duelresult", DuelResult, true);
            server.On("getduels", GetDuels, true);
            server.On("duelreplay", DuelReplay, true);
            server.On("duelstats", DuelStats, true);
            server.On("racestart", RaceStart, true);
            server.On("publicduel", PublicDuelCommand, true);
            server.On("publicduelresult", PublicDuelResult, true);
            server.On("duelranking", DuelRanking, true);
            server.On("getgroup", GetGroup, true);
            server.On("creategroup", CreateGroup, true);
            server.On("groupmember", GroupMember, true);
            server.On("friend", Friend, true);
            server.On("findplayers", FindPlayers, true);
        }

        public void Save() {
            JsonFile.Save(server.DataFolder, FileName, Data);
        }

        private static bool Same(string a, string b) {
            return Accounts.Key(a) == Accounts.Key(b);
        }

        public void Rename(string oldName, string newName) {
            foreach (Duel duel in Data.Duels) {
                duel.Inviter = Same(duel.Inviter, oldName) ? newName : duel.Inviter;
                duel.Invitee = Same(duel.Invitee, oldName) ? newName : duel.Invitee;
            }
            foreach (PublicDuel duel in Data.PublicDuels) {
                duel.Player = Same(duel.Player, oldName) ? newName : duel.Player;
                duel.Opponent = Same(duel.Opponent, oldName) ? newName : duel.Opponent;
            }
            foreach (Group group in Data.Groups) {
                group.Owner = Same(group.Owner, oldName) ? newName : group.Owner;
                group.Members = group.Members.ConvertAll(m => Same(m, oldName) ? newName : m);
            }
            List<string> friends;
            if (Data.Friends.TryGetValue(Accounts.Key(oldName), out friends)) {
                Data.Friends.Remove(Accounts.Key(oldName));
                Data.Friends[Accounts.Key(newName)] = friends;
            }
            foreach (List<string> list in Data.Friends.Values) {
                for (int i = 0; i < list.Count; i++) {
                    list[i] = Same(list[i], oldName) ? newName : list[i];
                }
            }
        }

        private List<string> FriendsOf(Account account) {
            List<string> friends;
            if (!Data.Friends.TryGetValue(Accounts.Key(account.Name), out friends)) {
                friends = new List<string>();
                Data.Friends[Accounts.Key(account.Name)] = friends;
            }
            return friends;
        }

        private Group GroupOf(Account account) {
            return Data.Groups.Find(g => Same(g.Owner, account.Name)) ?? Data.Groups.Find(g => g.Members.Exists(m => Same(m, account.Name)));
        }

        /// <summary>
        /// Whether a player is the account's friend or in its group.
        /// </summary>
        public Predicate<Account> FriendTest(Account account) {
            List<string> friends = FriendsOf(account);
            Group group = GroupOf(account);
            return other => friends.Exists(f => Same(f, other.Name)) || (group != null && (Same(group.Owner, other.Name) || group.Members.Exists(m => Same(m, other.Name))));
        }

        /// <summary>
        /// The time in an entry tuple "(key,time)": its last field.
        /// </summary>
        private static int EntryTime(string entry) {
            List<string[]> tuples = Tuples.Parse(entry);
            return tuples.Count == 0 ? 0 : Tuples.Int(tuples[0], tuples[0].Length - 1);
        }

        /// <summary>
        /// The winner of a finished duel; null when neither has a time.
        /// </summary>
        private static string Winner(Duel duel) {
            if (duel.State != 2) {
                return null;
            }
            if (Ranking.Better(duel.InviterTime, duel.InviteeTime)) {
                return duel.Inviter;
            }
            return Ranking.Better(duel.InviteeTime, duel.InviterTime) ? duel.Invitee : null;
        }

        private int Wins(string player, string opponent) {
            return Data.Duels.FindAll(d => ((Same(d.Inviter, player) && Same(d.Invitee, opponent)) || (Same(d.Inviter, opponent) && Same(d.Invitee, player)))
                && Winner(d) != null && Same(Winner(d), player)).Count;
        }

        /// <summary>
        /// H.DuelStatus as a tuple, inviter as player 1 (the invitee when inviteeSide: the caller's
        /// own side comes first, the opponent second); with full, H.Hq.HR's names and wins follow.
        /// </summary>
        private string DuelTuple(Duel duel, bool full, bool inviteeSide = false) {
            int inviterWins = Wins(duel.Inviter, duel.Invitee);
            int inviteeWins = Wins(duel.Invitee, duel.Inviter);
            List<object> fields = inviteeSide ? new List<object> {
                duel.Id, duel.Track, duel.GameMode, duel.Weather, duel.InviterGhostId, duel.InviterGhost,
                duel.Invitee, duel.InviteeTime, duel.Inviter, duel.InviterTime, inviteeWins, inviterWins, duel.State == 2 ? 1 : 0
            } : new List<object> {
                duel.Id, duel.Track, duel.GameMode, duel.Weather, duel.InviterGhostId, duel.InviterGhost,
                duel.Inviter, duel.InviterTime, duel.Invitee, duel.InviteeTime, inviterWins, inviteeWins, duel.State == 2 ? 1 : 0
            };
            if (full) {
                fields.AddRange(new object[] { duel.Inviter, duel.Invitee, inviterWins, inviteeWins });
            }
            return Tuples.Make(fields.ToArray());
        }

        private Duel MyDuel(Call call, Reply reply) {
            int id = call.Int("duelid");
            Duel duel = Data.Duels.Find(d => d.Id == id && d.State != 3);
            if (duel == null || (!Same(duel.Inviter, call.Account.Name) && !Same(duel.Invitee, call.Account.Name))) {
                reply.Fail(ErrorCode.INVALIDPARAMETER, "no duel " + id + " of yours");
                return null;
            }
            return duel;
        }

        private void Challenge(Call call, Reply reply) {
            Account opponent = server.Accounts.Find(call.Text("nickname"));
            if (opponent == null) {
                reply.Fail(ErrorCode.INVALIDPARAMETER, "unknown player " + call.Text("nickname"));
                return;
            }
            if (opponent == call.Account) {
                reply.Fail(ErrorCode.INVALIDPARAMETER, "you cannot challenge yourself");
                return;
            }
            int open = Data.Duels.FindAll(d => d.State < 2 && Same(d.Inviter, call.Account.Name) && Same(d.Invitee, opponent.Name)).Count;
            if (open >= MaxOpenChallenges) {
                reply.Fail(ErrorCode.DUEL_MAX_CHALLENGES, "too many open challenges to " + opponent.Name);
                return;
            }
            if (server.Tracks.Length == 0) {
                reply.Fail(ErrorCode.UNKNOWN, "no tracks configured");
                return;
            }
            Duel duel = new Duel {
                Id = Data.NextDuelId++, Inviter = call.Account.Name, Invitee = opponent.Name, GameMode = 1, Weather = 1, Utc = JsonFile.NowMs()
            };
            duel.Track = server.Tracks[(duel.Id - 1) % server.Tracks.Length];
            Data.Duels.Add(duel);
            reply.Add("duel", DuelTuple(duel, false));
        }

        private void AnswerChallenge(Call call, Reply reply) {
            Duel duel = MyDuel(call, reply);
            if (duel == null) {
                return;
            }
            if (!Same(duel.Invitee, call.Account.Name)) {
                reply.Fail(ErrorCode.INVALIDPARAMETER, "duel " + duel.Id + " was not sent to you");
                return;
            }
            if (duel.State != 0) {
                reply.Fail(ErrorCode.DUEL_MULTIPLE_ACCEPT, "duel " + duel.Id + " was already answered");
                return;
            }
            if (!call.Bool("accept")) {
                duel.State = 3;
                reply.Add("accepted", false);
                return;
            }
            duel.State = 1;
            duel.InviteeGhostId = server.Ranking.Data.NextGhostId++;
            int wins = Wins(duel.Invitee, duel.Inviter);
            int opponentWins = Wins(duel.Inviter, duel.Invitee);
            reply.Add("accepted", true);
            reply.Add("ghostid", duel.InviteeGhostId);
            reply.Add("score", wins);
            reply.Add("opponentghost", duel.InviterGhost);
            reply.Add("opponentghostid", duel.InviterGhostId);
            reply.Add("player", server.Ranking.SetupOf(duel.Invitee, 0, 0, wins, -1f, 0));
            reply.Add("opponent", server.Ranking.SetupOf(duel.Inviter, 0, duel.InviterTime, opponentWins, -1f, 0));
            reply.Add("opponentscore", duel.InviterTime);
        }

        /// <summary>
        /// Keeps the sender's run (time from the entry tuple, record as ghost); start=1 with no
        /// time only records that the run began. won: both have played and the sender was faster.
        /// </summary>
        private void DuelResult(Call call, Reply reply) {
            Duel duel = MyDuel(call, reply);
            if (duel == null) {
                return;
            }
            bool inviter = Same(duel.Inviter, call.Account.Name);
            if (!inviter && duel.State == 0) {
                reply.Fail(ErrorCode.INVALIDPARAMETER, "duel " + duel.Id + " was not accepted");
                return;
            }
            int time = EntryTime(call.Text("entry"));
            bool played = !call.Bool("start") || time > 0;
            if (inviter) {
                duel.InviterTime = time;
                duel.InviterGhost = call.Text("data");
                duel.InviterGhostId = duel.InviterGhostId == 0 ? server.Ranking.Data.NextGhostId++ : duel.InviterGhostId;
                duel.InviterPlayed = duel.InviterPlayed || played;
            } else {
                duel.InviteeTime = time;
                duel.InviteeGhost = call.Text("data");
                duel.InviteePlayed = duel.InviteePlayed || played;
            }
            if (duel.InviterPlayed && duel.InviteePlayed) {
                duel.State = 2;
            }
            reply.Add("won", Winner(duel) != null && Same(Winner(duel), call.Account.Name));
        }

        private void GetDuels(Call call, Reply reply) {
            StringBuilder text = new StringBuilder();
            foreach (Duel duel in Data.Duels) {
                bool mine = Same(duel.Inviter, call.Account.Name);
                bool sentToMe = Same(duel.Invitee, call.Account.Name);
                if ((mine && duel.State != 3) || (sentToMe && (duel.State == 0 || duel.State == 2))) {
                    text.Append(DuelTuple(duel, true, sentToMe));
                }
            }
            reply.Add("duels", text.ToString());
        }

        private void DuelReplay(Call call, Reply reply) {
            Duel duel = MyDuel(call, reply);
            if (duel == null) {
                return;
            }
            reply.Add("inviter", Tuples.Make(duel.InviterGhost, duel.InviterGhostId, duel.Inviter, duel.InviterTime));
            reply.Add("invitee", Tuples.Make(duel.InviteeGhost, duel.InviteeGhostId, duel.Invitee, duel.InviteeTime));
        }

        private void DuelStats(Call call, Reply reply) {
            Account opponent = server.Accounts.Find(call.Text("nickname"));
            if (opponent == null) {
                reply.Fail(ErrorCode.INVALIDPARAMETER, "unknown player " + call.Text("nickname"));
                return;
            }
            reply.Add("stats", Tuples.Make(opponent.Name, Wins(call.Account.Name, opponent.Name), Wins(opponent.Name, call.Account.Name)));
        }

        private void RaceStart(Call call, Reply reply) {
            reply.Add("challenges", Data.Duels.FindAll(d => d.State == 0 && Same(d.Invitee, call.Account.Name)).Count);
        }

        private int PublicWins(string player, Predicate<PublicDuel> inScope) {
            return Data.PublicDuels.FindAll(d => d.Won && Same(d.Player, player) && inScope(d)).Count;
        }

        /// <summary>
        /// An opponent from the qualifying leaderboards on the server's tracks or a challenger's
        /// friend-duel run (the client's races enter tournaments only): another player's stored
        /// run, taken in turn.
        /// </summary>
        private void PublicDuelCommand(Call call, Reply reply) {
            List<KeyValuePair<string, RaceEntry>> candidates = new List<KeyValuePair<string, RaceEntry>>();
            List<string> keys = new List<string>(server.Ranking.Data.Boards.Keys);
            keys.Sort(StringComparer.Ordinal);
            foreach (string key in keys) {
                string[] parts = key.Split(':');
                if (parts[0] != "q" || Array.IndexOf(server.Tracks, server.Ranking.Data.Boards[key].RaceId) < 0) {
                    continue;
                }
                foreach (RaceEntry entry in server.Ranking.Data.Boards[key].Entries) {
                    if (!Same(entry.Player, call.Account.Name) && entry.Time > 0 && !string.IsNullOrEmpty(entry.Data)) {
                        candidates.Add(new KeyValuePair<string, RaceEntry>(key, entry));
                    }
                }
            }
            foreach (Duel played in Data.Duels) {
                if (played.InviterPlayed && !Same(played.Inviter, call.Account.Name) && played.InviterTime > 0 && !string.IsNullOrEmpty(played.InviterGhost)) {
                    candidates.Add(new KeyValuePair<string, RaceEntry>("q:" + played.Track + ":" + played.Weather + ":" + played.GameMode,
                        new RaceEntry { Player = played.Inviter, Time = played.InviterTime, Data = played.InviterGhost, GhostId = played.InviterGhostId }));
                }
            }
            if (candidates.Count == 0) {
                reply.Fail(ErrorCode.UNKNOWN, "no opponent available");
                return;
            }
            int done = Data.PublicDuels.FindAll(d => Same(d.Player, call.Account.Name)).Count;
            KeyValuePair<string, RaceEntry> pick = candidates[done % candidates.Count];
            string[] board = pick.Key.Split(':');
            PublicDuel duel = new PublicDuel {
                Id = Data.NextDuelId++, Player = call.Account.Name, Opponent = pick.Value.Player,
                Track = int.Parse(board[1], CultureInfo.InvariantCulture), Weather = int.Parse(board[2], CultureInfo.InvariantCulture),
                GameMode = int.Parse(board[3], CultureInfo.InvariantCulture), OpponentTime = pick.Value.Time,
                OpponentGhost = pick.Value.Data, OpponentGhostId = pick.Value.GhostId, Utc = JsonFile.NowMs()
            };
            Data.PublicDuels.Add(duel);
            reply.Add("duel", Tuples.Make(duel.Id, duel.Track, duel.GameMode, duel.Weather, duel.OpponentGhostId, duel.OpponentGhost,
                duel.Player, 0, duel.Opponent, duel.OpponentTime, PublicWins(duel.Player, d => true), PublicWins(duel.Opponent, d => true), 0,
                duel.OpponentGhostId, duel.OpponentTime));
        }

        private void PublicDuelResult(Call call, Reply reply) {
            int id = call.Int("duelid");
            PublicDuel duel = Data.PublicDuels.Find(d => d.Id == id && Same(d.Player, call.Account.Name));
            if (duel == null) {
                reply.Fail(ErrorCode.INVALIDPARAMETER, "no public duel " + id + " of yours");
                return;
            }
            if (duel.Played) {
                reply.Fail(ErrorCode.INVALIDPARAMETER, "public duel " + id + " was already played");
                return;
            }
            duel.Played = true;
            duel.Time = EntryTime(call.Text("entry"));
            duel.Won = Ranking.Better(duel.Time, duel.OpponentTime);
            reply.Add("won", duel.Won);
        }

        /// <summary>
        /// Players by public-duel wins; kind 1 (season) counts this month's duels, kind 2
        /// (locations) ranks the players of the caller's location.
        /// </summary>
        private void DuelRanking(Call call, Reply reply) {
            int kind = call.Int("kind");
            DateTimeOffset now = DateTimeOffset.UtcNow;
            long monthStart = new DateTimeOffset(now.Year, now.Month, 1, 0, 0, 0, TimeSpan.Zero).ToUnixTimeMilliseconds();
            Predicate<PublicDuel> inScope = d => kind != 1 || d.Utc >= monthStart;
            List<Account> players = new List<Account>();
            foreach (Account account in server.Accounts.All) {
                if (kind == 2 && account.Location != call.Account.Location) {
                    continue;
                }
                if (account == call.Account || PublicWins(account.Name, inScope) > 0) {
                    players.Add(account);
                }
            }
            players.Sort((a, b) => PublicWins(b.Name, inScope).CompareTo(PublicWins(a.Name, inScope)) != 0
                ? PublicWins(b.Name, inScope).CompareTo(PublicWins(a.Name, inScope)) : string.CompareOrdinal(a.Name, b.Name));
            Predicate<Account> isFriend = FriendTest(call.Account);
            StringBuilder global = new StringBuilder();
            StringBuilder friends = new StringBuilder();
            for (int i = 0; i < players.Count; i++) {
                string setup = server.Ranking.SetupOf(players[i].Name, i + 1, 0, PublicWins(players[i].Name, inScope), (i + 1) * 100f / players.Count, 0);
                if (i < TopCount || players[i] == call.Account) {
                    global.Append(setup);
                }
                if (players[i] == call.Account || isFriend(players[i])) {
                    friends.Append(setup);
                }
            }
            reply.Add("global", global.ToString());
            reply.Add("friends", friends.ToString());
        }

        private string Member(Account account, int state) {
            return Tuples.Make(account.Name, account.Id, account.FbName, state);
        }

        /// <summary>
        /// Facebook (0): the players linked to Facebook; private (2): the caller's friends; web (1)
        /// and group (3): the caller's group and its members.
        /// </summary>
        private void GetGroup(Call call, Reply reply) {
            int type = call.Int("type");
            StringBuilder members = new StringBuilder();
            List<string> friends = FriendsOf(call.Account);
            if (type == 0) {
                foreach (Account account in server.Accounts.All) {
                    if (account != call.Account && account.FbId.Length > 0) {
                        members.Append(Member(account, friends.Exists(f => Same(f, account.Name)) ? MemberState : 0));
                    }
                }
            } else if (type == 2) {
                foreach (string name in friends) {
                    Account account = server.Accounts.Find(name);
                    if (account != null) {
                        members.Append(Member(account, MemberState));
                    }
                }
            } else {
                Group group = GroupOf(call.Account);
                if (group != null) {
                    reply.Add("groupid", group.Id);
                    List<string> names = new List<string>(group.Members);
                    names.Insert(0, group.Owner);
                    foreach (string name in names) {
                        Account account = server.Accounts.Find(name);
                        if (account != null && account != call.Account) {
                            members.Append(Member(account, MemberState));
                        }
                    }
                }
            }
            reply.Add("members", members.ToString());
        }

        private void CreateGroup(Call call, Reply reply) {
            string name;
            try {
                name = Encoding.UTF8.GetString(Convert.FromBase64String(call.Text("groupname")));
            } catch (FormatException) {
                reply.Fail(ErrorCode.INVALIDPARAMETER, "group name is not base64");
                return;
            }
            if (name.Trim().Length == 0) {
                reply.Fail(ErrorCode.INVALIDPARAMETER, "group name missing");
                return;
            }
            if (Data.Groups.Exists(g => Same(g.Owner, call.Account.Name) || Same(g.Name, name))) {
                reply.Fail(ErrorCode.GROUP_EXISTS, "group exists");
                return;
            }
            Group group = new Group { Id = Data.NextGroupId++, Name = name, Owner = call.Account.Name };
            Data.Groups.Add(group);
            reply.Add("0", group.Id);
        }

        /// <summary>
        /// change 1 adds the player to the caller's group, 2 and 3 take them out, 0 changes nothing.
        /// </summary>
        private void GroupMember(Call call, Reply reply) {
            int id = call.Int("groupid");
            Group group = Data.Groups.Find(g => g.Id == id);
            if (group == null || !Same(group.Owner, call.Account.Name)) {
                reply.Fail(ErrorCode.INVALIDPARAMETER, "no group " + id + " of yours");
                return;
            }
            Account player = server.Accounts.Find(call.Text("nickname"));
            if (player == null) {
                reply.Fail(ErrorCode.INVALIDPARAMETER, "unknown player " + call.Text("nickname"));
                return;
            }
            int change = call.Int("change");
            if (change == 0) {
                return;
            }
            group.Members.RemoveAll(m => Same(m, player.Name));
            if (change == 1 && player != call.Account) {
                group.Members.Add(player.Name);
            }
        }

        private void Friend(Call call, Reply reply) {
            Account player = server.Accounts.Find(call.Text("nickname"));
            if (player == null || player == call.Account) {
                reply.Fail(ErrorCode.INVALIDPARAMETER, "unknown player " + call.Text("nickname"));
                return;
            }
            List<string> friends = FriendsOf(call.Account);
            friends.RemoveAll(f => Same(f, player.Name));
            if (call.Bool("accept")) {
                friends.Add(player.Name);
            }
        }

        private void FindPlayers(Call call, Reply reply) {
            string pattern = call.Text("pattern").Trim().ToLowerInvariant();
            if (pattern.Length == 0) {
                reply.Fail(ErrorCode.INVALIDPARAMETER, "search pattern missing");
                return;
            }
            List<Account> found = new List<Account>();
            foreach (Account account in server.Accounts.All) {
                if (account != call.Account && account.Name.ToLowerInvariant().Contains(pattern)) {
                    found.Add(account);
                }
            }
            found.Sort((a, b) => string.CompareOrdinal(a.Name, b.Name));
            StringBuilder text = new StringBuilder();
            for (int i = 0; i < found.Count && i < 50; i++) {
                text.Append(Tuples.Make(found[i].Id, found[i].Name));
            }
            reply.Add("0", text.ToString());
        }
    }
}
