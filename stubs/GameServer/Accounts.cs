// Stands in for the game's server: accounts, login, register, profile, settings, location, country and Facebook link.
using System;
using System.Collections.Generic;

namespace GameServer {
    public class Account {
        public int Id;
        public string Name;
        public string Password;
        public string Email = string.Empty;
        public string FirstName = string.Empty;
        public string LastName = string.Empty;
        public int Day;
        public int Month;
        public int Year;
        public int Country;
        public string Street = string.Empty;
        public string HouseNumber = string.Empty;
        public string City = string.Empty;
        public string PostalCode = string.Empty;
        public bool Male;
        public int Location;
        public string Edition = string.Empty;
        public string Language = string.Empty;
        public string Infos = string.Empty;
        public bool TermsAccepted;
        public string FbId = string.Empty;
        public string FbName = string.Empty;
        public Dictionary<string, string> Settings = new Dictionary<string, string>();
    }

    public class AccountsData {
        public int NextId = 1;
        public Dictionary<string, Account> Accounts = new Dictionary<string, Account>();
        /// <summary>Session token -> account key.</summary>
        public Dictionary<string, string> Sessions = new Dictionary<string, string>();
    }

    public class Accounts {
        private const string FileName = "accounts.json";
        private readonly Server server;
        public AccountsData Data;

        public Accounts(Server l) {
            server = l;
            Data = JsonFile.Load<AccountsData>(server.DataFolder, FileName);
            server.On("login", Login, false);
            server.On("register", Register, false);
            server.On("updateprofile", UpdateProfile, true);
            server.On("getprofile", GetProfile, true);
            server.On("country", Country, false);
            server.On("getlocation", GetLocation, true);
            server.On("setlocation", SetLocation, true);
            server.On("getsettings", GetSettings, true);
            server.On("setsettings", SetSettings, true);
            server.On("facebookconnect", FacebookConnect, true);
            server.On("errorproducer", ErrorProducer, false);
        }

        public void Save() {
            JsonFile.Save(server.DataFolder, FileName, Data);
        }

        public static string Key(string name) {
            return (name ?? string.Empty).Trim().ToLowerInvariant();
        }

        public Account Find(string name) {
            Account account;
            return Data.Accounts.TryGetValue(Key(name), out account) ? account : null;
        }

        public IEnumerable<Account> All {
            get { return Data.Accounts.Values; }
        }

        public Account BySession(string token) {
            string key;
            if (string.IsNullOrEmpty(token) || !Data.Sessions.TryGetValue(token, out key)) {
                return null;
            }
            Account account;
            return Data.Accounts.TryGetValue(key, out account) ? account : null;
        }

        private string OpenSession(Account l) {
            string token = Guid.NewGuid().ToString("N");
            Data.Sessions[token] = Key(l.Name);
            return token;
        }

        /// <summary>
        /// Names go into result tuples, so they may not hold tuple or line characters.
        /// </summary>
        private static bool ValidName(string l) {
            return !string.IsNullOrWhiteSpace(l) && l.Length <= 32 && l.IndexOfAny(new[] { ',', '(', ')', '\n', '\r' }) < 0;
        }

        private void Login(Call call, Reply reply) {
            Account account = Find(call.Text("user"));
            if (account == null) {
                reply.Fail(ErrorCode.INVALIDLOGIN, "unknown player " + call.Text("user"));
                return;
            }
            if (account.Password != call.Text("password")) {
                reply.Fail(ErrorCode.INVALIDLOGIN, "wrong password");
                return;
            }
            if (call.Text("language").Length > 0) {
                account.Language = call.Text("language");
            }
            if (call.Text("edition").Length > 0) {
                account.Edition = call.Text("edition");
            }
            reply.Session = OpenSession(account);
            reply.Add("showagb", !account.TermsAccepted || server.AskTerms);
        }

        private void Register(Call call, Reply reply) {
            string name = call.Text("nickname").Trim();
            if (!ValidName(name)) {
                reply.Fail(ErrorCode.INVALIDPARAMETER, "invalid nickname");
                return;
            }
            if (call.Text("password").Length == 0) {
                reply.Fail(ErrorCode.INVALIDPARAMETER, "password missing");
                return;
            }
            if (Find(name) != null) {
                reply.Fail(ErrorCode.INVALIDPARAMETER, "nickname " + name + " is taken");
                return;
            }
            Account account = new Account { Id = Data.NextId++, Name = name, Password = call.Text("password") };
            Fill(account, call);
            Data.Accounts[Key(name)] = account;
            reply.Session = OpenSession(account);
        }

        /// <summary>
        /// Same fields as register; a new nickname renames the account, a non-empty password
        /// replaces it.
        /// </summary>
        private void UpdateProfile(Call call, Reply reply) {
            Account account = call.Account;
            string name = call.Text("nickname").Trim();
            if (name.Length > 0 && Key(name) != Key(account.Name)) {
                if (!ValidName(name)) {
                    reply.Fail(ErrorCode.INVALIDPARAMETER, "invalid nickname");
                    return;
                }
                if (Find(name) != null) {
                    reply.Fail(ErrorCode.INVALIDPARAMETER, "nickname " + name + " is taken");
                    return;
                }
                string oldName = account.Name;
                Data.Accounts.Remove(Key(oldName));
                account.Name = name;
                Data.Accounts[Key(name)] = account;
                foreach (string token in new List<string>(Data.Sessions.Keys)) {
                    if (Data.Sessions[token] == Key(oldName)) {
                        Data.Sessions[token] = Key(name);
                    }
                }
                server.Ranking.Rename(oldName, name);
                server.Duels.Rename(oldName, name);
            }
            if (call.Text("password").Length > 0) {
                account.Password = call.Text("password");
            }
            Fill(account, call);
        }

        private static void Fill(Account account, Call call) {
            account.Email = call.Text("email");
            account.FirstName = call.Text("firstname");
            account.LastName = call.Text("lastname");
            account.Day = call.Int("day");
            account.Month = call.Int("month");
            account.Year = call.Int("year");
            account.Country = call.Int("country");
            account.Street = call.Text("street");
            account.HouseNumber = call.Text("housenumber");
            account.City = call.Text("city");
            account.PostalCode = call.Text("postalcode");
            account.Male = call.Bool("male");
            account.Location = call.Int("location");
            account.Edition = call.Text("edition");
            account.Language = call.Text("language");
            account.Infos = call.Text("infos");
            // Register and profile updates are sent from the terms-and-profile screens.
            account.TermsAccepted = true;
        }

        private void GetProfile(Call call, Reply reply) {
            Account account = call.Account;
            reply.Add("email", account.Email);
            reply.Add("infos", account.Infos);
            reply.Add("male", account.Male);
            reply.Add("firstname", account.FirstName);
            reply.Add("lastname", account.LastName);
            reply.Add("day", account.Day);
            reply.Add("month", account.Month);
            reply.Add("year", account.Year);
            reply.Add("street", account.Street);
            reply.Add("housenumber", account.HouseNumber);
            reply.Add("city", account.City);
            reply.Add("postalcode", account.PostalCode);
            reply.Add("country", account.Country);
        }

        private void Country(Call call, Reply reply) {
            reply.Add("country", server.Country);
        }

        private void GetLocation(Call call, Reply reply) {
            reply.Add("location", call.Account.Location);
        }

        private void SetLocation(Call call, Reply reply) {
            call.Account.Location = call.Int("location");
        }

        /// <summary>
        /// The stored profile properties (appearance, controls), each under its own key.
        /// </summary>
        private void GetSettings(Call call, Reply reply) {
            foreach (KeyValuePair<string, string> setting in call.Account.Settings) {
                reply.Add(setting.Key, setting.Value);
            }
        }

        private void SetSettings(Call call, Reply reply) {
            foreach (KeyValuePair<string, string> field in call.Form) {
                if (field.Key != "cmd" && field.Key != "session" && field.Key != "fbgame") {
                    call.Account.Settings[field.Key] = field.Value;
                }
            }
        }

        private void FacebookConnect(Call call, Reply reply) {
            if (call.Text("fbid").Length == 0) {
                reply.Fail(ErrorCode.INVALIDPARAMETER, "fbid missing");
                return;
            }
            foreach (Account other in All) {
                if (other != call.Account && other.FbId == call.Text("fbid")) {
                    other.FbId = string.Empty;
                    other.FbName = string.Empty;
                }
            }
            call.Account.FbId = call.Text("fbid");
            call.Account.FbName = call.Text("fbname");
        }

        /// <summary>
        /// Answers with the error code it is asked for (ERROR_UNKNOWN without one).
        /// </summary>
        private void ErrorProducer(Call call, Reply reply) {
            int code = call.Has("errorcode") ? call.Int("errorcode") : (int)ErrorCode.UNKNOWN;
            reply.Fail((ErrorCode)code, "error " + code + " as requested");
        }
    }
}
